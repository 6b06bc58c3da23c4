/*
 * Fenêtre de la boîte à outils : son infobulle (vToolTip), son contexte
 * (SetContext), et l'ouverture possédée (ShowOwned) qui désactive la fenêtre
 * propriétaire jusqu'à la fermeture, la réactive puis signale
 * ApresParentReactive.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZalvarenControl;

namespace AvForm
{
    public class VForm : Form
    {
        /// <summary>
        /// Composants de la fenêtre (son infobulle).
        /// </summary>
        private readonly IContainer _Composants = new Container();

        /// <summary>
        /// Infobulle des contrôles de la fenêtre.
        /// </summary>
        protected VTooltip vToolTip;

        private Form _ProprietaireDesactive;

        /// <summary>
        /// Après la fermeture d'une fenêtre ouverte par ShowOwned, une fois sa fenêtre propriétaire réactivée.
        /// </summary>
        public event EventHandler ApresParentReactive;

        public VForm()
        {
            vToolTip = new VTooltip(_Composants);
        }

        /// <summary>
        /// Contexte donné à la fenêtre (l'objet qu'elle montre ou modifie).
        /// </summary>
        protected object Context { get; private set; }

        /// <summary>
        /// Donne son contexte à la fenêtre.
        /// </summary>
        public virtual void SetContext(object Context)
        {
            this.Context = Context;
        }

        /// <summary>
        /// Montre la fenêtre, possédée par Proprietaire, que la fenêtre désactive jusqu'à sa fermeture.
        /// </summary>
        public void ShowOwned(Form Proprietaire)
        {
            if (Proprietaire != null && !Proprietaire.IsDisposed)
            {
                Owner = Proprietaire;
                if (Proprietaire.Enabled)
                {
                    _ProprietaireDesactive = Proprietaire;
                    Proprietaire.Enabled = false;
                }
                // Show ne centre pas sur le propriétaire : la position est calculée ici.
                StartPosition = FormStartPosition.Manual;
                Left = Proprietaire.Left + (Proprietaire.Width - Width) / 2;
                Top = Proprietaire.Top + (Proprietaire.Height - Height) / 2;
            }
            Show();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (_ProprietaireDesactive != null)
            {
                Form proprietaire = _ProprietaireDesactive;
                _ProprietaireDesactive = null;
                if (!proprietaire.IsDisposed)
                {
                    proprietaire.Enabled = true;
                    proprietaire.Activate();
                }
            }
            ApresParentReactive?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Composants.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
