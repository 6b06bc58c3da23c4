/*
 * Journal de l'application : un journal par opération (ULog), rattaché à son parent,
 * écrit sur la sortie d'erreur avec l'heure, le niveau et le nom de l'opération,
 * et dans les fichiers du système de journaux (ULogSystem) quand il y en a un ;
 * chaque journal porte un identifiant de contexte (CtxId) et le sien (CtxLogId).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

namespace logger
{
    /// <summary>
    /// Niveaux de journalisation, du plus bavard au plus grave.
    /// </summary>
    public enum LogLevel
    {
        [Description("interne")]
        Internal,
        [Description("debug")]
        Debug,
        [Description("info")]
        Info,
        [Description("attention")]
        Warning,
        [Description("erreur")]
        Error,
        /// <summary>
        /// Autre orthographe de Debug.
        /// </summary>
        LogLevel_Debug = Debug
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

        private static long _DernierId;

        public readonly string Name;

        private string _Information = "";

        private readonly List<string> _Lignes = new List<string>();

        public ULog(string Name)
        {
            this.Name = Name;
            CtxLogId = _NouvelId();
            CtxId = CtxLogId;
        }

        private static string _NouvelId()
        {
            return string.Format("{0:x}-{1:x}", DateTime.UtcNow.Ticks, Interlocked.Increment(ref _DernierId));
        }

        /// <summary>
        /// Système de journaux (fichiers) où ce journal écrit ; par défaut celui de l'application.
        /// </summary>
        public ULogSystem LogSystem
        {
            get { return _LogSystem ?? ULogSystem.Courant; }
            set { _LogSystem = value; }
        }

        private ULogSystem _LogSystem;

        /// <summary>
        /// Identifiant du contexte de journalisation (partagé par les journaux d'une même opération).
        /// </summary>
        public string CtxId { get; private set; }

        /// <summary>
        /// Identifiant propre de ce journal.
        /// </summary>
        public string CtxLogId { get; private set; }

        /// <summary>
        /// Ouvre un nouveau contexte de journalisation : ses lignes se retrouvent par ce nouveau CtxId.
        /// </summary>
        public void NewContext()
        {
            CtxId = CtxLogId;
        }

        private bool _DebugMode;

        /// <summary>
        /// Vrai si les lignes de debug de ce journal sont écrites.
        /// </summary>
        public bool DebugMode
        {
            get { return _DebugMode || NiveauMinimum <= LogLevel.Debug; }
            set { _DebugMode = value; }
        }

        /// <summary>
        /// Si vrai, le journal garde ses lignes en mémoire (Lines), pour être envoyé.
        /// </summary>
        public bool KeepLines { get; set; }

        /// <summary>
        /// Lignes gardées quand KeepLines est vrai.
        /// </summary>
        public string[] Lines
        {
            get { lock (_Lignes) { return _Lignes.ToArray(); } }
        }

        /// <summary>
        /// Journal d'audit NF525 (événements fiscaux) de ce journal.
        /// </summary>
        public ULogNF525 NF525
        {
            get { return new ULogNF525(this); }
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
            return new ULog(Name + "/" + Operation) { _Information = _Information, _LogSystem = _LogSystem, CtxId = CtxId, _DebugMode = _DebugMode };
        }

        /// <summary>
        /// Crée un journal de premier niveau (hors de l'arborescence de celui-ci), dans le même système de journaux.
        /// </summary>
        public ULog CreateRootLog(string Nom)
        {
            return new ULog(Nom) { _Information = _Information, _LogSystem = _LogSystem, _DebugMode = _DebugMode };
        }

        private int _NbEntries, _NbErreurs, _NbAvertissements;

        /// <summary>Nombre de lignes écrites par ce journal (toutes, et en erreur, en avertissement).</summary>
        public int NbEntries
        {
            get { return _NbEntries; }
        }

        public bool HasErrors
        {
            get { return _NbErreurs > 0; }
        }

        public bool HasWarning
        {
            get { return _NbAvertissements > 0; }
        }

        /// <summary>
        /// Ouvre le journal nommé d'un traitement (une tâche), sous celui-ci.
        /// </summary>
        public ULog OpenLog(string Nom)
        {
            return CreateLogOperation(Nom);
        }

        public void Log(LogLevel Level, string Format, params object[] Args)
        {
            Interlocked.Increment(ref _NbEntries);
            if (Level == LogLevel.Error)
                Interlocked.Increment(ref _NbErreurs);
            else if (Level == LogLevel.Warning)
                Interlocked.Increment(ref _NbAvertissements);
            if (Level < NiveauMinimum && !(Level == LogLevel.Debug && _DebugMode))
            {
                return;
            }
            string texte = (Args == null || Args.Length == 0) ? Format : LoadResources.LoadPack.StringFormat(Format, Args);
            DateTimeOffset maintenant = DateTimeOffset.Now;
            lock (_SyncSortie)
            {
                Sortie.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-8} [{2}{3}] {4}", maintenant.LocalDateTime, Level, Name, _Information, texte);
            }
            if (KeepLines)
            {
                lock (_Lignes)
                {
                    _Lignes.Add(string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", maintenant.LocalDateTime, Level, texte));
                }
            }
            LogSystem?.Ecrire(maintenant, Level, CtxId, CtxLogId, Name, texte);
        }

        public void Debug(string Format, params object[] Args)
        {
            Log(LogLevel.Debug, Format, Args);
        }

        /// <summary>
        /// Ligne d'information ; sans arguments, le texte est écrit tel quel.
        /// </summary>
        public void Info(string Format, params object[] Args)
        {
            Log(LogLevel.Info, Format, Args);
        }

        /// <summary>
        /// Ligne d'avertissement ; sans arguments, le texte est écrit tel quel.
        /// </summary>
        public void Warning(string Format, params object[] Args)
        {
            Log(LogLevel.Warning, Format, Args);
        }

        public void Warning(Exception Erreur, string Format = null, params object[] Args)
        {
            Log(LogLevel.Warning, "{0}{1}", Format == null ? "" : LoadResources.LoadPack.StringFormat(Format, Args) + " : ", Erreur);
        }

        /// <summary>
        /// Ligne d'erreur ; sans arguments, le texte est écrit tel quel.
        /// </summary>
        public void Error(string Format, params object[] Args)
        {
            Log(LogLevel.Error, Format, Args);
        }

        public void Error(Exception Erreur)
        {
            Log(LogLevel.Error, "{0}", Erreur);
        }

        public void Error(Exception Erreur, string Format, params object[] Args)
        {
            Log(LogLevel.Error, "{0} : {1}", LoadResources.LoadPack.StringFormat(Format, Args), Erreur);
        }
    }
}
