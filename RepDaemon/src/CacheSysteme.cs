/*
 * Cache système du service : les profils et les magasins de la base (pays, code, libellé),
 * lus par leur numéro quand on les demande.
 */
using LoadResources;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepDaemon
{
    public class CacheSysteme : ISystemCache, IProfils, IMagasins
    {
        private class Profil : IProfil
        {
            public string Nom { get; set; }
        }

        private readonly ServiceReplication _Service;

        public CacheSysteme(ServiceReplication Service)
        {
            _Service = Service;
        }

        public IMagasins Magasins => this;

        public IProfils Profils => this;

        private T _Lire<T>(string Sql, string No)
        {
            using (ProgressTraitment traitement = _Service.CreateTraitment(LString.From("Cache système")))
            using (ContexteReplicateur ctx = _Service.CreateContext(traitement))
            {
                return ctx.SqlGet<T>(Sql, long.Parse(No));
            }
        }

        IProfil IProfils.GetByNo(string NoProfil)
        {
            return new Profil { Nom = _Lire<string>("SELECT utilisateur FROM profil WHERE no_profil = {0}", NoProfil) };
        }

        IMagasin IMagasins.GetByNo(string NoMagasin)
        {
            return MagasinLu.De(_Lire<string[]>(MagasinLu.Sql, NoMagasin));
        }
    }
}
