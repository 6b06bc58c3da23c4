namespace Parametrage.AppAccess
{
    partial class GenericDroit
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
            this.userRightsControl1 = new AvControl.UserRightsControl();
            this.vTabControl1 = new ZalvarenControl.VTabControl();
            this.tabPage1 = new ZalvarenControl.VTabPage();
            this.tabPage2 = new ZalvarenControl.VTabPage();
            this.paramsUsers1 = new ParamsUsers();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vTabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // userRightsControl1
            // 
            this.userRightsControl1.BackColor = System.Drawing.SystemColors.Control;
            this.userRightsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userRightsControl1.DroitAutorise = null;
            this.userRightsControl1.Location = new System.Drawing.Point(3, 3);
            this.userRightsControl1.Name = "userRightsControl1";
            this.userRightsControl1.RestrictToToken = IOLicence.TokenKind.Rensaren;
            this.userRightsControl1.Size = new System.Drawing.Size(847, 700);
            this.userRightsControl1.TabIndex = 0;
            // 
            // vTabControl1
            // 
            this.vTabControl1.Controls.Add(this.tabPage1);
            this.vTabControl1.Controls.Add(this.tabPage2);
            this.vTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vTabControl1.Location = new System.Drawing.Point(0, 0);
            this.vTabControl1.Name = "vTabControl1";
            this.vTabControl1.SelectedIndex = 0;
            this.vTabControl1.Size = new System.Drawing.Size(861, 732);
            this.vTabControl1.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.userRightsControl1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(853, 706);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Droits";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.paramsUsers1);
            this.tabPage2.Controls.Add(this.vLabel1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(853, 706);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Paramètres";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // paramsUsers1
            // 
            this.paramsUsers1.BackColor = System.Drawing.SystemColors.Control;
            this.paramsUsers1.ButtonTemplateApply = null;
            this.paramsUsers1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.paramsUsers1.Location = new System.Drawing.Point(3, 33);
            this.paramsUsers1.Name = "paramsUsers1";
            this.paramsUsers1.Size = new System.Drawing.Size(847, 670);
            this.paramsUsers1.TabIndex = 0;
            // 
            // vLabel1
            // 
            this.vLabel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.vLabel1.Location = new System.Drawing.Point(3, 3);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(847, 30);
            this.vLabel1.TabIndex = 1;
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // GenericDroit
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.vTabControl1);
            this.Name = "GenericDroit";
            this.Size = new System.Drawing.Size(861, 732);
            this.vTabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private AvControl.UserRightsControl userRightsControl1;
        private ZalvarenControl.VTabControl vTabControl1;
        private ZalvarenControl.VTabPage tabPage1;
        private ZalvarenControl.VTabPage tabPage2;
        private ParamsUsers paramsUsers1;
        private ZalvarenControl.VLabel vLabel1;
    }
}
