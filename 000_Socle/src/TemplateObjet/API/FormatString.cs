/*
 * Outils de texte : test numérique, remplacement d'un ensemble de caractères, mise en
 * forme (majuscules) et contrôle d'une adresse mail.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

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
        /// Chaque mot commence par une majuscule, le reste en minuscules.
        /// </summary>
        public static string UcWords(string Texte)
        {
            return Texte == null ? null : CultureInfo.GetCultureInfo("fr-FR").TextInfo.ToTitleCase(Texte.ToLower());
        }

        /// <summary>
        /// Texte affiché : première lettre en majuscule, espaces superflus ôtés.
        /// </summary>
        public static string Style(string Texte)
        {
            Texte = Regex.Replace((Texte ?? "").Trim(), @"\s+", " ");
            return Texte.Length == 0 ? Texte : char.ToUpper(Texte[0]) + Texte.Substring(1);
        }

        /// <summary>
        /// Vrai pour une adresse mail de forme nom@domaine.ext.
        /// </summary>
        public static bool IsMail(string Adresse)
        {
            return Adresse != null && Regex.IsMatch(Adresse.Trim(), @"^[^@\s<>()]+@[^@\s<>()]+\.[^@\s<>()]+$");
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
