namespace AvControl
{
    partial class FTPConfigurator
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

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.vTooltip1 = new ZalvarenControl.VTooltip();
            this.vGroupBox1 = new ZalvarenControl.VGroupBox();
            this.vTextBoxPath = new AvTextBox.AvRepertoire();
            this.avTypeServeur = new ZalvarenControl.AvComboBoxEnum();
            this.vCheckBoxSSL = new ZalvarenControl.VCheckBox();
            this.vTextBoxPass = new ZalvarenControl.VTextBox();
            this.vTextBoxUser = new ZalvarenControl.VTextBox();
            this.vTextBoxHost = new ZalvarenControl.VTextBox();
            this.vButtonCheck = new ZalvarenControl.VButton();
            this.vLabel4 = new ZalvarenControl.VLabel();
            this.vLabel3 = new ZalvarenControl.VLabel();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vTextBoxPath);
            this.vGroupBox1.Controls.Add(this.avTypeServeur);
            this.vGroupBox1.Controls.Add(this.vCheckBoxSSL);
            this.vGroupBox1.Controls.Add(this.vTextBoxPass);
            this.vGroupBox1.Controls.Add(this.vTextBoxUser);
            this.vGroupBox1.Controls.Add(this.vTextBoxHost);
            this.vGroupBox1.Controls.Add(this.vButtonCheck);
            this.vGroupBox1.Controls.Add(this.vLabel4);
            this.vGroupBox1.Controls.Add(this.vLabel3);
            this.vGroupBox1.Controls.Add(this.vLabel2);
            this.vGroupBox1.Controls.Add(this.vLabel1);
            this.vGroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vGroupBox1.Location = new System.Drawing.Point(0, 0);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Size = new System.Drawing.Size(386, 150);
            this.vGroupBox1.TabIndex = 0;
            this.vGroupBox1.TabStop = false;
            this.vGroupBox1.Text = "Configuration FTP/IMAP";
            this.vTooltip1.SetToolTip(this.vGroupBox1, "");
            // 
            // vTextBoxPath
            // 
            this.vTextBoxPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxPath.BackColor = System.Drawing.SystemColors.Control;
            this.vTextBoxPath.Location = new System.Drawing.Point(6, 117);
            this.vTextBoxPath.Margin = new System.Windows.Forms.Padding(4);
            this.vTextBoxPath.Name = "vTextBoxPath";
            this.vTextBoxPath.Repertoire = "";
            this.vTextBoxPath.Size = new System.Drawing.Size(262, 20);
            this.vTextBoxPath.TabIndex = 9;
            this.vTooltip1.SetToolTip(this.vTextBoxPath, "");
            // 
            // avTypeServeur
            // 
            this.avTypeServeur.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.avTypeServeur.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.avTypeServeur.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.avTypeServeur.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.avTypeServeur.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.avTypeServeur.DropDownWidth = 111;
            this.avTypeServeur.Enumeration = "NetworkLayer.Utilitaires.FtpClient+TypeServeur,NetworkLayer";
            this.avTypeServeur.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.avTypeServeur.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.avTypeServeur.FormattingEnabled = true;
            this.avTypeServeur.Location = new System.Drawing.Point(252, 48);
            this.avTypeServeur.Name = "avTypeServeur";
            this.avTypeServeur.Size = new System.Drawing.Size(128, 21);
            this.avTypeServeur.TabIndex = 12;
            this.vTooltip1.SetToolTip(this.avTypeServeur, "");
            this.avTypeServeur.SelectedIndexChanged += new System.EventHandler(this.avTypeServeur_SelectedIndexChanged);
            // 
            // vCheckBoxSSL
            // 
            this.vCheckBoxSSL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vCheckBoxSSL.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBoxSSL.ImageFromIconPack = null;
            this.vCheckBoxSSL.Location = new System.Drawing.Point(252, 76);
            this.vCheckBoxSSL.Name = "vCheckBoxSSL";
            this.vCheckBoxSSL.Size = new System.Drawing.Size(128, 19);
            this.vCheckBoxSSL.TabIndex = 7;
            this.vCheckBoxSSL.Text = "Mode &sécurisé/SSL";
            this.vTooltip1.SetToolTip(this.vCheckBoxSSL, "");
            this.vCheckBoxSSL.UseVisualStyleBackColor = true;
            // 
            // vTextBoxPass
            // 
            this.vTextBoxPass.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxPass.ForceColor = false;
            this.vTextBoxPass.Location = new System.Drawing.Point(126, 75);
            this.vTextBoxPass.Name = "vTextBoxPass";
            this.vTextBoxPass.Size = new System.Drawing.Size(120, 20);
            this.vTextBoxPass.SupportTransparency = false;
            this.vTextBoxPass.TabIndex = 6;
            this.vTextBoxPass.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vTextBoxPass, "");
            this.vTextBoxPass.UseSystemPasswordChar = true;
            this.vTextBoxPass.TextChanged += new System.EventHandler(this.vTextBoxPass_TextChanged);
            // 
            // vTextBoxUser
            // 
            this.vTextBoxUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxUser.ForceColor = false;
            this.vTextBoxUser.Location = new System.Drawing.Point(126, 47);
            this.vTextBoxUser.Name = "vTextBoxUser";
            this.vTextBoxUser.Size = new System.Drawing.Size(120, 20);
            this.vTextBoxUser.SupportTransparency = false;
            this.vTextBoxUser.TabIndex = 3;
            this.vTextBoxUser.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vTextBoxUser, "");
            // 
            // vTextBoxHost
            // 
            this.vTextBoxHost.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxHost.ForceColor = false;
            this.vTextBoxHost.Location = new System.Drawing.Point(126, 22);
            this.vTextBoxHost.Name = "vTextBoxHost";
            this.vTextBoxHost.Size = new System.Drawing.Size(255, 20);
            this.vTextBoxHost.SupportTransparency = false;
            this.vTextBoxHost.TabIndex = 1;
            this.vTextBoxHost.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vTextBoxHost, "");
            // 
            // vButtonCheck
            // 
            this.vButtonCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonCheck.IconSize = 32;
            this.vButtonCheck.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonCheck.ImageFromIconPack = "regarder16";
            this.vButtonCheck.Location = new System.Drawing.Point(275, 117);
            this.vButtonCheck.MultiLineLabel = true;
            this.vButtonCheck.Name = "vButtonCheck";
            this.vButtonCheck.Size = new System.Drawing.Size(106, 20);
            this.vButtonCheck.TabIndex = 10;
            this.vButtonCheck.Text = "&Vérifier";
            this.vTooltip1.SetToolTip(this.vButtonCheck, "Vérifie que les informations FTP sont cohérentes");
            this.vButtonCheck.UseVisualStyleBackColor = true;
            this.vButtonCheck.Click += new System.EventHandler(this.vButtonCheck_Click);
            // 
            // vLabel4
            // 
            this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel4.Location = new System.Drawing.Point(27, 76);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new System.Drawing.Size(93, 17);
            this.vLabel4.TabIndex = 5;
            this.vLabel4.Text = "&Mot de passe :";
            this.vLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.vTooltip1.SetToolTip(this.vLabel4, "");
            // 
            // vLabel3
            // 
            this.vLabel3.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel3.Location = new System.Drawing.Point(6, 101);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(148, 14);
            this.vLabel3.TabIndex = 8;
            this.vLabel3.Text = "&Répertoire de connexion";
            this.vTooltip1.SetToolTip(this.vLabel3, "");
            // 
            // vLabel2
            // 
            this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel2.Location = new System.Drawing.Point(15, 47);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(105, 20);
            this.vLabel2.TabIndex = 2;
            this.vLabel2.Text = "&Nom d\'utilisateur :";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.vTooltip1.SetToolTip(this.vLabel2, "");
            // 
            // vLabel1
            // 
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(6, 22);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(114, 20);
            this.vLabel1.TabIndex = 0;
            this.vLabel1.Text = "&Adresse FTP/IMAP : ";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.vTooltip1.SetToolTip(this.vLabel1, "");
            // 
            // FTPConfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vGroupBox1);
            this.Name = "FTPConfigurator";
            this.Size = new System.Drawing.Size(386, 150);
            this.vTooltip1.SetToolTip(this, "");
            this.vGroupBox1.ResumeLayout(false);
            this.vGroupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ZalvarenControl.VTooltip vTooltip1;
        private ZalvarenControl.VTextBox vTextBoxPass;
        private ZalvarenControl.VTextBox vTextBoxUser;
        private ZalvarenControl.VTextBox vTextBoxHost;
        private ZalvarenControl.VButton vButtonCheck;
        private ZalvarenControl.VLabel vLabel4;
        private ZalvarenControl.VLabel vLabel3;
        private ZalvarenControl.VLabel vLabel2;
        private ZalvarenControl.VLabel vLabel1;
        private ZalvarenControl.VGroupBox vGroupBox1;
        private ZalvarenControl.VCheckBox vCheckBoxSSL;
        private AvTextBox.AvRepertoire vTextBoxPath;
        private ZalvarenControl.AvComboBoxEnum avTypeServeur;
    }
}
