/*
 * Traitement suivi : un titre, un journal, un parent, l'étape en cours (Doing)
 * et l'annulation, propagée du parent aux traitements enfants.
 */
using System;
using System.Threading;
using LoadResources;
using logger;

namespace TemplateObjet
{
    public class ProgressTraitment : IDisposable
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

            internal DoLogToken(ProgressTraitment Traitment, string Etape)
            {
                _Traitment = Traitment;
                _Etape = Etape;
                _Traitment.EtapeEnCours = Etape;
                _Traitment.Logs.Debug("{0}...", Etape);
            }

            public void SetProgress(string Format, params object[] Args)
            {
                _Traitment.EtapeEnCours = _Etape + " : " + LoadPack.StringFormat(Format, Args);
                _Traitment.Logs.Debug("{0}", _Traitment.EtapeEnCours);
            }

            public void Dispose()
            {
                _Traitment.Logs.Debug("{0} terminé ({1:0} ms)", _Etape, (DateTime.UtcNow - _Debut).TotalMilliseconds);
                _Traitment.EtapeEnCours = null;
            }
        }

        public event CancellingHandler Canceling;

        public string Title { get; set; }

        public readonly ProgressTraitment Parent;

        private readonly ULog _Logs;

        private readonly ManualResetEvent _Annule = new ManualResetEvent(false);

        /// <summary>
        /// Étape en cours, posée par Doing.
        /// </summary>
        public string EtapeEnCours { get; private set; }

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
            Canceling?.Invoke(new CancellingEventArgs(this));
        }

        /// <summary>
        /// Lève OperationCanceledException si le traitement est annulé.
        /// </summary>
        public void CancelCheck()
        {
            if (IsCanceled)
            {
                throw new OperationCanceledException(LoadPack.StringFormat("Traitement «{0}» annulé", Title));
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

        public void Dispose()
        {
            if (Parent != null)
            {
                Parent.Canceling -= _ParentCanceling;
            }
        }
    }
}
