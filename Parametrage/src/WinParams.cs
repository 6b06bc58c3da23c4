/*
 * Settings window built around a ParamsUsers control, which loads its values once the window is
 * shown and saves them through a background progress task. Apply and Valider share the same save
 * step. Only Valider waits for completion and closes the window when the save raised no error;
 * Apply leaves the window open. Annuler closes without saving.
 */
using System;
using System.Windows.Forms;
using logger;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using ProgressTraitment = DesignProgress.Traitment;

namespace Parametrage
{
    public class WinParams : AvForm.VForm
    {
        private System.ComponentModel.IContainer components;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateOk;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateCancel;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateApply;
        private Listes.BColumnHeader bColumnHeader1;
        private ParamsUsers ParamsUsers;

        /// <summary>
        /// There is no completion handler here, so the window stays open whether the save succeeds
        /// or fails.
        /// </summary>
        private void vButtonTemplateApply_Click(object sender, EventArgs e)
        {
            var traitment = new ProgressTraitment() { Title = LoadResources.LoadPack.Translate("Sauvegarde des paramètres...") };
            traitment.TraitmentProc += SaveParamTraitment_TraitmentProc;
            traitment.BeginExecute(this);
        }

        private void vButtonTemplateOk_Click(object sender, EventArgs e)
        {
            var traitment = new ProgressTraitment() { Title = LoadResources.LoadPack.Translate("Sauvegarde des paramètres...") };
            traitment.TraitmentProc += SaveParamTraitment_TraitmentProc;
            traitment.TraitmentComplete += SaveParamTraitment_TraitmentComplete;
            traitment.BeginExecute(this);
        }

        private void SaveParamTraitment_TraitmentProc(ProgressTraitment Source, ProgressStats Stats)
        {
            Stats.ChangeToStep(0, 3);
            Stats.CurrentNbMade++; //Phase 1 : Sauvegarde des paramètres
            ParamsUsers.SaveParams(Source);
        }

        private void SaveParamTraitment_TraitmentComplete(ProgressTraitment Source, Exception Error, ref bool ExceptionHandled)
        {
            // On failure the window stays open with the user's changes.
            if (Error == null) Close();
        }

        public WinParams()
        {
            InitializeComponent();
        }

