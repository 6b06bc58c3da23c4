/*
 * Traitement suivi : un titre, un journal, un parent, l'étape en cours (Doing)
 * et l'annulation, propagée du parent aux traitements enfants ; le changement
 * temporaire de journal (UseLog), l'attente annulable d'un verrou, le compte
 * des éléments traités et la copie annulable de flux.
 */
using System;
using System.IO;
using System.Threading;
using LoadResources;
using logger;
using TemplateObjet.Streaming;

namespace TemplateObjet
{
    public class ProgressTraitment : IDisposable, ICancelable
    {
        public delegate void CancellingHandler(CancellingEventArgs Args);

        /// <summary>
        /// Arguments de l'annulation d'un traitement.
        /// </summary>
        public class CancellingEventArgs : EventArgs
        {
            public readonly ProgressTraitment Traitment;

            public CancellingEventArgs(ProgressTraitment Traitment)
            {
                this.Traitment = Traitment;
            }
        }

        /// <summary>
        /// Étape en cours d'un traitement ; sa fin est journalisée à sa libération.
        /// </summary>
        public class DoLogToken : IDisposable
        {
            private readonly ProgressTraitment _Traitment;
            private readonly string _Etape;
            private readonly DateTime _Debut = DateTime.UtcNow;
            private readonly LogLevel _Niveau;

            internal DoLogToken(ProgressTraitment Traitment, string Etape, LogLevel Niveau = LogLevel.Debug)
            {
                _Traitment = Traitment;
                _Etape = Etape;
                _Niveau = Niveau;
                _Traitment.EtapeEnCours = Etape;
                _Traitment.Logs.Log(_Niveau, "{0}...", Etape);
            }

            public void SetProgress(string Format, params object[] Args)
            {
                _Traitment.EtapeEnCours = _Etape + " : " + LoadPack.StringFormat(Format, Args);
                _Traitment.Logs.Debug("{0}", _Traitment.EtapeEnCours);
            }

            public void Dispose()
            {
                _Traitment.Logs.Log(_Niveau, "{0} terminé ({1:0} ms)", _Etape, (DateTime.UtcNow - _Debut).TotalMilliseconds);
                _Traitment.EtapeEnCours = null;
            }
        }

        /// <summary>
        /// Journal pris par UseLog ; sa libération rend au traitement son journal précédent
        /// (sauf changement permanent).
        /// </summary>
        public class LogSwitch : IDisposable
        {
            private readonly ProgressTraitment _Traitment;
            private readonly ULog _Precedent;
            private readonly bool _Permanent;
            private bool _Libere;

            /// <summary>
            /// Journal utilisé pendant le changement.
            /// </summary>
            public readonly ULog Log;

            internal LogSwitch(ProgressTraitment Traitment, ULog Log, bool Permanent)
            {
                _Traitment = Traitment;
                _Precedent = Traitment._Logs;
                _Permanent = Permanent;
                this.Log = Log;
                Traitment._Logs = Log;
            }

            public void Dispose()
            {
                if (_Libere)
                {
                    return;
                }
                _Libere = true;
                if (!_Permanent)
                {
                    _Traitment._Logs = _Precedent;
                }
            }
        }

        public event CancellingHandler Canceling;

        public string Title { get; set; }

        public readonly ProgressTraitment Parent;

        private ULog _Logs;

        private readonly ManualResetEvent _Annule = new ManualResetEvent(false);

        private readonly CancellationTokenSource _Jeton = new CancellationTokenSource();

        /// <summary>
        /// Avancement : étapes et compteurs.
        /// </summary>
        public readonly ProgressStats Stats = new ProgressStats();

        /// <summary>
        /// Jeton annulé avec le traitement, pour les appels asynchrones.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get { return _Jeton.Token; }
        }

        /// <summary>
        /// Étape en cours, posée par Doing.
        /// </summary>
        public string EtapeEnCours { get; private set; }

        /// <summary>
        /// Traitement titré, dans son parent s'il en a un, au journal de celui-ci.
        /// </summary>
        public ProgressTraitment(string Title, ProgressTraitment Parent = null)
            : this(LString.From(Title), Parent, null)
        {
        }

        public ProgressTraitment(LString Title, ProgressTraitment Parent, ULog Logs)
        {
            this.Title = Title?.ToString() ?? "";
            this.Parent = Parent;
            _Logs = Logs;
            if (Parent != null)
            {
                Parent.Canceling += _ParentCanceling;
            }
        }

