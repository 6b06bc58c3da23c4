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
        Aucun = AUCUN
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
        /// Symbole du système de mesure ; le numéro du système quand son symbole n'est pas connu.
        /// </summary>
        public static string SymboleMetrique(SystemeMetrique Systeme)
        {
            return Systeme == SystemeMetrique.AUCUN ? "" : string.Format(CultureInfo.InvariantCulture, "#{0}", (int)Systeme);
        }
    }
}
