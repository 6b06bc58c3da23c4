namespace Parametrage.PortUI
{
    partial class SaisieParamIPP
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
            this.vAnnule = new ZalvarenControl.Templates.VButtonTemplate();
            this.vOk = new ZalvarenControl.Templates.VButtonTemplate();
            this.vGroupBox1 = new ZalvarenControl.VGroupBox();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vTextBox1 = new ZalvarenControl.VTextBox();
            this.vGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vAnnule
            // 
            this.vAnnule.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Annuler;
            this.vAnnule.Location = new System.Drawing.Point(203, 63);
            this.vAnnule.Name = "vAnnule";
            this.vAnnule.TabIndex = 2;
            this.vToolTip.SetToolTip(this.vAnnule, "Annule la modification des données et revient aux valeurs précédentes");
            this.vAnnule.UseVisualStyleBackColor = true;
            this.vAnnule.Click += new System.EventHandler(this.vAnnule_Click);
            // 
            // vOk
            // 
            this.vOk.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Ok;
            this.vOk.Location = new System.Drawing.Point(122, 63);
            this.vOk.Name = "vOk";
            this.vOk.TabIndex = 1;
            this.vToolTip.SetToolTip(this.vOk, "Valide les modifications et ferme la fenêtre");
            this.vOk.UseVisualStyleBackColor = true;
            this.vOk.Click += new System.EventHandler(this.vOk_Click);
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vTextBox1);
            this.vGroupBox1.Controls.Add(this.vLabel1);
            this.vGroupBox1.Location = new System.Drawing.Point(12, 12);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Size = new System.Drawing.Size(266, 45);
            this.vGroupBox1.TabIndex = 0;
            this.vGroupBox1.TabStop = false;
            this.vToolTip.SetToolTip(this.vGroupBox1, "");
            // 
            // vLabel1
            // 
            this.vLabel1.AutoSize = true;
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(6, 16);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(50, 13);
            this.vLabel1.TabIndex = 0;
            this.vLabel1.Text = "&IP et port";
            this.vToolTip.SetToolTip(this.vLabel1, "");
            // 
            // vTextBox1
            // 
            this.vTextBox1.ForceColor = false;
            this.vTextBox1.Location = new System.Drawing.Point(92, 13);
            this.vTextBox1.Name = "vTextBox1";
            this.vTextBox1.Size = new System.Drawing.Size(168, 20);
            this.vTextBox1.SupportTransparency = false;
            this.vTextBox1.TabIndex = 1;
            this.vTextBox1.TextInterieur = "";
            this.vToolTip.SetToolTip(this.vTextBox1, "");
            // 
            // SaisieParamIPP
            // 
            this.AcceptButton = this.vOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.vAnnule;
            this.ClientSize = new System.Drawing.Size(290, 98);
            this.Controls.Add(this.vGroupBox1);
            this.Controls.Add(this.vOk);
            this.Controls.Add(this.vAnnule);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SaisieParamIP";
            this.Text = "Paramétrage parallèle (LPT/ECP)";
            this.vToolTip.SetToolTip(this, "");
            this.vGroupBox1.ResumeLayout(false);
            this.vGroupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ZalvarenControl.Templates.VButtonTemplate vAnnule;
        private ZalvarenControl.Templates.VButtonTemplate vOk;
        private ZalvarenControl.VGroupBox vGroupBox1;
        private ZalvarenControl.VLabel vLabel1;
        private ZalvarenControl.VTextBox vTextBox1;
    }
}
