using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using NetworkLayer.Utilitaires;
using norroZo.Utilitaire;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.norroZo
{
    /// <summary>
    /// Les tâches planifiées de norroZo : leurs plans, les tâches d'un nouveau service, la livraison de leurs fichiers.
    /// </summary>
    [Collection("Base")]
    public class TachesTests
    {
        private class TacheEnEchec : CronTache
        {
            public override bool ModernLog => true;
            protected override bool CanExecute(ContexteReplicateur ctx) => true;
            protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs) { throw new InvalidOperationException("panne"); }
        }

        [Fact]
        public void UnPlanDitSIlFautExecuterEtQuandExecuterEnsuite()
        {
            CronTache.Plan plan = new CronTache.Plan("30 6,18 * * * 1");
            DateTime lundi = DateTime.Today.AddDays(7 - ((int)DateTime.Today.DayOfWeek + 6) % 7);
            Assert.True(plan.NeedExecute(lundi.AddHours(18).AddMinutes(30)));
            Assert.False(plan.NeedExecute(lundi.AddDays(1).AddHours(18).AddMinutes(30)));
            Assert.Equal(lundi.AddHours(18).AddMinutes(30), plan.GetNextExecution(lundi.AddHours(6).AddMinutes(30)));
            Assert.Equal(lundi.AddDays(7).AddHours(6).AddMinutes(30), plan.GetNextExecution(lundi.AddHours(18).AddMinutes(30)));
            // Une année passée ne revient jamais.
            Assert.Equal(new DateTime(2000, 1, 1), new CronTache.Plan("0 0 1 1 2001 *").GetNextExecution(DateTime.Now));
        }

        [Fact]
        public void UnNouveauServiceRecoitLesTachesDuServiceRepDaemon()
        {
            RepDaemon.ServiceReplication service = Base.ServiceDemarre();
            try
            {
                using (ContexteReplicateur ctx = service.Contexte())
                {
                    ctx.SqlExecute("DELETE FROM crontab");
                    ctx.SendToReplicateur(CronTache.CreateCronTaskForNewRep("16384", "admin", true));

                    Assert.Equal(new[] { "RepDaemon|RepDaemon.TachesCron.BDDMaintenance", "RepDaemon|RepDaemon.TachesCron.PurgeTempFiles", "RepDaemon|RepDaemon.TachesCron.RepostOperations", "RepDaemon|RepDaemon.TachesCron.SearchUpdate" },
                        ctx.SqlList<string>("SELECT operation FROM crontab ORDER BY operation").ToArray());
                    Assert.Equal("1", ctx.SqlGet<string>("SELECT jos FROM crontab WHERE operation LIKE '%BDDMaintenance'"));
                    foreach (long no in ctx.SqlList<long>("SELECT no_crontab FROM crontab"))
                        Assert.StartsWith("RepDaemon.TachesCron.", CronTache.CreateFromDefinition(CronTache.LoadDefinitionAsync(ctx, no).Result).GetType().FullName);
                }
            }
            finally
            {
                service.Arreter();
            }
        }

        [Fact]
        public void LesFichiersDUneTacheSontZippesDansLeDossierEtEnvoyesEnMessageInterne()
        {
            RepDaemon.ServiceReplication service = Base.ServiceDemarre();
            string source = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string cible = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                using (ContexteReplicateur ctx = service.Contexte())
                {
                    ctx.SqlExecute("DELETE FROM messagerie");
                    File.WriteAllText(Path.Combine(source, "a.tmp"), "ventes");
                    File.WriteAllText(Path.Combine(source, "b.tmp"), "stock");
                    // un zip plus long du même nom, laissé là, est remplacé entièrement
                    using (ZipOutputStream ancien = new ZipOutputStream(File.Create(Path.Combine(source, "ventes.zip"))))
                    {
                        ancien.SetLevel(0);
                        ancien.PutNextEntry(new ZipEntry("ancien.csv"));
                        ancien.Write(new byte[5000], 0, 5000);
                    }
                    CronTache tache = new CronTache { NoTache = "41" };

                    tache.SendFiles(ctx, VNWURL.FromString("file://" + cible), "", "", "", "Export", "", new[] { Path.Combine(source, "a.tmp"), Path.Combine(source, "b.tmp") }, new[] { "ventes.csv", "stock.csv" }, true, true);

                    Assert.Equal(new[] { "stock.zip", "ventes.zip" }, Directory.GetFiles(cible).Select(Path.GetFileName).OrderBy(n => n).ToArray());
                    using (ZipFile zip = new ZipFile(Path.Combine(cible, "ventes.zip")))
                        Assert.Equal("ventes.csv", zip[0].Name);

                    File.WriteAllText(Path.Combine(source, "c.tmp"), "clients");
                    tache.SendFiles(ctx, VNWURL.FromString("imsg://"), "", "", "admin", "Export des clients", "<p>Ci-joint</p>", new[] { Path.Combine(source, "c.tmp") }, new[] { "clients.csv" }, true, false);
                    Assert.Equal("Export des clients", ctx.SqlGet<string>("SELECT sujet FROM messagerie WHERE no_profil = 16384 AND boite = 'recu'"));

                    // une tâche au journal moderne qui échoue envoie son rapport d'erreur
                    new TacheEnEchec { Libelle = "En échec", SendReportTo = "admin" }.Run(ctx, "test");
                    Assert.Equal(1, ctx.SqlGet<long>("SELECT count(*) FROM messagerie WHERE no_profil = 16384 AND sujet = 'Tâche «En échec» finie !'"));
                }
            }
            finally
            {
                service.Arreter();
                Directory.Delete(source, true);
                Directory.Delete(cible, true);
            }
        }
    }
}
