/*
 * Asks the user what to do with a visual theme that is already applied: keep it and save the
 * user's parameters in the background, keep it for the running session only, or restore the values
 * held in OldTheme. Each choice ends by closing the window, but the save path closes it only once
 * the save finishes without error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;

namespace Parametrage
{
    internal class ThemeAccept : VForm
    {
        private System.ComponentModel.IContainer components;
        private ZalvarenControl.VButton vButtonOK;
        private ZalvarenControl.Templates.VExplainations vExplainations1;
        private ZalvarenControl.VButton vButton3;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateCancel;

        /// <summary>
        /// Theme values restored by Cancel. If this is left as the empty default, no option is set
        /// back, but options and theme are still reapplied.
        /// </summary>
        public ThemeFileContent OldTheme = new ThemeFileContent();
        public ThemeAccept()
        {
            InitializeComponent();
        }

        private void vButton3_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void vButtonTemplateCancel_Click(object sender, EventArgs e)
        {
            OldTheme.ApplyToCurrent();
            Close();
        }

        private void vButtonOK_Click(object sender, EventArgs e)
        {
            var traitment = new DesignProgress.Traitment() { Title = LoadResources.LoadPack.Translate("Sauvegarde du thème...") };
            traitment.TraitmentProc += (s, st) =>
                {
                    st.ChangeToStep(0, 3);
                    st.CurrentNbMade++;
                    ((norroZo.Parametre.MetierParametre)Parametre.CurrentUser.Params).Sauvegarde(new LienSGBDM.ContexteFrontEnd(s), true);
                };
            traitment.TraitmentComplete += (DesignProgress.Traitment s, Exception err, ref bool hd) =>
               {
                   // A failed save leaves the dialog open, so the user can try again or cancel.
                   if (err == null) Close();
               };
            traitment.BeginExecute(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThemeAccept));
            this.vButtonOK = new ZalvarenControl.VButton();
            this.vExplainations1 = new ZalvarenControl.Templates.VExplainations();
            this.vButton3 = new ZalvarenControl.VButton();
            this.vButtonTemplateCancel = new ZalvarenControl.Templates.VButtonTemplate();
            this.SuspendLayout();
            // 
            // vButtonOK
            // 
            this.vButtonOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.vButtonOK.IconSize = 32;
            this.vButtonOK.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonOK.ImageFromIconPack = "Ok";
            this.vButtonOK.Location = new Point(278, 69);
            this.vButtonOK.MultiLineLabel = true;
            this.vButtonOK.Name = "vButtonOK";
            this.vButtonOK.Size = new Size(75, 23);
            this.vButtonOK.TabIndex = 1;
            this.vButtonOK.Text = "&Garder";
            this.vToolTip.SetToolTip(this.vButtonOK, "");
            this.vButtonOK.UseVisualStyleBackColor = true;
            this.vButtonOK.Click += new EventHandler(this.vButtonOK_Click);
            // 
            // vExplainations1
            // 
            this.vExplainations1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.vExplainations1.BackColor = SystemColors.Control;
            this.vExplainations1.ColorFix = true;
            this.vExplainations1.ForeColor = SystemColors.Highlight;
            this.vExplainations1.Image = null;
            this.vExplainations1.ImageAlign = ContentAlignment.TopLeft;
            this.vExplainations1.Location = new Point(12, 9);
            this.vExplainations1.Name = "vExplainations1";
            this.vExplainations1.Size = new Size(422, 57);
            this.vExplainations1.TabIndex = 0;
            this.vExplainations1.Text = resources.GetString("vExplainations1.Text");
            this.vExplainations1.TextAlign = ContentAlignment.MiddleLeft;
            this.vToolTip.SetToolTip(this.vExplainations1, "");
            // 
            // vButton3
            // 
            this.vButton3.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.vButton3.IconSize = 32;
            this.vButton3.ImageFromIconPack = null;
            this.vButton3.Location = new Point(64, 69);
            this.vButton3.MultiLineLabel = true;
            this.vButton3.Name = "vButton3";
            this.vButton3.Size = new Size(208, 23);
            this.vButton3.TabIndex = 2;
            this.vButton3.Text = "&Garder pour cette session uniquement";
            this.vToolTip.SetToolTip(this.vButton3, "");
            this.vButton3.UseVisualStyleBackColor = true;
            this.vButton3.Click += new EventHandler(this.vButton3_Click);
            // 
            // vButtonTemplateCancel
            // 
            this.vButtonTemplateCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.vButtonTemplateCancel.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Cancel;
            this.vButtonTemplateCancel.DialogResult = DialogResult.Cancel;
            this.vButtonTemplateCancel.IconSize = 32;
            this.vButtonTemplateCancel.Image = null;
            this.vButtonTemplateCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonTemplateCancel.ImageFromIconPack = "Annuler";
            this.vButtonTemplateCancel.Location = new Point(359, 69);
            this.vButtonTemplateCancel.MultiLineLabel = true;
            this.vButtonTemplateCancel.Name = "vButtonTemplateCancel";
            this.vButtonTemplateCancel.Size = new Size(75, 23);
            this.vButtonTemplateCancel.TabIndex = 3;
            this.vButtonTemplateCancel.Text = "&Annuler";
            this.vToolTip.SetToolTip(this.vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
            this.vButtonTemplateCancel.UseVisualStyleBackColor = true;
            this.vButtonTemplateCancel.Click += new EventHandler(this.vButtonTemplateCancel_Click);
            // 
            // ThemeAccept
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(446, 104);
            this.Controls.Add(this.vButtonTemplateCancel);
            this.Controls.Add(this.vButton3);
            this.Controls.Add(this.vExplainations1);
            this.Controls.Add(this.vButtonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ThemeAccept";
            this.Text = "Souhaitez-vous accepter ce thème ?";
            this.vToolTip.SetToolTip(this, "");
            this.ResumeLayout(false);
        }
    }
}
