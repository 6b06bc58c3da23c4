/*
 * Outils de texte : test numérique et remplacement d'un ensemble de caractères.
 */
using System.Globalization;
using System.Text;

namespace TemplateObjet.API
{
    public static class FormatString
    {
        /// <summary>
        /// Vrai si le texte est un nombre (entier ou décimal, point ou virgule).
        /// </summary>
        public static bool IsNumeric(string Texte)
        {
            if (string.IsNullOrWhiteSpace(Texte))
            {
                return false;
            }
            return decimal.TryParse(Texte.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal valeur);
        }

        /// <summary>
        /// Remplace chacun des caractères donnés par le caractère de remplacement.
        /// </summary>
        public static string Replace(string Texte, char[] Caracteres, char Remplacement)
        {
            if (Texte == null)
            {
                return null;
            }
            var resultat = new StringBuilder(Texte);
            for (int i = 0; i < resultat.Length; i++)
            {
                if (System.Array.IndexOf(Caracteres, resultat[i]) >= 0)
                {
                    resultat[i] = Remplacement;
                }
            }
            return resultat.ToString();
        }
    }
}