        private void WinParams_Shown(object sender, EventArgs e)
        {
            // When the link state carries the Store flag, values are loaded for the current store
            // and user profile. Otherwise an empty store and profile are passed with
            // ParamLocation.Local.
            if (LienSGBDM.SGBDM.Replicateur.LinkState.HasFlag(LienSGBDM.SGBDM.Dialogue.State.Store))
                ParamsUsers.Chargement(LienSGBDM.SGBDM.Replicateur.CurrentService.NoMagasin, LienSGBDM.SGBDM.Replicateur.CurrentUser.No_Profil);
            else
                ParamsUsers.Chargement("", "", ParamLocation.Local);
        }
        private void vButtonTemplateCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Apply button starts disabled and is handed to ParamsUsers through
        /// ButtonTemplateApply.
        /// </summary>
        private void InitializeComponent()
        {
            this.bColumnHeader1 = new Listes.BColumnHeader();
            this.vButtonTemplateOk = new ZalvarenControl.Templates.VButtonTemplate();
            this.vButtonTemplateCancel = new ZalvarenControl.Templates.VButtonTemplate();
            this.vButtonTemplateApply = new ZalvarenControl.Templates.VButtonTemplate();
            this.ParamsUsers = new ParamsUsers();
            this.SuspendLayout();
            // 
            // bColumnHeader1
            // 
            this.bColumnHeader1.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.bColumnHeader1.ColAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.bColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.bColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bColumnHeader1.IconPackImg = null;
            this.bColumnHeader1.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.bColumnHeader1.Width = 130;
            // 
            // vButtonTemplateOk
            // 
            this.vButtonTemplateOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.vButtonTemplateOk.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Ok;
            this.vButtonTemplateOk.DialogResult = DialogResult.OK;
            this.vButtonTemplateOk.IconSize = 32;
            this.vButtonTemplateOk.Image = null;
            this.vButtonTemplateOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonTemplateOk.ImageFromIconPack = "Ok";
            this.vButtonTemplateOk.Location = new System.Drawing.Point(447, 378);
            this.vButtonTemplateOk.MultiLineLabel = true;
            this.vButtonTemplateOk.Name = "vButtonTemplateOk";
            this.vButtonTemplateOk.Size = new System.Drawing.Size(75, 23);
            this.vButtonTemplateOk.TabIndex = 1;
            this.vButtonTemplateOk.Text = "&Valider";
            this.vToolTip.SetToolTip(this.vButtonTemplateOk, "Valide les modifications et ferme la fenêtre");
            this.vButtonTemplateOk.UseVisualStyleBackColor = true;
            this.vButtonTemplateOk.Click += new EventHandler(this.vButtonTemplateOk_Click);
            // 
            // vButtonTemplateCancel
            // 
            this.vButtonTemplateCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.vButtonTemplateCancel.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Cancel;
            this.vButtonTemplateCancel.DialogResult = DialogResult.Cancel;
            this.vButtonTemplateCancel.IconSize = 32;
            this.vButtonTemplateCancel.Image = null;
            this.vButtonTemplateCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonTemplateCancel.ImageFromIconPack = "Annuler";
            this.vButtonTemplateCancel.Location = new System.Drawing.Point(528, 378);
            this.vButtonTemplateCancel.MultiLineLabel = true;
            this.vButtonTemplateCancel.Name = "vButtonTemplateCancel";
            this.vButtonTemplateCancel.Size = new System.Drawing.Size(75, 23);
            this.vButtonTemplateCancel.TabIndex = 2;
            this.vButtonTemplateCancel.Text = "&Annuler";
            this.vToolTip.SetToolTip(this.vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
            this.vButtonTemplateCancel.UseVisualStyleBackColor = true;
            this.vButtonTemplateCancel.Click += new EventHandler(this.vButtonTemplateCancel_Click);
            // 
            // vButtonTemplateApply
            // 
            this.vButtonTemplateApply.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.vButtonTemplateApply.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Apply;
            this.vButtonTemplateApply.Enabled = false;
            this.vButtonTemplateApply.IconSize = 32;
            this.vButtonTemplateApply.Image = null;
            this.vButtonTemplateApply.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonTemplateApply.ImageFromIconPack = "Appliquer";
            this.vButtonTemplateApply.Location = new System.Drawing.Point(609, 378);
            this.vButtonTemplateApply.MultiLineLabel = true;
            this.vButtonTemplateApply.Name = "vButtonTemplateApply";
            this.vButtonTemplateApply.Size = new System.Drawing.Size(75, 23);
            this.vButtonTemplateApply.TabIndex = 3;
            this.vButtonTemplateApply.Text = "A&ppliquer";
            this.vToolTip.SetToolTip(this.vButtonTemplateApply, "Applique toutes les modifications sans fermer la fenêtre");
            this.vButtonTemplateApply.UseVisualStyleBackColor = true;
            this.vButtonTemplateApply.Click += new EventHandler(this.vButtonTemplateApply_Click);
            // 
            // ParamsUsers
            // 
            this.ParamsUsers.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.ParamsUsers.BackColor = System.Drawing.SystemColors.Control;
            this.ParamsUsers.ButtonTemplateApply = this.vButtonTemplateApply;
            this.ParamsUsers.Location = new System.Drawing.Point(12, 12);
            this.ParamsUsers.Name = "ParamsUsers";
            this.ParamsUsers.Size = new System.Drawing.Size(672, 360);
            this.ParamsUsers.TabIndex = 0;
            this.vToolTip.SetToolTip(this.ParamsUsers, "");
            // 
            // WinParams
            // 
            this.AcceptButton = this.vButtonTemplateOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.vButtonTemplateCancel;
            this.ClientSize = new System.Drawing.Size(696, 413);
            this.Controls.Add(this.ParamsUsers);
            this.Controls.Add(this.vButtonTemplateApply);
            this.Controls.Add(this.vButtonTemplateCancel);
            this.Controls.Add(this.vButtonTemplateOk);
            this.MinimumSize = new System.Drawing.Size(650, 350);
            this.Name = "WinParams";
            this.Text = "Paramétrage du logiciel";
            this.vToolTip.SetToolTip(this, "");
            this.Shown += new EventHandler(this.WinParams_Shown);
            this.ResumeLayout(false);
        }
    }
}
