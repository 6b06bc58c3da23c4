/*
 * Valeurs des paramètres d'un utilisateur (profil) : son filtre de données, son
 * profil, les options booléennes et textes nommés, le cache système (magasins) et le
 * comportement local de création des articles.
 */
namespace TemplateObjet.ParamsControl
{
    public interface IParamsValues
    {
        /// <summary>
        /// Filtre de données du profil (XML des filtres).
        /// </summary>
        string XmlFilter { get; }

        /// <summary>
        /// Numéro du profil.
        /// </summary>
        string No_Profil { get; }

        /// <summary>
        /// Option booléenne nommée (faux si absente).
        /// </summary>
        bool GetBool(string Nom);

        /// <summary>
        /// Paramètre texte nommé ("" si absent).
        /// </summary>
        string GetString(string Nom);

        ISystemCache SystemCache { get; }

        LocalComportement LocalComportement { get; }
    }

    /// <summary>
    /// Données de référence gardées en mémoire.
    /// </summary>
    public interface ISystemCache
    {
        IMagasins Magasins { get; }
    }

    /// <summary>
    /// Magasins connus, par numéro.
    /// </summary>
    public interface IMagasins
    {
        /// <summary>
        /// Magasin de ce numéro, ou null.
        /// </summary>
        IMagasin GetByNo(string NoMagasin);
    }

    public interface IMagasin
    {
        /// <summary>
        /// Numéro du pays du magasin.
        /// </summary>
        long NoPays { get; }
    }
}
