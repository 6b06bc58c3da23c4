namespace Parametrage.AppAccess.Configurations
{
    partial class ApiRFID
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
            this.vGroupBoxMagasins = new ZalvarenControl.VGroupBox();
            this.browseMagasins = new AvControl.AvMultiMag();
            this.vGroupBoxMagasins.SuspendLayout();
            this.SuspendLayout();
            // 
            // vGroupBoxMagasins
            // 
            this.vGroupBoxMagasins.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBoxMagasins.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBoxMagasins.Controls.Add(this.browseMagasins);
            this.vGroupBoxMagasins.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vGroupBoxMagasins.Location = new System.Drawing.Point(369, 3);
            this.vGroupBoxMagasins.Name = "vGroupBoxMagasins";
            this.vGroupBoxMagasins.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vGroupBoxMagasins.Size = new System.Drawing.Size(489, 726);
            this.vGroupBoxMagasins.TabIndex = 8;
            this.vGroupBoxMagasins.TabStop = false;
            this.vGroupBoxMagasins.Text = "Magasins exposés";
            // 
            // browseMagasins
            // 
            this.browseMagasins.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.browseMagasins.BackColor = System.Drawing.SystemColors.Control;
            this.browseMagasins.LiaisonFiltre = null;
            this.browseMagasins.Location = new System.Drawing.Point(9, 21);
            this.browseMagasins.Margin = new System.Windows.Forms.Padding(4);
            this.browseMagasins.Name = "browseMagasins";
            this.browseMagasins.Size = new System.Drawing.Size(471, 695);
            this.browseMagasins.TabIndex = 2;
            // 
            // ApiRFID
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.vGroupBoxMagasins);
            this.Name = "ApiRFID";
            this.Size = new System.Drawing.Size(861, 732);
            this.vGroupBoxMagasins.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ZalvarenControl.VGroupBox vGroupBoxMagasins;
        private AvControl.AvMultiMag browseMagasins;
    }
}
