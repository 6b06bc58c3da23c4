/*
 * Traitement d'un écran : son travail (TraitmentProc) tourne hors du fil de
 * l'interface, puis sa fin (TraitmentComplete) est signalée sur le fil de
 * l'interface avec l'erreur éventuelle. Pendant le travail, la fenêtre
 * propriétaire peut être désactivée (DeactiveLesSaisie) et, passé QuietTime
 * millisecondes, une fenêtre d'avancement s'affiche (étape, progression, Annuler).
 * Une erreur que personne ne prend en charge est journalisée et montrée.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using LoadResources;
using logger;
using TemplateObjet;

namespace DesignProgress
{
    public class Traitment : ProgressTraitment
    {
        public delegate void TraitmentEventHandler(Traitment Source, ProgressStats Stats);

        public delegate void TraitmentCompleteEventHandler(Traitment Source, Exception Error, ref bool ExceptionHandled);

        /// <summary>
        /// Travail du traitement, lancé hors du fil de l'interface.
        /// </summary>
        public event TraitmentEventHandler TraitmentProc;

        /// <summary>
        /// Fin du traitement, sur le fil de l'interface ; Error est null si le travail a réussi.
        /// </summary>
        public event TraitmentCompleteEventHandler TraitmentComplete;

        /// <summary>
        /// Délai en millisecondes avant l'affichage de la fenêtre d'avancement (-1 : jamais).
        /// </summary>
        public int QuietTime = 500;

        /// <summary>
        /// La fenêtre propriétaire est désactivée pendant le travail.
        /// </summary>
        public bool DeactiveLesSaisie = true;

        /// <summary>
        /// Données données au travail par l'écran.
        /// </summary>
        public object ContextData;

        /// <summary>
        /// Données rendues par le travail à l'écran.
        /// </summary>
        public object ContextReturnData;

        private Form _Proprietaire;
        private Thread _Fil;
        private Exception _Erreur;
        private FenetreProgression _Fenetre;
        private System.Windows.Forms.Timer _Minuterie;

        public Traitment()
            : this("")
        {
        }

        public Traitment(string Title)
            : base(LString.From(Title ?? ""), null, null)
        {
        }

        /// <summary>
        /// Ajoute un travail au traitement.
        /// </summary>
        public Traitment OnDo(TraitmentEventHandler Travail)
        {
            TraitmentProc += Travail;
            return this;
        }

        /// <summary>
        /// Ajoute une suite, appelée sur le fil de l'interface quand le travail a réussi.
        /// </summary>
        public Traitment OnNoError(Action<Traitment> Suite)
        {
            TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                if (Error == null)
                {
                    Suite(Source);
                }
            };
            return this;
        }

        /// <summary>
        /// Lance le travail hors du fil de l'interface et rend la main ; la fin est signalée
        /// sur le fil de la fenêtre propriétaire.
        /// </summary>
        public void BeginExecute(Form Proprietaire)
        {
            if (_Fil != null)
            {
                throw new InvalidOperationException(LoadPack.Translate("Le traitement est déjà lancé"));
            }
            _Proprietaire = Proprietaire;
            _Desactiver();
            _Fil = new Thread(_Travailler) { IsBackground = true, Name = Title };
            _Fil.Start();
            // La minuterie vit sur le fil de l'interface : elle montre la fenêtre d'avancement
            // passé QuietTime et signale la fin du travail.
            _Minuterie = new System.Windows.Forms.Timer { Interval = 50 };
            DateTime debut = DateTime.UtcNow;
            _Minuterie.Tick += delegate
            {
                if (!_Fil.IsAlive)
                {
                    _Minuterie.Stop();
                    _Minuterie.Dispose();
                    _Terminer();
                    return;
                }
                if (_Fenetre == null && QuietTime >= 0 && (DateTime.UtcNow - debut).TotalMilliseconds >= QuietTime)
                {
                    _Fenetre = new FenetreProgression(this);
                    if (_Proprietaire != null && !_Proprietaire.IsDisposed && _Proprietaire.Visible)
                    {
                        _Fenetre.Show(_Proprietaire);
                    }
                    else
                    {
                        _Fenetre.Show();
                    }
                }
            };
            _Minuterie.Start();
        }

        /// <summary>
        /// Comme BeginExecute, avec les données du travail.
        /// </summary>
        public void BeginExecute(Form Proprietaire, object ContextData)
        {
            this.ContextData = ContextData;
            BeginExecute(Proprietaire);
        }

        /// <summary>
        /// Fait le travail et attend sa fin (la fenêtre d'avancement, modale, s'affiche passé
        /// QuietTime) ; la fin est signalée avant le retour.
        /// </summary>
        public void Execute(Form Proprietaire)
        {
            if (_Fil != null)
            {
                throw new InvalidOperationException(LoadPack.Translate("Le traitement est déjà lancé"));
            }
            _Proprietaire = Proprietaire;
            _Desactiver();
            _Fil = new Thread(_Travailler) { IsBackground = true, Name = Title };
            _Fil.Start();
            if (!_Fil.Join(QuietTime < 0 ? Timeout.Infinite : QuietTime))
            {
                _Fenetre = new FenetreProgression(this);
                _Fenetre.FermerALaFinDe(_Fil);
                if (_Proprietaire != null && !_Proprietaire.IsDisposed && _Proprietaire.Visible)
                {
                    _Fenetre.ShowDialog(_Proprietaire);
                }
                else
                {
                    _Fenetre.ShowDialog();
                }
                _Fil.Join();
            }
            _Terminer();
        }

        private void _Travailler()
        {
            try
            {
                TraitmentProc?.Invoke(this, Stats);
            }
            catch (Exception erreur)
            {
                _Erreur = erreur;
            }
        }

        private void _Desactiver()
        {
            if (DeactiveLesSaisie && _Proprietaire != null && !_Proprietaire.IsDisposed)
            {
                _Proprietaire.Enabled = false;
            }
        }

        private void _Terminer()
        {
            if (_Fenetre != null)
            {
                if (!_Fenetre.IsDisposed)
                {
                    _Fenetre.Close();
                    _Fenetre.Dispose();
                }
                _Fenetre = null;
            }
            if (DeactiveLesSaisie && _Proprietaire != null && !_Proprietaire.IsDisposed)
            {
                _Proprietaire.Enabled = true;
            }
            bool traitee = false;
            try
            {
                TraitmentComplete?.Invoke(this, _Erreur, ref traitee);
            }
            catch (Exception erreur)
            {
                _Erreur = erreur;
                traitee = false;
            }
            if (_Erreur != null && !traitee)
            {
                _MontrerErreur(_Erreur);
            }
            Dispose();
        }

        private void _MontrerErreur(Exception Erreur)
        {
            // Une annulation voulue par l'utilisateur n'est pas une erreur à montrer.
            if (IsCanceled && Erreur is OperationCanceledException)
            {
                return;
            }
            Logs.Error(Erreur, "Traitement «{0}»", Title);
            IWin32Window proprietaire = _Proprietaire != null && !_Proprietaire.IsDisposed ? _Proprietaire : null;
            string titre = string.IsNullOrEmpty(Title) ? LoadPack.ProductName : Title;
            MessageBox.Show(proprietaire, Erreur.Message, titre, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
