/*
 * Le plugin « piu-Ventes » : il déclare, gardés par magasin, les paramètres que lit la vente
 * (comportement local en XML, décimales, sous-famille des codes inconnus, bons et remises,
 * affichage des lignes, dates des soldes, de l'exercice et de la saisie), avec les valeurs
 * par défaut qu'en attend le code. Il n'a pas d'entrée. Sa catégorie n'est pas déclarée : la
 * fenêtre des paramètres, qui n'a pas d'éditeur pour ces valeurs, ne les liste pas (voir README).
 */
using System;
using LoadResources;
using PlugIns;
using RepGestionBase;
using TemplateObjet.ParamsControl;

namespace evroBex
{
    public class PluginVentes : Plugin
    {
        public override void SetParamsList(ParamsSet Params)
        {
            base.SetParamsList(Params);

            _Ajouter(Params, "LocalComportement", "Comportement local (création des articles, collection et taxe par défaut, options de la caisse)", new LocalComportement());
            _Ajouter(Params, "ParamTailleDecimal", "Nombre de décimales des montants affichés", 2);
            _Ajouter(Params, ConstantesBase.Dialogue.ParamsRFSInconnue, "Une ligne de code inconnu attend sa sous-famille", false);
            _Ajouter(Params, "AutoRBsurRemise", "Le retour d'articles s'ajoute à la remise de fin de ticket", false);
            _Ajouter(Params, "ParamsChequecadeauNonSecable", "Chèques cadeaux non sécables", false);
            _Ajouter(Params, "ParamsSolPayUse", "Lignes de détaxe non recalculées", false);
            _Ajouter(Params, "ParamsSeuilRbHorsSolde", "Seuil des bons de retour sans les soldes ni les promotions", false);
            _Ajouter(Params, "ParamsSeuilRbRF", "Seuil de la remise fidélité avec les soldes et les promotions", false);
            _Ajouter(Params, "ParamsFiltreRB", "Filtre des sous-familles du seuil des bons de retour (XML)", "");
            _Ajouter(Params, "ParamsTypeAffichageVteComposite", "Libellé composé des lignes (<modele>, <niveau1>...)", "");
            _Ajouter(Params, "ParamsFreepryNJ", "Jours de validité des bons de remise (0 : sans fin)", 0);
            _Ajouter(Params, "ParamNBJourTicketAfficher", "Jours des tickets récents d'une carte", 0);
            _Ajouter(Params, "moisperention", "Jours de validité passée des bons d'un client", 0);
            _Ajouter(Params, "ParamDateSoleDebut", "Début des soldes", DateTime.MinValue);
            _Ajouter(Params, "ParamDateSoleFin", "Fin des soldes", DateTime.MinValue);
            _Ajouter(Params, "ParamDateExercice", "Fin de l'exercice de référence des mises à jour des ventes", DateTime.MinValue);
            _Ajouter(Params, "ParamLimitDate", "Date avant laquelle aucune vente ne se saisit", new DateTime(2000, 1, 1));
        }

        private static void _Ajouter(ParamsSet Params, string Nom, string Titre, object Defaut)
        {
            Params.AddParam(new Param("OptionVente", Nom, LoadPack.Translate(Titre), ParamType.UStart, Defaut, ParamLocation.Magasin, LoadPack.Translate(Titre)));
        }

        protected override string GetName()
        {
            return "piu-Ventes";
        }

        protected override PluginEntry[] GetEntries()
        {
            return new PluginEntry[0];
        }
    }
}
