namespace Parametrage.PortUI
{
    partial class SaisieParamDriver
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.browse = new Listes.BrowseMemKeyValue();
            this.bColumnHeaderKey = new Listes.BColumnHeader();
            this.vButtonTemplateCancel = new ZalvarenControl.Templates.VButtonTemplate();
            this.vButtonTemplateOk = new ZalvarenControl.Templates.VButtonTemplate();
            this.vExplainations1 = new ZalvarenControl.Templates.VExplainations();
            this.vCheckEmail = new ZalvarenControl.VCheckBox();
            this.SuspendLayout();
            // 
            // browse
            // 
            this.browse.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.browse.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.browse.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.browse.BClone = null;
            this.browse.BCreer = null;
            this.browse.BModifier = null;
            this.browse.BSelect = null;
            this.browse.BSupprimer = null;
            this.browse.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.browse.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.browse.ColorGrille = System.Drawing.Color.LightGray;
            this.browse.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
            this.browse.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.browse.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
            this.browse.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.browse.ColumnMove = false;
            this.browse.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bColumnHeaderKey});
            this.browse.FenetrePop = false;
            this.browse.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.browse.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.browse.Location = new System.Drawing.Point(12, 35);
            this.browse.Metro = false;
            this.browse.Name = "browse";
            this.browse.NBColonne = 1;
            this.browse.Quarantaine = false;
            this.browse.SelectNiveauTree = 0;
            this.browse.Size = new System.Drawing.Size(316, 304);
            this.browse.TabIndex = 0;
            this.browse.TailleHeader = 20;
            this.browse.Tailleligne = 18;
            this.browse.TailleSupHeader = 20;
            this.browse.Text = "Sélectionnez un élément";
            this.vToolTip.SetToolTip(this.browse, "");
            this.browse.TreeColumn = null;
            this.browse.TypeFormSaisie = "";
            this.browse.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browse_SelectedIndexChanged);
            // 
            // bColumnHeaderKey
            // 
            this.bColumnHeaderKey.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeaderKey.ColForeColor = System.Drawing.Color.Black;
            this.bColumnHeaderKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeaderKey.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bColumnHeaderKey.IconPackImg = null;
            this.bColumnHeaderKey.ListView = this.browse;
            this.bColumnHeaderKey.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bColumnHeaderKey.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeaderKey.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.bColumnHeaderKey.Width = 500;
            // 
            // vButtonTemplateCancel
            // 
            this.vButtonTemplateCancel.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Annuler;
            this.vButtonTemplateCancel.Location = new System.Drawing.Point(253, 364);
            this.vButtonTemplateCancel.Name = "vButtonTemplateCancel";
            this.vButtonTemplateCancel.TabIndex = 7;
            this.vToolTip.SetToolTip(this.vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
            this.vButtonTemplateCancel.UseVisualStyleBackColor = true;
            this.vButtonTemplateCancel.Click += new System.EventHandler(this.vButtonTemplateCancel_Click);
            // 
            // vButtonTemplateOk
            // 
            this.vButtonTemplateOk.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Ok;
            this.vButtonTemplateOk.Location = new System.Drawing.Point(172, 364);
            this.vButtonTemplateOk.Name = "vButtonTemplateOk";
            this.vButtonTemplateOk.TabIndex = 6;
            this.vToolTip.SetToolTip(this.vButtonTemplateOk, "Valide les modifications et ferme la fenêtre");
            this.vButtonTemplateOk.UseVisualStyleBackColor = true;
            this.vButtonTemplateOk.Click += new System.EventHandler(this.vButtonTemplateOk_Click);
            // 
            // vExplainations1
            // 
            this.vExplainations1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vExplainations1.BackColor = System.Drawing.SystemColors.Control;
            this.vExplainations1.ColorFix = true;
            this.vExplainations1.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vExplainations1.Image = null;
            this.vExplainations1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vExplainations1.Location = new System.Drawing.Point(12, 9);
            this.vExplainations1.Name = "vExplainations1";
            this.vExplainations1.Size = new System.Drawing.Size(316, 23);
            this.vExplainations1.TabIndex = 8;
            this.vExplainations1.Text = "Sélectionnez une imprimante";
            this.vExplainations1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vToolTip.SetToolTip(this.vExplainations1, "");
            // 
            // vCheckEmail
            // 
            this.vCheckEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vCheckEmail.AutoSize = true;
            this.vCheckEmail.ImageFromIconPack = null;
            this.vCheckEmail.Location = new System.Drawing.Point(12, 345);
            this.vCheckEmail.Name = "vCheckEmail";
            this.vCheckEmail.Size = new System.Drawing.Size(217, 17);
            this.vCheckEmail.TabIndex = 9;
            this.vCheckEmail.Text = "Poster le ticket par mail (si c'est possible)";
            this.vToolTip.SetToolTip(this.vCheckEmail, "");
            this.vCheckEmail.UseVisualStyleBackColor = true;
            this.vCheckEmail.CheckedChanged += new System.EventHandler(this.vCheckEmail_CheckedChanged);
            // 
            // SaisieParamDriver
            // 
            this.AcceptButton = this.vButtonTemplateOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.vButtonTemplateCancel;
            this.ClientSize = new System.Drawing.Size(340, 399);
            this.Controls.Add(this.vCheckEmail);
            this.Controls.Add(this.vExplainations1);
            this.Controls.Add(this.vButtonTemplateCancel);
            this.Controls.Add(this.vButtonTemplateOk);
            this.Controls.Add(this.browse);
            this.Name = "SaisieParamDriver";
            this.Text = "Sélectionnez une imprimante";
            this.vToolTip.SetToolTip(this, "");
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Listes.BrowseMemKeyValue browse;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateCancel;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateOk;
        private Listes.BColumnHeader bColumnHeaderKey;
        private ZalvarenControl.Templates.VExplainations vExplainations1;
        private ZalvarenControl.VCheckBox vCheckEmail;
    }
}
