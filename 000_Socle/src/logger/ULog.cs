/*
 * Journal de l'application : un journal par opération (ULog), rattaché à son parent,
 * écrit sur la sortie d'erreur avec l'heure, le niveau et le nom de l'opération.
 */
using System;
using System.IO;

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

        public ULog(string Name)
        {
            this.Name = Name;
        }

        /// <summary>
        /// Crée le journal d'une opération, nommé sous celui-ci.
        /// </summary>
        public ULog CreateLogOperation(string Operation)
        {
            return new ULog(Name + "/" + Operation);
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
                Sortie.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-8} [{2}] {3}", DateTime.Now, Level, Name, texte);
            }
        }

        public void Debug(string Format, params object[] Args)
        {
            Log(LogLevel.Debug, Format, Args);
        }

        public void Warning(Exception Erreur, string Format = null, params object[] Args)
        {
            Log(LogLevel.Warning, "{0}{1}", Format == null ? "" : LoadResources.LoadPack.StringFormat(Format, Args) + " : ", Erreur);
        }
    }
}
