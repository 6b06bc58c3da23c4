using System.Drawing;
using System.Linq;
using AvForm;
using IOLicence;
using Parametrage;
using PlugIns;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Tests.Parametrage
{
    /// <summary>
    /// Un plugin d'essai aux entrées de menu variées : avec et sans icône, un groupe, une entrée soumise à la licence.
    /// </summary>
    public class GreffonMenusEssai : Plugin
    {
        protected override string GetName()
        {
            return "EssaiMenus";
        }

        protected override PluginEntry[] GetEntries()
        {
            Bitmap icone = new Bitmap(16, 16);
            return new PluginEntry[]
            {
                new PluginMenuEntry("Zèbres", icone),
                new PluginMenuEntry("-Groupe", icone),
                new PluginMenuEntry("Sans icône", null),
                new PluginMenuEntry("Abeilles", icone, CSTRights.CST_RIGHT_Import_Import)
            };
        }
    }

    public class PluginParametrageTests
    {
        [Fact]
        public void LaBoiteAOutilsOffreLesEntreesAIconeTrieesParTitre()
        {
            PluginManager.DefaultManager.Charger(typeof(GreffonMenusEssai).Assembly, typeof(PluginParametrage).Assembly);
            ParamsSet set = new ParamsSet();
            PluginManager.DefaultManager.OfType<PluginParametrage>().Single().SetParamsList(set);

            Assert.Equal("OptionsGenerales", set.GetCategory("OptionsToolBox").Parent);
            Param taille = set["ToolBarSize"];
            Assert.Equal(ParamType.UStart, taille.Type);
            Assert.Equal(PluginMenuEntry.IconSize.Medium, taille.DefaultValue);
            Param composition = set["ToolBarCompo"];
            Assert.Equal(ParamLocation.UserOnly, composition.SaveMethod);
            Assert.EndsWith("Utils0|IMailer.Annuaire\n", (string)composition.DefaultValue);
            string[] titres = ((PluginMenuEntry[])composition.Configuration).Select(e => e.Title).ToArray();
            Assert.Equal(new[] { "Abeilles", "Zèbres" }, titres.Where(t => t == "Abeilles" || t == "Zèbres" || t == "-Groupe" || t == "Sans icône"));
        }
    }
}
