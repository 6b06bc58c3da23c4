namespace AvControl
{
    partial class VMagTransfertChooser
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.vButtonTemplateCancel = new ZalvarenControl.Templates.VButtonTemplate();
            this.vButtonTemplateOk = new ZalvarenControl.Templates.VButtonTemplate();
            this.avRechFileMagE = new AvTextBox.AvRechFile();
            this.vLabelMagE = new ZalvarenControl.VLabel();
            this.vLabelMagR = new ZalvarenControl.VLabel();
            this.avRechFileMagR = new AvTextBox.AvRechFile();
            this.SuspendLayout();
            // 
            // vButtonTemplateCancel
            // 
            this.vButtonTemplateCancel.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Cancel;
            this.vButtonTemplateCancel.Location = new System.Drawing.Point(233, 79);
            this.vButtonTemplateCancel.Name = "vButtonTemplateCancel";
            this.vButtonTemplateCancel.TabIndex = 5;
            this.vToolTip.SetToolTip(this.vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
            this.vButtonTemplateCancel.UseVisualStyleBackColor = true;
            this.vButtonTemplateCancel.Click += new System.EventHandler(this.vButtonTemplateCancel_Click);
            // 
            // vButtonTemplateOk
            // 
            this.vButtonTemplateOk.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Ok;
            this.vButtonTemplateOk.Location = new System.Drawing.Point(152, 79);
            this.vButtonTemplateOk.Name = "vButtonTemplateOk";
            this.vButtonTemplateOk.TabIndex = 4;
            this.vToolTip.SetToolTip(this.vButtonTemplateOk, "Valide les modifications et ferme la fenêtre");
            this.vButtonTemplateOk.UseVisualStyleBackColor = true;
            this.vButtonTemplateOk.Click += new System.EventHandler(this.vButtonTemplateOk_Click);
            // 
            // avRechFileMagE
            // 
            this.avRechFileMagE.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFileMagE.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFileMagE.IgnoreRef = "";
            this.avRechFileMagE.Location = new System.Drawing.Point(124, 12);
            this.avRechFileMagE.Name = "avRechFileMagE";
            this.avRechFileMagE.Size = new System.Drawing.Size(176, 21);
            this.avRechFileMagE.TabIndex = 6;
            this.avRechFileMagE.TableToUse = AvTextBox.AvRechFile.table.MAGASIN_EMETTEUR;
            this.vToolTip.SetToolTip(this.avRechFileMagE, "");
            // 
            // vLabelMagE
            // 
            this.vLabelMagE.AutoSize = true;
            this.vLabelMagE.Location = new System.Drawing.Point(14, 16);
            this.vLabelMagE.Name = "vLabelMagE";
            this.vLabelMagE.Size = new System.Drawing.Size(91, 13);
            this.vLabelMagE.TabIndex = 7;
            this.vLabelMagE.Text = "Magasin émetteur";
            this.vToolTip.SetToolTip(this.vLabelMagE, "");
            // 
            // vLabelMagR
            // 
            this.vLabelMagR.AutoSize = true;
            this.vLabelMagR.Location = new System.Drawing.Point(14, 43);
            this.vLabelMagR.Name = "vLabelMagR";
            this.vLabelMagR.Size = new System.Drawing.Size(95, 13);
            this.vLabelMagR.TabIndex = 9;
            this.vLabelMagR.Text = "Magasin récepteur";
            this.vToolTip.SetToolTip(this.vLabelMagR, "");
            // 
            // avRechFileMagR
            // 
            this.avRechFileMagR.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFileMagR.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFileMagR.IgnoreRef = "";
            this.avRechFileMagR.Location = new System.Drawing.Point(124, 39);
            this.avRechFileMagR.Name = "avRechFileMagR";
            this.avRechFileMagR.Size = new System.Drawing.Size(176, 21);
            this.avRechFileMagR.TabIndex = 8;
            this.avRechFileMagR.TableToUse = AvTextBox.AvRechFile.table.MAGASIN;
            this.vToolTip.SetToolTip(this.avRechFileMagR, "");
            // 
            // VMagTransfertChooser
            // 
            this.AcceptButton = this.vButtonTemplateOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.vButtonTemplateCancel;
            this.ClientSize = new System.Drawing.Size(320, 114);
            this.Controls.Add(this.vLabelMagR);
            this.Controls.Add(this.avRechFileMagR);
            this.Controls.Add(this.vLabelMagE);
            this.Controls.Add(this.avRechFileMagE);
            this.Controls.Add(this.vButtonTemplateCancel);
            this.Controls.Add(this.vButtonTemplateOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VMagTransfertChooser";
            this.Text = "Sélection des magasins du transfert";
            this.vToolTip.SetToolTip(this, "");
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateCancel;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateOk;
        private AvTextBox.AvRechFile avRechFileMagE;
        private ZalvarenControl.VLabel vLabelMagE;
        private ZalvarenControl.VLabel vLabelMagR;
        private AvTextBox.AvRechFile avRechFileMagR;
    }
}
