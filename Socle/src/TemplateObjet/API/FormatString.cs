/*
 * Outils de texte : test numérique, remplacement d'un ensemble de caractères, mise en
 * forme (majuscules), contrôle d'une adresse mail, prénoms composés, assemblage des
 * parties non vides d'un libellé, code barre présenté et texte placé dans une requête.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
        public static string Style(this string Texte)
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

        /// <summary>
        /// Prénom présenté : chaque partie (séparée par un espace ou un tiret) en majuscule puis minuscules.
        /// </summary>
        public static string StylePrenom(string Prenom)
        {
            var resultat = new StringBuilder((Prenom ?? "").Trim().ToLower());
            for (int i = 0; i < resultat.Length; i++)
            {
                if (i == 0 || resultat[i - 1] == ' ' || resultat[i - 1] == '-')
                {
                    resultat[i] = char.ToUpper(resultat[i], CultureInfo.CurrentCulture);
                }
            }
            return resultat.ToString();
        }

        /// <summary>
        /// Les parties non vides, sans espaces autour, séparées par un espace.
        /// </summary>
        public static string SansChaineVide(params string[] Parties)
        {
            return string.Join(" ", Parties.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }

        public static string SansChaineVide(List<string> Parties)
        {
            return SansChaineVide(Parties.ToArray());
        }

        /// <summary>
        /// Code barre présenté comme sous ses barres.
        /// </summary>
        public static string FormatageCodeBarre(string Code)
        {
            return RepCommon.ProcedureFormatage.PCodeBarreHumains(null, null, Code);
        }

        /// <summary>
        /// Texte à placer entre apostrophes dans une requête : l'apostrophe est doublée.
        /// </summary>
        public static string SqlEscape(string Texte)
        {
            return (Texte ?? "").Replace("'", "''");
        }
    }
}
