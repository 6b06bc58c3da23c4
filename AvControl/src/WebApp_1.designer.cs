namespace AvControl
{
    partial class WebApp_1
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
            this.webUser1 = new WebView.WebUser();
            this.SuspendLayout();
            // 
            // webUser1
            // 
            this.webUser1.Chemin = null;
            this.webUser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webUser1.Location = new System.Drawing.Point(2, 2);
            this.webUser1.Name = "webUser1";
            this.webUser1.NameApp = null;
            this.webUser1.Size = new System.Drawing.Size(1233, 826);
            this.webUser1.TabIndex = 0;
            this.vToolTip.SetToolTip(this.webUser1, "");
            this.webUser1.NavigationStarting += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(this.webUser1_NavigationStarting);
            // 
            // WebApp_1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1237, 830);
            this.Controls.Add(this.webUser1);
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "WebApp_1";
            this.ShowInTaskbar = true;
            this.Text = "Form1";
            this.vToolTip.SetToolTip(this, "");
            this.ResumeLayout(false);

        }

        #endregion

        private WebView.WebUser webUser1;
    }
}
