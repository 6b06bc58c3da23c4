/*
 * Journal de l'application : un journal par opération (ULog), rattaché à son parent,
 * écrit sur la sortie d'erreur avec l'heure, le niveau et le nom de l'opération.
 */
using System;
using System.IO;
using System.Net;

namespace logger
{
    /// <summary>
    /// Niveaux de journalisation, du plus bavard au plus grave.
    /// </summary>
    public enum LogLevel
    {
        Internal,
        Debug,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Un journal nommé ; les journaux d'opérations s'obtiennent par CreateLogOperation.
    /// </summary>
    public class ULog
    {
        private static readonly object _SyncSortie = new object();

        /// <summary>
        /// Journal général de l'application.
        /// </summary>
        public static ULog AppLog { get; } = new ULog("app");

        /// <summary>
        /// Niveau à partir duquel une ligne est écrite.
        /// </summary>
        public static LogLevel NiveauMinimum = LogLevel.Info;

        /// <summary>
        /// Destination des lignes de journal.
        /// </summary>
        public static TextWriter Sortie = Console.Error;

        public readonly string Name;

        private string _Information = "";

        public ULog(string Name)
        {
            this.Name = Name;
        }

        /// <summary>
        /// Précise le contexte (utilisateur, profil, poste, magasin, adresse distante) repris sur chaque ligne.
        /// </summary>
        public void SetInformation(string Utilisateur, int NoProfil, string Poste, int NoMagasin, IPEndPoint Distant)
        {
            string info = "";
            if (!string.IsNullOrEmpty(Utilisateur)) info += " user=" + Utilisateur;
            if (NoProfil != 0) info += " profil=" + NoProfil;
            if (!string.IsNullOrEmpty(Poste)) info += " poste=" + Poste;
            if (NoMagasin != 0) info += " magasin=" + NoMagasin;
            if (Distant != null) info += " " + Distant;
            _Information = info;
        }

        /// <summary>
        /// Crée le journal d'une opération, nommé sous celui-ci.
        /// </summary>
        public ULog CreateLogOperation(string Operation)
        {
            return new ULog(Name + "/" + Operation) { _Information = _Information };
        }

        public void Log(LogLevel Level, string Format, params object[] Args)
        {
            if (Level < NiveauMinimum)
            {
                return;
            }
            string texte = (Args == null || Args.Length == 0) ? Format : LoadResources.LoadPack.StringFormat(Format, Args);
            lock (_SyncSortie)
            {
                Sortie.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-8} [{2}{3}] {4}", DateTime.Now, Level, Name, _Information, texte);
            }
        }

        public void Debug(string Format, params object[] Args)
        {
            Log(LogLevel.Debug, Format, Args);
        }

        public void Info(string Texte)
        {
            Log(LogLevel.Info, "{0}", Texte);
        }

        public void Warning(Exception Erreur, string Format = null, params object[] Args)
        {
            Log(LogLevel.Warning, "{0}{1}", Format == null ? "" : LoadResources.LoadPack.StringFormat(Format, Args) + " : ", Erreur);
        }

        public void Error(Exception Erreur)
        {
            Log(LogLevel.Error, "{0}", Erreur);
        }
    }
}
