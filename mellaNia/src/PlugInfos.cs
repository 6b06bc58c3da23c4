/*
 * Declares a plugin: the import options it adds to the settings, its name, the licence option it
 * requires and the scheduled tasks it offers. Each override builds its result afresh on every
 * call, and none keeps state.
 */
using IOLicence;
using PlugIns;
using RepGestionBase;
using System.Collections.Generic;
using System.Linq;
using TemplateObjet.ParamsControl;

namespace mellaNia
{
    public class PlugInfos : Plugin
    {
        public override void SetParamsList(ParamsSet Params)
        {
            // Base options are registered first, and the import category and parameters below are
            // added after them.
            base.SetParamsList(Params);

            // The "OptionImportation" key given here is the one the three parameters below use to
            // attach to this category, so the strings must match.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionImportation", LoadResources.LoadPack.Translate("Options Importation"), ""));

            // Three parameters stored locally: a size grid, labels and a season for sub-family
            // imports, keyed 5020, 5030 and 5040. Each uses the same translated text as its label
            // and its description.
            Params.AddParam(new Param("OptionImportation", "ParamsGTSousFamille", 5020, LoadResources.LoadPack.Translate("Grille de tailles pour l'importation des sous-familles"), ParamType.TYP_GRILLETAILLE, "", ParamLocation.Local, LoadResources.LoadPack.Translate("Grille de tailles pour l'importation des sous-familles")));
            Params.AddParam(new Param("OptionImportation", "ParamsEtipSousFamille", 5030, LoadResources.LoadPack.Translate("Etiquettes pour l'importation des sous-familles"), ParamType.TYP_ETIQUETTE, "", ParamLocation.Local, LoadResources.LoadPack.Translate("Etiquettes pour l'importation des sous-familles")));
            Params.AddParam(new Param("OptionImportation", "ParamsSaisonSousFamille", 5040, LoadResources.LoadPack.Translate("Saison pour l'importation des sous-familles"), ParamType.TYP_SAISON, "", ParamLocation.Local, LoadResources.LoadPack.Translate("Saison pour l'importation des sous-familles")));

        }

        protected override string GetName()
        {
            return "ralrifen-Referencier";
        }

        protected override IOLicenceOptions[] GetLicenceNeed()
        {


            // Only one licence option is required.
            return new[] { IOLicenceOptions.CST_LIC_AutoPilot};
        }

        protected override PluginEntry[] GetEntries()
        {
            List<PluginEntry> Entries = new List<PluginEntry>();


            // Each task pairs its task type with an arguments type given as an assembly-qualified
            // name string, is filed under "Import - Export", and requires the same two import
            // rights.
            Entries.Add(new PluginCronTache(LoadResources.LoadPack.Translate("Importations"), typeof(TacheCron.TacheCronImportation), "Referencier.Utilitaires.ArgsImportations, Referencier", LoadResources.LoadPack.Translate("Import - Export"), new[] { CSTRights.CST_RIGHT_Import_Fonction, CSTRights.CST_RIGHT_Import_Import }));
            Entries.Add(new PluginCronTache(LoadResources.LoadPack.Translate("Exportation EDI"), typeof(TacheCron.TacheCronExportEDI), "Referencier.Utilitaires.ArgsExportationEDI, Referencier", LoadResources.LoadPack.Translate("Import - Export"), new[] { CSTRights.CST_RIGHT_Import_Fonction, CSTRights.CST_RIGHT_Import_Import }));
            Entries.Add(new PluginCronTache(LoadResources.LoadPack.Translate("Importation de photos"), typeof(TacheCron.TacheCronPhotoParDossier), "Referencier.Utilitaires.ArgsPhotoParDossier, Referencier", LoadResources.LoadPack.Translate("Import - Export"), new[] { CSTRights.CST_RIGHT_Import_Fonction, CSTRights.CST_RIGHT_Import_Import }));

            return Entries.ToArray();
        }
    }
}
