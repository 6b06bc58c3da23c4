/*
 * Cache système du poste : les profils et les magasins, lus dans la base par les connexions
 * du poste quand on les demande ; un magasin par son numéro.
 */
using LoadResources;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace LienSGBDM
{
    public class CacheSystemeFrontEnd : ISystemCache, IProfils, IMagasins
    {
        private class Profil : IProfil
        {
            public string Nom { get; set; }
        }

        public IMagasins Magasins => this;

        public IProfils Profils => this;

        private static T _Lire<T>(string Sql, string No)
        {
            using (ContexteFrontEnd c = new ContexteFrontEnd(new ProgressTraitment(LString.From("Cache système"), null, null)))
                return c.SqlGet<T>(Sql, long.Parse(No));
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

    public static class MagasinsExtensions
    {
        /// <summary>
        /// Magasin de ce numéro ; les caches gardent aussi les magasins en quarantaine (AvecQuarantaine).
        /// </summary>
        public static IMagasin GetByNo(this IMagasins Magasins, long NoMagasin, bool AvecQuarantaine)
        {
            return Magasins.GetByNo(NoMagasin.ToString());
        }
    }
}
