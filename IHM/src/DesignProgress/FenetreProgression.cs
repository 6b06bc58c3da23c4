/*
 * Fenêtre d'avancement d'un Traitment : titre, étape en cours (titre et
 * description de l'étape annoncée, ou l'étape que le travail indique), barre
 * de progression, et un bouton Annuler (grisé pendant une étape non annulable).
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LoadResources;
using TemplateObjet;

namespace DesignProgress
{
    internal class FenetreProgression : Form
    {
        private readonly Traitment _Traitment;
        private readonly Label _Etape = new Label();
        private readonly Label _Description = new Label();
        private readonly ProgressBar _Barre = new ProgressBar();
        private readonly Button _Annuler = new Button();
        private readonly System.Windows.Forms.Timer _Rafraichir = new System.Windows.Forms.Timer();
        private Thread _FilSuivi;

        public FenetreProgression(Traitment Traitment)
        {
            _Traitment = Traitment;
            Text = string.IsNullOrEmpty(Traitment.Title) ? LoadPack.ProductName : Traitment.Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 130);

            _Etape.SetBounds(12, 10, 356, 18);
            _Etape.AutoEllipsis = true;
            _Etape.Font = new Font(Font, FontStyle.Bold);
            _Description.SetBounds(12, 30, 356, 36);
            _Description.AutoEllipsis = true;
            _Barre.SetBounds(12, 68, 356, 18);
            _Annuler.SetBounds(288, 96, 80, 26);
            _Annuler.Text = LoadPack.Translate("Annuler");
            _Annuler.Click += delegate
            {
                _Annuler.Enabled = false;
                _Traitment.Cancel();
            };
            Controls.AddRange(new Control[] { _Etape, _Description, _Barre, _Annuler });

            _Rafraichir.Interval = 200;
            _Rafraichir.Tick += delegate { _MettreAJour(); };
            _MettreAJour();
        }

        /// <summary>
        /// La fenêtre se ferme d'elle-même quand le fil donné se termine.
        /// </summary>
        public void FermerALaFinDe(Thread Fil)
        {
            _FilSuivi = Fil;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _Rafraichir.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _Rafraichir.Stop();
            _Rafraichir.Dispose();
            base.OnFormClosed(e);
        }

        private void _MettreAJour()
        {
            if (_FilSuivi != null && !_FilSuivi.IsAlive)
            {
                Close();
                return;
            }
            ProgressStats stats = _Traitment.Stats;
            ProgressStep etape = stats.CurrentStep;
            if (etape != null)
            {
                _Etape.Text = stats.NbSteps > 1 ? LoadPack.StringFormat("{0} ({1}/{2})", etape.Title, stats.CurrentStepIndex + 1, stats.NbSteps) : etape.Title;
                _Description.Text = _Traitment.EtapeEnCours ?? etape.Description;
            }
            else
            {
                _Etape.Text = Text;
                _Description.Text = _Traitment.EtapeEnCours ?? "";
            }
            int pourcent = stats.Percent;
            if (pourcent < 0)
            {
                _Barre.Style = ProgressBarStyle.Marquee;
            }
            else
            {
                _Barre.Style = ProgressBarStyle.Continuous;
                _Barre.Value = pourcent;
            }
            _Annuler.Enabled = !_Traitment.IsCanceled && (etape == null || etape.Annulable);
        }
    }
}
