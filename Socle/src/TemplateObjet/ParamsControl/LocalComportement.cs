/*
 * Comportement local de la création d'articles : plans d'achat en temps réel,
 * génération des codes (masques, scripts de gencod), des articles, prix et
 * tailles, prix catalogue, monnaie par défaut et arrondi ; taxe par défaut,
 * collection des régularisations et options de la vente en caisse.
 */
using System.Collections.Generic;
using TemplateObjet.ParamsControl.TypeParametre;

namespace TemplateObjet.ParamsControl
{
    public class LocalComportement
    {
        public bool PlanAchatTempReel;

        public bool GenerationGencod;

        public string MaskArticle = "";

        public string MaskGencod = "";

        public bool GenerationScriptGencod;

        public ScriptGencodParams GenerationScriptGencodParams = new ScriptGencodParams();

        public bool GenerationAllArticle;

        public bool GenerationAllPrix;

        public bool GenerationAllTaille;

        public bool CreationPrixCatalogue;

        /// <summary>
        /// Numéro de la monnaie par défaut.
        /// </summary>
        public string MonnaieDefaut = "";

        /// <summary>
        /// Nombre de décimales des prix calculés.
        /// </summary>
        public int TailleDecimal = 2;

        /// <summary>
        /// Taille maximale (en pixels) d'une photo ajoutée à un diaporama.
        /// </summary>
        public int DiaporamaInsertPhotoMaxSize = 1024;

        /// <summary>
        /// Groupe de taxes par défaut (numéro) des lignes sans article.
        /// </summary>
        public string TaxeDefault = "16384";

        /// <summary>
        /// Collection par défaut des transferts de régularisation (libellé, numéro).
        /// </summary>
        public string CollectionDefaut = "";

        public long NoCollectionDefaut;

        /// <summary>
        /// Les mouvements recalculent les coefficients de tous les articles.
        /// </summary>
        public bool OptionsCoefAll;

        public OptionVente OptionVente = new OptionVente();
    }

    /// <summary>
    /// Scripts de génération des gencods.
    /// </summary>
    public class ScriptGencodParams
    {
        public List<ScriptGencod> ScriptGencods = new List<ScriptGencod>();
    }
}
