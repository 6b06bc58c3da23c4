/*
 * Choix de la définition d'état personnalisée par son identifiant (UID) : la zone de saisie
 * garde l'identifiant choisi (vide : aucun, SelectedUID vaut null) et le bouton remet celui
 * par défaut. ValueChanged suit chaque changement.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;
using ZalvarenControl;

namespace AvControl
{
    public class CustomReportDefParam : VUserControl
    {
        private readonly VTextBox vTextBoxUID = new VTextBox { Location = new Point(0, 0), Width = 150, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        private readonly VButton vButtonDefaut = new VButton { Location = new Point(154, 0), Size = new Size(62, 20), Anchor = AnchorStyles.Top | AnchorStyles.Right };

        public event EventHandler ValueChanged;

        /// <summary>
        /// Identifiant remis par le bouton « Défaut ».
        /// </summary>
        public string DefaultUID { get; set; } = "";

        public CustomReportDefParam()
        {
            Size = new Size(216, 20);
            vButtonDefaut.Text = LoadPack.Translate("Défaut");
            vButtonDefaut.Click += (s, e) => SelectedUID = DefaultUID;
            vTextBoxUID.TextChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
            Controls.Add(vTextBoxUID);
            Controls.Add(vButtonDefaut);
        }

        /// <summary>
        /// Identifiant choisi (null : aucun).
        /// </summary>
        public string SelectedUID
        {
            get { return vTextBoxUID.Text.Trim() == "" ? null : vTextBoxUID.Text.Trim(); }
            set { vTextBoxUID.Text = value ?? ""; }
        }
    }
}