        /// <summary>
        /// Journal du traitement : le sien, sinon celui du parent, sinon celui de l'application.
        /// </summary>
        public ULog Logs
        {
            get { return _Logs ?? Parent?.Logs ?? ULog.AppLog; }
        }

        public bool IsCanceled
        {
            get { return _Annule.WaitOne(0); }
        }

        private void _ParentCanceling(CancellingEventArgs Args)
        {
            Cancel();
        }

        /// <summary>
        /// Annule le traitement et ses enfants.
        /// </summary>
        public void Cancel()
        {
            if (IsCanceled)
            {
                return;
            }
            _Annule.Set();
            _Jeton.Cancel();
            Canceling?.Invoke(new CancellingEventArgs(this));
        }

        /// <summary>
        /// Annulation demandée par le programme lui-même (et non par l'utilisateur).
        /// </summary>
        public void SystemCancel()
        {
            Cancel();
        }

        /// <summary>
        /// Lève CancelException si le traitement est annulé.
        /// </summary>
        public void CancelCheck()
        {
            if (IsCanceled)
            {
                throw new CancelException(LoadPack.StringFormat("Traitement «{0}» annulé", Title));
            }
        }

        /// <summary>
        /// Attend le délai donné, interrompu par l'annulation.
        /// </summary>
        public void CancelableSleep(int Milliseconds)
        {
            _Annule.WaitOne(Milliseconds);
            CancelCheck();
        }

        public DoLogToken Doing(string Format, params object[] Args)
        {
            return new DoLogToken(this, LoadPack.StringFormat(Format, Args));
        }

        /// <summary>
        /// Comme Doing, mais l'étape et sa fin sont écrites au niveau Info du journal.
        /// </summary>
        public DoLogToken LogDoing(string Format, params object[] Args)
        {
            return new DoLogToken(this, LoadPack.StringFormat(Format, Args), LogLevel.Info);
        }

        /// <summary>
        /// Entre dans le verrou de l'objet en restant annulable ; l'appelant sort par Monitor.Exit.
        /// </summary>
        public void CancelableEnterMonitor(object Verrou)
        {
            while (!Monitor.TryEnter(Verrou, 100))
            {
                CancelCheck();
            }
            if (IsCanceled)
            {
                Monitor.Exit(Verrou);
                CancelCheck();
            }
        }

        /// <summary>
        /// Fait écrire le traitement dans un journal nommé jusqu'à la libération du LogSwitch.
        /// sendLog : le journal garde ses lignes pour être envoyé ; changeCtx : il ouvre un
        /// nouveau contexte de journal ; changeProcess : il part de la racine et non du journal
        /// courant ; permanent : le changement reste après la libération ; logTxt : première ligne.
        /// </summary>
        public LogSwitch UseLog(string logName = null, bool sendLog = false, bool changeCtx = false, bool changeProcess = false, bool permanent = false, string logTxt = null, params object[] args)
        {
            ULog courant = Logs;
            ULog journal;
            if (string.IsNullOrEmpty(logName))
            {
                journal = changeCtx || sendLog ? courant.CreateLogOperation(Title ?? "") : courant;
            }
            else
            {
                journal = changeProcess ? courant.CreateRootLog(logName) : courant.CreateLogOperation(logName);
            }
            if (changeCtx)
            {
                journal.NewContext();
            }
            if (sendLog)
            {
                journal.KeepLines = true;
            }
            var bascule = new LogSwitch(this, journal, permanent);
            if (logTxt != null)
            {
                journal.Info(logTxt, args ?? new object[0]);
            }
            return bascule;
        }

        /// <summary>
        /// Fait écrire le traitement dans le journal donné jusqu'à la libération du LogSwitch.
        /// </summary>
        public LogSwitch UseLog(ULog log, bool permanent = false)
        {
            return new LogSwitch(this, log ?? Logs, permanent);
        }

        /// <summary>
        /// Copie un flux dans un autre, annulable entre deux blocs ; les octets sont comptés dans Stats.
        /// </summary>
        public long Copy(Stream Source, Stream Destination)
        {
            return CopieFlux.Copier(Source, Destination, lus =>
            {
                Stats.CurrentNbMade += lus;
                CancelCheck();
            });
        }

        public void Dispose()
        {
            if (Parent != null)
            {
                Parent.Canceling -= _ParentCanceling;
            }
        }
    }

    /// <summary>
    /// Un traitement annulé s'arrête par cette exception.
    /// </summary>
    public class CancelException : OperationCanceledException
    {
        public CancelException(string Message)
            : base(Message)
        {
        }
    }
}
