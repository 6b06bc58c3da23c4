/*
 * Registers the toolbox settings with the parameter set: a category under the general options, an
 * icon size choice that defaults to medium, and a toolbox composition whose choices are the menu
 * entries of every loaded plugin. Both settings are stored per user only. The plugin itself
 * contributes no entries.
 */
using AvForm;
using System;
using System.Collections.Generic;
using System.Linq;
using TemplateObjet.ParamsControl;

namespace Parametrage
{
    public class PluginParametrage : PlugIns.Plugin
    {
        public override void SetParamsList(ParamsSet Params)
        {
            base.SetParamsList(Params);

            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsToolBox", LoadResources.LoadPack.Translate("Boîte à outils"), ""));
            // Default composition with one entry per line: a group label and a type name separated
            // by '|'. Every line, including the last, ends with a newline.
            String DefaultVal = "system|IMailer.MsgReceiptBox\n"
                                        + "Mouvements de stock|Mouvements.ListeCommandes\n"
                                        + "Mouvements de stock|Mouvements.ListeReceptions\n"
                                        + "Mouvements de stock|Mouvements.ListeTransferts\n"
                                        + "Mouvements de stock|Mouvements.Etiquettes.UIEtiquettesLivEdit\n"
                                        + "Ventes|Ventes.ListeVentesNF525\n"
                                        + "Ventes|Ventes.AutoVenteNF525\n"
                                        + "MReportDesigner|MReportDesigner.UI.Manager.ReportBuilder\n"
                                        + "AnalysesParGraph|AnalysesParGraph.StatsWindow\n"
                                        + "Analyses|FicheStock.FSMere\n"
                                        + "Clients|Clients.ListeClients\n"
                                        + "Utils0|IMailer.Annuaire\n"
                                        ;
            List<AvForm.PluginMenuEntry> PluginsEntries = new List<AvForm.PluginMenuEntry>();
            // Walks every entry of every plugin known to the default manager and keeps only the
            // menu entries.
            foreach (PlugIns.Plugin plugin in PlugIns.PluginManager.DefaultManager)
            {
                foreach (PlugIns.PluginEntry entry in plugin)
                {
                    if (entry is PluginMenuEntry)
                    {
                        PluginMenuEntry menuEntry = entry as PluginMenuEntry;
                        // The empty-title test comes first because Substring(0, 1) on an empty
                        // title would throw. A title such as "-Ventes" marks a group and is
                        // skipped. Any other entry is kept only if it has an icon and is not
                        // already in the list.
                        if ((menuEntry.Title == "") || (menuEntry.Title.Substring(0, 1) != "-")) // Si ce n'est pas un groupe d'entrées (primitif)...
                            if ((menuEntry.pIcon != null) && (!PluginsEntries.Contains((AvForm.PluginMenuEntry)entry)))
                                PluginsEntries.Add((AvForm.PluginMenuEntry)entry);
                    }
                }
            }
            // The list is sorted by title, so the selection offers the entries in that order.
            PluginsEntries.Sort(new PluginMenuEntry.SortByTitle());

            Params.AddParam(new Param("OptionsToolBox", "ToolBarSize", LoadResources.LoadPack.Translate("Format des icônes"), ParamType.UStart, AvForm.PluginMenuEntry.IconSize.Medium,
                                      ParamLocation.UserOnly, LoadResources.LoadPack.Translate("Format d'affichage des icônes.")));
            // The collected entries become the choices offered for the composition, and DefaultVal
            // is the starting value.
            Params.AddParam(new Param("OptionsToolBox", "ToolBarCompo", LoadResources.LoadPack.Translate("Composition de la barre d'outils"), ParamType.UXMultiSelectTableD, DefaultVal,
                                      ParamLocation.UserOnly, LoadResources.LoadPack.Translate("Disposition et composition de votre boite à outils."), PluginsEntries.ToArray()));
        }
        protected override string GetName()
        {
            return "Utils3";
        }

        protected override PlugIns.PluginEntry[] GetEntries()
        {
            return new PlugIns.PluginEntry[0];
        }
    }
}
