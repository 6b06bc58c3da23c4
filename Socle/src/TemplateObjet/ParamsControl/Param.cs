/*
 * Définition d'un paramètre : sa catégorie, son nom, son ordre d'affichage, son titre,
 * le type de son éditeur, sa valeur par défaut (dont le type est celui de la valeur),
 * l'endroit où il est gardé, sa description et la configuration propre à son éditeur
 * (choix offerts, type de port, fonction d'auto-configuration...).
 */
using System.Collections.Generic;

namespace TemplateObjet.ParamsControl
{
    public class Param
    {
        /// <summary>
        /// Auto-configuration : pour la valeur choisie, remplit les valeurs (par nom de
        /// paramètre) à donner aux autres paramètres.
        /// </summary>
        public delegate void AutoConfigureHandler(object Valeur, Dictionary<string, object> Parametres, IParamsValues MetierParametre);

        public readonly string Category;

        public readonly string Name;

        public readonly int Order;

        public readonly string Title;

        public readonly ParamType Type;

        public readonly object DefaultValue;

        /// <summary>
        /// Endroit où la valeur est gardée.
        /// </summary>
        public readonly ParamLocation SaveMethod;

        public readonly string Description;

        public readonly object Configuration;

        public Param(string Category, string Name, string Title, ParamType Type, object DefaultValue, ParamLocation SaveMethod, string Description, object Configuration = null)
            : this(Category, Name, 0, Title, Type, DefaultValue, SaveMethod, Description, Configuration)
        {
        }

        public Param(string Category, string Name, int Order, string Title, ParamType Type, object DefaultValue, ParamLocation SaveMethod, string Description, object Configuration = null)
        {
            this.Category = Category;
            this.Name = Name;
            this.Order = Order;
            this.Title = Title;
            this.Type = Type;
            this.DefaultValue = DefaultValue;
            this.SaveMethod = SaveMethod;
            this.Description = Description;
            this.Configuration = Configuration;
        }
    }

    /// <summary>
    /// Type d'un paramètre : l'éditeur qui le saisit.
    /// </summary>
    public enum ParamType
    {
        /// <summary>
        /// Choix dans une énumération, pris en compte au démarrage.
        /// </summary>
        UStart,
        /// <summary>
        /// Choix multiple ordonné dans une liste (la configuration).
        /// </summary>
        UXMultiSelectTableD,
        /// <summary>
        /// Choix dans une énumération qui configure d'autres paramètres.
        /// </summary>
        TYP_AUTOPARAM,
        TYP_CLAVIERSTACTILES,
        TYP_AFFICHEUR,
        TYP_CUSTOMREPORTDEF,
        TYP_ETIQUETTE,
        TYP_ETIQUETTECLIENT,
        TYP_GRILLETAILLE,
        TYP_PLANACHAT,
        TYP_POINT,
        TYP_PORT,
        TYP_SAISON,
        TYP_SITEINTERNET,
        TYP_DECIMAL6
    }

    /// <summary>
    /// Endroit où un paramètre est gardé.
    /// </summary>
    public enum ParamLocation
    {
        /// <summary>
        /// Commun à tous (params_base).
        /// </summary>
        Base,
        /// <summary>
        /// Par magasin (params_magasin).
        /// </summary>
        Magasin,
        /// <summary>
        /// Par magasin et profil (params_magasin_profil).
        /// </summary>
        MagasinProfil,
        /// <summary>
        /// Par utilisateur seulement (params_profil).
        /// </summary>
        UserOnly,
        /// <summary>
        /// Sur le poste.
        /// </summary>
        Local
    }
}
