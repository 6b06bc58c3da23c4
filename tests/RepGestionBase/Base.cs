using System;
using LoadResources;
using norroZo.Parametre;
using RepDaemon;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Les tests sur la base passent l'un après l'autre : un seul service écrit à la fois ses numéros d'opérations.
    /// </summary>
    [CollectionDefinition("Base", DisableParallelization = true)]
    public class CollectionBase
    {
    }

    /// <summary>
    /// Le service de réplication du programme RepDaemon sur la base de la commande de test (PG_TEST_CONNECTION).
    /// </summary>
    public static class Base
    {
        public static Reglages Reglages()
        {
            string cnx = System.Environment.GetEnvironmentVariable("PG_TEST_CONNECTION");
            Assert.False(string.IsNullOrEmpty(cnx), "PG_TEST_CONNECTION n'est pas défini : lancer les tests par la commande du README");
            return new Reglages { Base = cnx, Port = 0, Zone = System.IO.Path.GetTempPath(), NUR = 1 };
        }

        public static ServiceReplication Service()
        {
            return Program.Creer(Reglages());
        }

        /// <summary>Le service démarré (du magasin donné), avec sa ligne de rep_replicateur et l'utilisateur admin (mot de passe « secret »).</summary>
        public static ServiceReplication ServiceDemarre(long NoMagasin = 0)
        {
            Reglages reglages = Reglages();
            reglages.NoMagasin = NoMagasin.ToString();
            return ServiceDemarre(reglages);
        }

        /// <summary>Le service démarré sur les réglages donnés, avec sa ligne de rep_replicateur et l'utilisateur admin (mot de passe « secret »).</summary>
        public static ServiceReplication ServiceDemarre(Reglages Reglages)
        {
            ServiceReplication service = Program.Creer(Reglages);
            using (ContexteReplicateur ctx = service.Contexte())
            {
                ctx.SqlExecute("INSERT INTO rep_replicateur (no_rep_replicateur, repconf) VALUES (1, '<RepRemoteConfig/>') ON CONFLICT DO NOTHING");
                ctx.SqlExecute("INSERT INTO profil (no_profil, utilisateur, password) VALUES (16384, 'admin', 'secret') ON CONFLICT (no_profil) DO UPDATE SET utilisateur = 'admin', password = 'secret'");
            }
            service.Demarrer();
            return service;
        }

        /// <summary>Garde le comportement local du magasin du service comme le fait la fenêtre des paramètres (paramètre LocalComportement).</summary>
        public static void GarderComportement(this ServiceReplication Service, LocalComportement Comportement)
        {
            using (ContexteReplicateur ctx = Service.Contexte())
            {
                MetierParametre parametres = MetierParametre.LoadFromAllMagasinProfil(ctx, null, Service.ParamsSet, Service.Reglages.NoMagasin, "");
                parametres.SetValue("LocalComportement", Comportement);
                parametres.Sauvegarde(ctx, true);
            }
        }

        public static ContexteReplicateur Contexte(this ServiceReplication Service)
        {
            return Service.CreateContext(Service.CreateTraitment(LString.From("test"), "test"));
        }
    }
}
