using System;
using norroZo.Utilitaire;
using PlugIns;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.ServiceRepDaemon
{
    /// <summary>
    /// Les tâches planifiées du service (table crontab), exécutées par le planificateur de RepDaemon.
    /// </summary>
    [Collection("Base")]
    public class TachesPlanifieesTests
    {
        [Fact]
        public void UneTacheEchueEstRefuseeSansLicenceSesDatesAvancentEtSonRapportArrive()
        {
            ServiceReplication service = Base.ServiceDemarre();
            try
            {
                using (ContexteReplicateur ctx = service.Contexte())
                {
                    ctx.SqlExecute("DELETE FROM crontab; DELETE FROM messagerie");
                    ctx.SqlExecute("INSERT INTO crontab (no_crontab, no_profil, no_rep_replicateur, libelle, operation, send_report_to) VALUES (16385, 16384, 1, 'purge', 'RepDaemon|RepDaemon.TachesCron.PurgeTempFiles', 'admin')");

                    Assert.Equal(1, service.ExecuterTachesCron());

                    Assert.True(ctx.SqlGet<DateTime>("SELECT lastexecution FROM crontab") > DateTime.UtcNow.AddMinutes(-5));
                    Assert.Equal(0, ctx.SqlGet<long>("SELECT count(*) FROM crontab WHERE lastexecution_we IS NOT NULL"));
                    Assert.True(ctx.SqlGet<DateTime>("SELECT nextexecution FROM crontab") > DateTime.UtcNow);
                    Assert.Equal("Tâche «purge» finie !", ctx.SqlGet<string>("SELECT sujet FROM messagerie WHERE no_profil = 16384 AND boite = 'recu'"));
                    Assert.Contains("0x02000095", ctx.SqlGet<string>("SELECT corps FROM messagerie WHERE no_profil = 16384"));

                    Assert.Equal(0, service.ExecuterTachesCron());
                }
            }
            finally
            {
                service.Arreter();
            }
        }

        [Fact]
        public void LePluginRepDaemonOffreLesVuesDeLaVitrineCommeTachePlanifiee()
        {
            using (ContexteReplicateur ctx = Base.Service().Contexte())
            {
                PluginManager.DefaultManager.Charger(typeof(PluginRepDaemon).Assembly);
                CronTache tache = CronTache.CreateFromOperation("RepDaemon|RepDaemon.TachesCron.MaterialView");
                Assert.IsType<RepDaemon.TachesCron.MaterialView>(tache);
                Assert.Equal("Vues des statistiques de la vitrine", tache.PluginInfos.Title);
                Assert.Contains("UEG 0x02000095", tache.Run(ctx, "test"));
            }
        }
    }
}
