using mellaNia;
using mellaNia.TacheCron;
using norroZo.Utilitaire;
using PlugIns;
using RepGestionBase;
using Xunit;

namespace Tests.Referencier
{
    /// <summary>
    /// Les tâches du plugin Referencier, leur propre exécution rendue accessible aux tests.
    /// </summary>
    public static class Taches
    {
        public class Importation : TacheCronImportation
        {
            public void Lancer(ContexteReplicateur Ctx, CronTacheRunOutArgs Sortie) { Run(Ctx, Sortie); }
        }

        public class ExportEDI : TacheCronExportEDI
        {
            public void Lancer(ContexteReplicateur Ctx, CronTacheRunOutArgs Sortie) { Run(Ctx, Sortie); }
        }

        public class PhotoParDossier : TacheCronPhotoParDossier
        {
            public void Lancer(ContexteReplicateur Ctx, CronTacheRunOutArgs Sortie) { Run(Ctx, Sortie); }
        }

        /// <summary>
        /// Sans licence installée, le planificateur refuse la tâche (UEG 33554581) avant de l'exécuter.
        /// </summary>
        public static void Refusee(CronTache Tache, ContexteReplicateur Ctx)
        {
            PluginManager.DefaultManager.Charger(typeof(PlugInfos).Assembly);
            Tache.PluginEntryName = "ralrifen-Referencier|" + Tache.GetType().BaseType.FullName;
            Assert.Contains("UEG 0x02000095", Tache.Run(Ctx, "test"));
        }
    }
}
