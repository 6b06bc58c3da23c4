namespace Parametrage.AppAccess
{
    partial class AppChooseBindTo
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.vButtonTemplateOk = new ZalvarenControl.Templates.VButtonTemplate();
            this.fileSchema1 = new LienSGBDM.UIs.FileSchema(this.components);
            this.panel2 = new ZalvarenControl.VPanel();
            this.vPanel1 = new ZalvarenControl.VPanel();
            this.vDestinataires = new AvControl.IMailDestinataires();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.panel2.SuspendLayout();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vToolTip
            // 
            this.vToolTip.AutoPopDelay = 6200;
            // 
            // vButtonTemplateOk
            // 
            this.vButtonTemplateOk.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Ok;
            this.vButtonTemplateOk.Location = new System.Drawing.Point(378, 13);
            this.vButtonTemplateOk.Name = "vButtonTemplateOk";
            this.vButtonTemplateOk.TabIndex = 1;
            this.vToolTip.SetToolTip(this.vButtonTemplateOk, "Valide les modifications et ferme la fenêtre");
            this.vButtonTemplateOk.UseVisualStyleBackColor = true;
            this.vButtonTemplateOk.Click += new System.EventHandler(this.vButtonTemplateOk_Click);
            // 
            // fileSchema1
            // 
            this.fileSchema1.Table = "app_externe";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.vButtonTemplateOk);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(2, 244);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(465, 48);
            this.panel2.TabIndex = 3;
            this.vToolTip.SetToolTip(this.panel2, "");
            // 
            // vPanel1
            // 
            this.vPanel1.Controls.Add(this.vDestinataires);
            this.vPanel1.Controls.Add(this.vLabel1);
            this.vPanel1.Controls.Add(this.vLabel2);
            this.vPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vPanel1.Location = new System.Drawing.Point(2, 2);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new System.Drawing.Size(465, 242);
            this.vPanel1.TabIndex = 3;
            this.vToolTip.SetToolTip(this.vPanel1, "");
            // 
            // vDestinataires
            // 
            this.vDestinataires.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vDestinataires.BackColor = System.Drawing.SystemColors.Control;
            this.vDestinataires.Location = new System.Drawing.Point(15, 97);
            this.vDestinataires.MinimumSize = new System.Drawing.Size(300, 68);
            this.vDestinataires.Name = "vDestinataires";
            this.vDestinataires.Size = new System.Drawing.Size(438, 130);
            this.vDestinataires.TabIndex = 8;
            this.vToolTip.SetToolTip(this.vDestinataires, "");
            // 
            // vLabel1
            // 
            this.vLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel1.Location = new System.Drawing.Point(12, 70);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vLabel1.Size = new System.Drawing.Size(441, 24);
            this.vLabel1.TabIndex = 7;
            this.vLabel1.Text = "Indiquez ci-dessous le ou les destinataires de ce code :";
            this.vToolTip.SetToolTip(this.vLabel1, "");
            // 
            // vLabel2
            // 
            this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel2.Location = new System.Drawing.Point(12, 15);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vLabel2.Size = new System.Drawing.Size(441, 55);
            this.vLabel2.TabIndex = 6;
            this.vLabel2.Text = "Vous avez choisi de jumeler une application ou une API avec votre système Rensaren. Nous allons émettre un code d'accès qui permettra cette opération. ";
            this.vToolTip.SetToolTip(this.vLabel2, "");
            // 
            // AppChooseBindTo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(469, 294);
            this.Controls.Add(this.vPanel1);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "AppChooseBindTo";
            this.Text = "Association";
            this.vToolTip.SetToolTip(this, "");
            this.panel2.ResumeLayout(false);
            this.vPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateOk;
        private LienSGBDM.UIs.FileSchema fileSchema1;
        private ZalvarenControl.VPanel panel2;
        private ZalvarenControl.VPanel vPanel1;
        private ZalvarenControl.VLabel vLabel1;
        private ZalvarenControl.VLabel vLabel2;
        private AvControl.IMailDestinataires vDestinataires;
    }
}
