using System;
using System.Linq;
using mellaNia;
using mellaNia.TacheCron;
using norroZo.Utilitaire;
using PlugIns;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Referencier
{
    /// <summary>
    /// Le plugin « ralrifen-Referencier » : ses tâches planifiées, leurs arguments, ses paramètres, sa licence.
    /// </summary>
    [Collection("Base")]
    public class PluginTests
    {
        [Fact]
        public void LePluginDeclareSesTachesEtSesParametresEtSansLicenceSesTachesSontRefusees()
        {
            PlugInfos plugin = new PlugInfos();
            PluginCronTache[] taches = plugin.OfType<PluginCronTache>().ToArray();
            Assert.Equal(new[] { typeof(TacheCronImportation), typeof(TacheCronExportEDI), typeof(TacheCronPhotoParDossier) }, taches.Select(t => t.CallEntry));
            Assert.All(taches, t => Assert.NotNull(Type.GetType(t.ArgsType, true)));

            ParamsSet parametres = new ParamsSet();
            plugin.SetParamsList(parametres);
            Assert.Equal(new[] { "ParamsGTSousFamille", "ParamsEtipSousFamille", "ParamsSaisonSousFamille" }, parametres.Where(p => p.Category == "OptionImportation").Select(p => p.Name));
            Assert.All(parametres.Where(p => p.Category == "OptionImportation"), p => Assert.Equal(ParamLocation.Local, p.SaveMethod));

            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                PluginManager.DefaultManager.Charger(typeof(PlugInfos).Assembly);
                CronTache tache = CronTache.CreateFromOperation(taches[1].Name);
                Assert.IsType<TacheCronExportEDI>(tache);
                Assert.Contains("UEG 0x02000095", tache.Run(ctx, "test"));
            }
        }
    }
}
