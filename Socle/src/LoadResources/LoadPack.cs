/*
 * Ressources localisées : la culture courante, la traduction des textes
 * (le texte source sert de traduction tant qu'aucun pack n'en fournit), les durées
 * approchées, le nom de l'éditeur du programme et les chaînes localisables différées
 * (LString).
 */
using System;
using System.Globalization;
using System.Reflection;

namespace LoadResources
{
    public static partial class LoadPack
    {
        /// <summary>
        /// Culture de l'interface et des formats.
        /// </summary>
        public static CultureInfo CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");

        /// <summary>
        /// Traduit un texte de l'application dans la culture courante.
        /// </summary>
        public static string Translate(string Texte)
        {
            return Texte;
        }

        /// <summary>
        /// Traduit un format puis le remplit de ses arguments dans la culture courante.
        /// </summary>
        public static string StringFormat(string Format, params object[] Args)
        {
            return string.Format(CurrentCulture, Translate(Format), Args);
        }

        /// <summary>
        /// Traduit un format puis le remplit de ses arguments selon le format donné (monnaie...).
        /// </summary>
        public static string StringFormat(System.IFormatProvider Format, string Texte, params object[] Args)
        {
            return string.Format(Format, Translate(Texte), Args);
        }

        /// <summary>
        /// Durée approchée à l'unité la plus grande : « 45 secondes », « 3 minutes », « 2 heures », « 4 jours ».
        /// </summary>
        public static string FormatApproxDuration(TimeSpan Duree)
        {
            if (Duree.TotalMinutes < 1)
                return StringFormat("{0} secondes", (int)Duree.TotalSeconds);
            if (Duree.TotalHours < 1)
                return StringFormat("{0} minutes", (int)Duree.TotalMinutes);
            if (Duree.TotalDays < 1)
                return StringFormat("{0} heures", (int)Duree.TotalHours);
            return StringFormat("{0} jours", (int)Duree.TotalDays);
        }

        /// <summary>
        /// Éditeur du programme lancé (son attribut AssemblyCompany), "" s'il n'en a pas.
        /// </summary>
        public static string PublisherName
        {
            get { return Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? ""; }
        }
    }

    /// <summary>
    /// Chaîne localisable : un format et ses arguments, traduits à l'affichage.
    /// </summary>
    public class LString
    {
        private readonly string _Format;
        private readonly object[] _Args;

        private LString(string Format, object[] Args)
        {
            _Format = Format ?? "";
            _Args = Args ?? new object[0];
        }

        public static LString From(string Format, params object[] Args)
        {
            return new LString(Format, Args);
        }

        public override string ToString()
        {
            return _Args.Length == 0 ? LoadPack.Translate(_Format) : LoadPack.StringFormat(_Format, _Args);
        }
    }
}
