/*
 * Système de mesure d'un article vendu au métrage, au poids... (colonne lue en
 * entier) et sa conversion pour l'archive NF525. Les systèmes et leurs symboles
 * ne sont pas décrits dans le code fourni : hors AUCUN, la quantité est rendue
 * en unités de taille et le symbole montre le numéro du système.
 */
using System.Globalization;

namespace RepCommon
{
    public enum SystemeMetrique
    {
        AUCUN = 0,
        Aucun = AUCUN,
        /// <summary>Vente à la pièce.</summary>
        avPIECE = 1
    }

    /// <summary>
    /// Type d'un document NF525 (colonne lue en entier) ; ses noms ne sont pas fournis, il s'écrit par son numéro.
    /// </summary>
    public enum TypeDocumment
    {
    }

    public static class ConvertionMetrique
    {
        /// <summary>
        /// Quantité mesurée : la quantité vendue multipliée par la taille de l'unité vendue.
        /// </summary>
        public static string Qte(SystemeMetrique Systeme, decimal Quantite, int Taille)
        {
            return (Quantite * Taille).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Quantité affichée sur une ligne de vente : la quantité et, hors vente à la pièce, sa mesure et son symbole.
        /// </summary>
        public static string AfficheQte(SystemeMetrique Systeme, int Quantite, int Taille)
        {
            if (Systeme == SystemeMetrique.AUCUN || Systeme == SystemeMetrique.avPIECE)
            {
                return Quantite.ToString(CultureInfo.InvariantCulture);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Qte(Systeme, Quantite, Taille), SymboleMetrique(Systeme)).Trim();
        }

        /// <summary>
        /// Symbole du système de mesure ; le numéro du système quand son symbole n'est pas connu.
        /// </summary>
        public static string SymboleMetrique(SystemeMetrique Systeme)
        {
            return Systeme == SystemeMetrique.AUCUN ? "" : string.Format(CultureInfo.InvariantCulture, "#{0}", (int)Systeme);
        }
    }
}
