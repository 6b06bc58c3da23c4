/*
 * Écriture des valeurs dans le texte des requêtes PostgreSQL et relecture : dates
 * (« yyyy-MM-dd », « yyyy-MM-dd HH:mm:ss.fff »), décimaux au point, listes pour IN (...),
 * textes placés entre apostrophes ; et classement des erreurs de la base (SqlCommonError).
 * Les littéraux suivent standard_conforming_strings (par défaut depuis PostgreSQL 9.1) :
 * seule l'apostrophe s'échappe, en la doublant.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Npgsql;

namespace RepCommon
{
    public static class StringSQL
    {
        /// <summary>
        /// Erreurs de la base reconnues par leur code SQLSTATE.
        /// </summary>
        public enum SqlCommonError
        {
            /// <summary>
            /// Pas une erreur de la base.
            /// </summary>
            NoError,
            /// <summary>
            /// 42P01 : table inconnue.
            /// </summary>
            UndefinedTable,
            /// <summary>
            /// 42703 : colonne inconnue.
            /// </summary>
            UndefinedColumn,
            /// <summary>
            /// 23505 : clé déjà présente.
            /// </summary>
            UniqueViolation,
            /// <summary>
            /// 23503 : référence à une ligne absente, ou ligne encore référencée.
            /// </summary>
            ForeignKeyViolation,
            /// <summary>
            /// 23502 : valeur obligatoire absente.
            /// </summary>
            NotNullViolation,
            /// <summary>
            /// 40P01 : interblocage.
            /// </summary>
            Deadlock,
            /// <summary>
            /// Toute autre erreur de la base.
            /// </summary>
            Other
        }

        private const string _FormatDate = "yyyy-MM-dd";

        private const string _FormatDateHeure = "yyyy-MM-dd HH:mm:ss.fff";

        public static string FormatSQLDate(this DateTime Date)
        {
            return Date.ToString(_FormatDate, CultureInfo.InvariantCulture);
        }

        public static string FormatSQLDateTime(this DateTime Date)
        {
            return Date.ToString(_FormatDateHeure, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Date et heure en temps universel (colonnes des dates d'exécution des tâches).
        /// </summary>
        public static string FormatSQLUDateTime(this DateTime Date)
        {
            return Date.ToUniversalTime().FormatSQLDateTime();
        }

        /// <summary>
        /// Image gardée en base 64 dans une colonne ; un texte vide donne null.
        /// </summary>
        public static System.Drawing.Image ImgFromBase64(string Base64)
        {
            if (string.IsNullOrEmpty(Base64))
                return null;
            return System.Drawing.Image.FromStream(new System.IO.MemoryStream(Convert.FromBase64String(Base64)));
        }

        public static string FormatSQLDecimal(this decimal Valeur)
        {
            return Valeur.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Date lue d'un texte de la base (« yyyy-MM-dd », avec ou sans heure) ; un texte vide donne DateTime.MinValue.
        /// </summary>
        public static DateTime FromSQLDateTime(this string Texte)
        {
            if (string.IsNullOrWhiteSpace(Texte))
            {
                return DateTime.MinValue;
            }
            DateTime date;
            if (DateTime.TryParse(Texte, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
            {
                return date;
            }
            throw new FormatException(string.Format("«{0}» n'est pas une date SQL", Texte));
        }

        /// <summary>
        /// Nombre lu d'un texte (au point ou à la virgule) ou d'une valeur numérique ; vide ou null donne 0.
        /// </summary>
        public static decimal SQLToDecimal(object Valeur)
        {
            if (Valeur == null || Valeur is DBNull)
            {
                return 0m;
            }
            string texte = Valeur as string;
            if (texte == null)
            {
                return Convert.ToDecimal(Valeur, CultureInfo.InvariantCulture);
            }
            texte = texte.Trim().Replace(',', '.');
            if (texte == "")
            {
                return 0m;
            }
            return decimal.Parse(texte, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Liste de valeurs pour IN (...) ou ARRAY[...] : chaque valeur entre apostrophes ('1','2'),
        /// ce que PostgreSQL convertit au type de la colonne. Une liste vide donne NULL ; un texte seul est une valeur.
        /// </summary>
        public static string GenerationIN(this IEnumerable Valeurs)
        {
            if (Valeurs is string)
            {
                return "'" + AddSlash((string)Valeurs) + "'";
            }
            var liste = new StringBuilder();
            if (Valeurs != null)
            {
                foreach (object valeur in Valeurs)
                {
                    if (liste.Length > 0)
                    {
                        liste.Append(',');
                    }
                    if (valeur == null || valeur is DBNull)
                    {
                        liste.Append("NULL");
                    }
                    else
                    {
                        liste.Append('\'').Append(AddSlash(_Texte(valeur))).Append('\'');
                    }
                }
            }
            return liste.Length == 0 ? "NULL" : liste.ToString();
        }

        /// <summary>
        /// Autre nom de GenerationIN (chaque valeur entre apostrophes).
        /// </summary>
        public static string GenerationINCote(this IEnumerable Valeurs)
        {
            return GenerationIN(Valeurs);
        }

        private static string _Texte(object Valeur)
        {
            if (Valeur is DateTime)
            {
                return ((DateTime)Valeur).FormatSQLDateTime();
            }
            if (Valeur is bool)
            {
                return (bool)Valeur ? "true" : "false";
            }
            return Convert.ToString(Valeur, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Texte à placer entre apostrophes dans une requête : l'apostrophe est doublée.
        /// </summary>
        public static string AddSlash(this string Texte)
        {
            return Texte == null ? "" : Texte.Replace("'", "''");
        }

        /// <summary>
        /// XML à placer entre apostrophes dans une requête et à garder tel quel en base : l'apostrophe
        /// devient l'entité &amp;apos; (le XML reste le même une fois lu). DecoSlash fait l'inverse.
        /// </summary>
        public static string EncodeSlash(this string Xml)
        {
            return Xml == null ? "" : Xml.Replace("'", "&apos;");
        }

        public static string DecoSlash(this string Xml)
        {
            return Xml == null ? "" : Xml.Replace("&apos;", "'");
        }

        /// <summary>
        /// Classe l'erreur de la base portée par Erreur (ou l'une de ses exceptions internes).
        /// </summary>
        public static SqlCommonError GetSqlCommonError(Exception Erreur)
        {
            PostgresException erreurBase = TrouverErreurBase(Erreur);
            if (erreurBase == null)
            {
                return SqlCommonError.NoError;
            }
            switch (erreurBase.SqlState)
            {
                case "42P01":
                    return SqlCommonError.UndefinedTable;
                case "42703":
                    return SqlCommonError.UndefinedColumn;
                case "23505":
                    return SqlCommonError.UniqueViolation;
                case "23503":
                    return SqlCommonError.ForeignKeyViolation;
                case "23502":
                    return SqlCommonError.NotNullViolation;
                case "40P01":
                    return SqlCommonError.Deadlock;
                default:
                    return SqlCommonError.Other;
            }
        }

        /// <summary>
        /// L'erreur PostgreSQL d'une exception ou de ses exceptions internes ; null s'il n'y en a pas.
        /// </summary>
        internal static PostgresException TrouverErreurBase(Exception Erreur)
        {
            for (Exception e = Erreur; e != null; e = e.InnerException)
            {
                if (e is PostgresException)
                {
                    return (PostgresException)e;
                }
                if (e is AggregateException)
                {
                    foreach (Exception interne in ((AggregateException)e).InnerExceptions)
                    {
                        PostgresException trouvee = TrouverErreurBase(interne);
                        if (trouvee != null)
                        {
                            return trouvee;
                        }
                    }
                }
            }
            return null;
        }
    }
}
