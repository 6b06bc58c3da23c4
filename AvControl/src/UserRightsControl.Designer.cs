namespace AvControl
{
    partial class UserRightsControl
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserRightsControl));
            this.bColumnHeader1 = new Listes.BColumnHeader();
            this.bListViewRights = new Listes.ListeAvecBouton();
            this.bStyle1 = new Listes.BStyle();
            this.bStyle2 = new Listes.BStyle();
            this.vExplainations2 = new ZalvarenControl.Templates.VExplainations();
            this.vLabel10 = new ZalvarenControl.VLabel();
            this.vPictureBox1 = new ZalvarenControl.VPictureBox();
            this.vButton1 = new ZalvarenControl.VButton();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // bColumnHeader1
            // 
            this.bColumnHeader1.CheckBox = true;
            this.bColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.bColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bColumnHeader1.IconPackImg = null;
            this.bColumnHeader1.ListView = this.bListViewRights;
            this.bColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.Text = "Droits de l'application";
            this.bColumnHeader1.Width = 400;
            // 
            // bListViewRights
            // 
            this.bListViewRights.AllowDrop = true;
            this.bListViewRights.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bListViewRights.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.bListViewRights.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.bListViewRights.BCreer = null;
            this.bListViewRights.BModifier = null;
            this.bListViewRights.BSelect = null;
            this.bListViewRights.BSupprimer = null;
            this.bListViewRights.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.bListViewRights.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.bListViewRights.ColorGrille = System.Drawing.Color.LightGray;
            this.bListViewRights.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.bListViewRights.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.bListViewRights.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.bListViewRights.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.bListViewRights.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bColumnHeader1});
            this.bListViewRights.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.bListViewRights.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.bListViewRights.HeaderCliquable = false;
            this.bListViewRights.Location = new System.Drawing.Point(0, 36);
            this.bListViewRights.Metro = false;
            this.bListViewRights.Name = "bListViewRights";
            this.bListViewRights.SelectNiveauTree = 0;
            this.bListViewRights.Size = new System.Drawing.Size(655, 393);
            this.bListViewRights.SmallImageList = this.imageList1;
            this.bListViewRights.StyleCase.AddRange(new Listes.BStyle[] {
            this.bStyle1,
            this.bStyle2});
            this.bListViewRights.TabIndex = 0;
            this.bListViewRights.TailleHeader = 20;
            this.bListViewRights.Tailleligne = 18;
            this.bListViewRights.TailleSupHeader = 20;
            this.bListViewRights.Text = "bListView1";
            this.bListViewRights.TreeColumn = this.bColumnHeader1;
            this.bListViewRights.TypeFormSaisie = "";
            this.bListViewRights.ApresConstructionListe += new Listes.EventBrowse(this.bListViewRights_ApresConstructionListe);
            this.bListViewRights.TreeCheckStateChange += new Listes.BListView.TreeCheckStateChangeEventHandler(this.bListViewRights_CheckBoxChange);
            // 
            // bStyle1
            // 
            this.bStyle1.BackColor = System.Drawing.Color.White;
            this.bStyle1.CadreColor = System.Drawing.Color.Black;
            this.bStyle1.EcritureStyleDefaut = false;
            this.bStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle1.ForeColor = System.Drawing.Color.Silver;
            this.bStyle1.IconPackImg = null;
            this.bStyle1.IconSize = 16;
            this.bStyle1.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle1.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle1.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle2
            // 
            this.bStyle2.BackColor = System.Drawing.Color.White;
            this.bStyle2.CadreColor = System.Drawing.Color.Black;
            this.bStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle2.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.bStyle2.IconPackImg = null;
            this.bStyle2.IconSize = 16;
            this.bStyle2.ImageIndex = 0;
            this.bStyle2.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle2.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle2.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // vExplainations2
            // 
            this.vExplainations2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vExplainations2.BackColor = System.Drawing.SystemColors.Control;
            this.vExplainations2.ColorFix = true;
            this.vExplainations2.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vExplainations2.Image = null;
            this.vExplainations2.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vExplainations2.Location = new System.Drawing.Point(3, 0);
            this.vExplainations2.Name = "vExplainations2";
            this.vExplainations2.Size = new System.Drawing.Size(649, 33);
            this.vExplainations2.TabIndex = 1;
            this.vExplainations2.Text = resources.GetString("vExplainations2.Text");
            this.vExplainations2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel10
            // 
            this.vLabel10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vLabel10.AutoSize = true;
            this.vLabel10.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel10.Location = new System.Drawing.Point(21, 438);
            this.vLabel10.Name = "vLabel10";
            this.vLabel10.Size = new System.Drawing.Size(280, 13);
            this.vLabel10.TabIndex = 5;
            this.vLabel10.Text = "= Droits hérités des groupes auxquels ce profil est membre";
            // 
            // vPictureBox1
            // 
            this.vPictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vPictureBox1.ImageFromIconPack = "Coche16";
            this.vPictureBox1.Location = new System.Drawing.Point(0, 435);
            this.vPictureBox1.Name = "vPictureBox1";
            this.vPictureBox1.Size = new System.Drawing.Size(18, 16);
            this.vPictureBox1.TabIndex = 6;
            this.vPictureBox1.TabStop = false;
            // 
            // vButton1
            // 
            this.vButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vButton1.IconSize = 32;
            this.vButton1.ImageFromIconPack = null;
            this.vButton1.Location = new System.Drawing.Point(436, 431);
            this.vButton1.MultiLineLabel = true;
            this.vButton1.Name = "vButton1";
            this.vButton1.Size = new System.Drawing.Size(219, 23);
            this.vButton1.TabIndex = 7;
            this.vButton1.Text = "Copier les droits depuis un autre profil";
            this.vButton1.UseVisualStyleBackColor = true;
            this.vButton1.Click += new System.EventHandler(this.vButton1_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // UserRightsControl
            // 
            this.Controls.Add(this.vButton1);
            this.Controls.Add(this.vPictureBox1);
            this.Controls.Add(this.vLabel10);
            this.Controls.Add(this.bListViewRights);
            this.Controls.Add(this.vExplainations2);
            this.Name = "UserRightsControl";
            this.Size = new System.Drawing.Size(655, 454);
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ZalvarenControl.Templates.VExplainations vExplainations2;
        private Listes.ListeAvecBouton bListViewRights;
        private Listes.BColumnHeader bColumnHeader1;
        private Listes.BStyle bStyle1;
        private Listes.BStyle bStyle2;
        private ZalvarenControl.VLabel vLabel10;
        private ZalvarenControl.VPictureBox vPictureBox1;
        private ZalvarenControl.VButton vButton1;
        private System.Windows.Forms.ImageList imageList1;
    }
}
