namespace Rensaren.Configuration
{
    partial class VisualRepConf
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.vPanel2 = new ZalvarenControl.VPanel();
            this.vButtonTemplate6 = new ZalvarenControl.Templates.VButtonTemplate();
            this.vButtonTemplate5 = new ZalvarenControl.Templates.VButtonTemplate();
            this.vButtonCreate = new ZalvarenControl.Templates.VButtonTemplate();
            this.vClose = new ZalvarenControl.Templates.VButtonTemplate();
            this.vButtonImport = new ZalvarenControl.VButton();
            this.vButtonExport = new ZalvarenControl.VButton();
            this.vButtonTokenPlanner = new ZalvarenControl.VButton();
            this.vButtonResync = new ZalvarenControl.VButton();
            this.vGroupBoxControl = new ZalvarenControl.VGroupBox();
            this.vButtonOpen = new ZalvarenControl.VButton();
            this.vButtonClose = new ZalvarenControl.VButton();
            this.vSeparator2 = new ZalvarenControl.VSeparator();
            this.vSeparator1 = new ZalvarenControl.VSeparator();
            this.vButtonAuthorize = new ZalvarenControl.VButton();
            this.vButtonBlock = new ZalvarenControl.VButton();
            this.vButtonRepair = new ZalvarenControl.VButton();
            this.vGroupBox2 = new ZalvarenControl.VGroupBox();
            this.repBrowseMem1 = new Parametrage.Replication.RepBrowseMem();
            this.vPanel2.SuspendLayout();
            this.vGroupBoxControl.SuspendLayout();
            this.vGroupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // vToolTip
            // 
            this.vToolTip.AutoPopDelay = 4800;
            // 
            // vPanel2
            // 
            this.vPanel2.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel2.Controls.Add(this.vButtonTemplate6);
            this.vPanel2.Controls.Add(this.vButtonTemplate5);
            this.vPanel2.Controls.Add(this.vButtonCreate);
            this.vPanel2.Controls.Add(this.vClose);
            this.vPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.vPanel2.Location = new System.Drawing.Point(2, 372);
            this.vPanel2.Name = "vPanel2";
            this.vPanel2.Size = new System.Drawing.Size(1070, 37);
            this.vPanel2.TabIndex = 0;
            this.vToolTip.SetToolTip(this.vPanel2, "");
            // 
            // vButtonTemplate6
            // 
            this.vButtonTemplate6.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Supprimer;
            this.vButtonTemplate6.Location = new System.Drawing.Point(171, 7);
            this.vButtonTemplate6.Name = "vButtonTemplate6";
            this.vButtonTemplate6.TabIndex = 2;
            this.vToolTip.SetToolTip(this.vButtonTemplate6, "Supprime l'enregistrement actuellement sélectionné");
            this.vButtonTemplate6.UseVisualStyleBackColor = true;
            // 
            // vButtonTemplate5
            // 
            this.vButtonTemplate5.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Modifier;
            this.vButtonTemplate5.Location = new System.Drawing.Point(90, 7);
            this.vButtonTemplate5.Name = "vButtonTemplate5";
            this.vButtonTemplate5.TabIndex = 1;
            this.vToolTip.SetToolTip(this.vButtonTemplate5, "Modifie l'enregistrement actuellement sélectionné");
            this.vButtonTemplate5.UseVisualStyleBackColor = true;
            // 
            // vButtonCreate
            // 
            this.vButtonCreate.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Creer;
            this.vButtonCreate.Location = new System.Drawing.Point(9, 7);
            this.vButtonCreate.Name = "vButtonCreate";
            this.vButtonCreate.TabIndex = 0;
            this.vToolTip.SetToolTip(this.vButtonCreate, "Crée un nouvel enregistrement");
            this.vButtonCreate.UseVisualStyleBackColor = true;
            // 
            // vClose
            // 
            this.vClose.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Fermer;
            this.vClose.Location = new System.Drawing.Point(987, 7);
            this.vClose.Name = "vClose";
            this.vClose.TabIndex = 5;
            this.vToolTip.SetToolTip(this.vClose, "Ferme la fenêtre");
            this.vClose.UseVisualStyleBackColor = true;
            this.vClose.Click += new System.EventHandler(this.vButtonTemplate1_Click);
            // 
            // vButtonImport
            // 
            this.vButtonImport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonImport.IconSize = 32;
            this.vButtonImport.ImageFromIconPack = null;
            this.vButtonImport.Location = new System.Drawing.Point(6, 19);
            this.vButtonImport.MultiLineLabel = true;
            this.vButtonImport.Name = "vButtonImport";
            this.vButtonImport.Size = new System.Drawing.Size(153, 23);
            this.vButtonImport.TabIndex = 8;
            this.vButtonImport.Text = "Importer";
            this.vToolTip.SetToolTip(this.vButtonImport, "Remplace le schéma de la réplication existant par celui décrit par un fichier");
            this.vButtonImport.UseVisualStyleBackColor = true;
            this.vButtonImport.Click += new System.EventHandler(this.vButtonImport_Click);
            // 
            // vButtonExport
            // 
            this.vButtonExport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonExport.IconSize = 32;
            this.vButtonExport.ImageFromIconPack = null;
            this.vButtonExport.Location = new System.Drawing.Point(6, 48);
            this.vButtonExport.MultiLineLabel = true;
            this.vButtonExport.Name = "vButtonExport";
            this.vButtonExport.Size = new System.Drawing.Size(153, 23);
            this.vButtonExport.TabIndex = 7;
            this.vButtonExport.Text = "Exporter";
            this.vToolTip.SetToolTip(this.vButtonExport, "Exporte le schéma de la réplication vers un fichier");
            this.vButtonExport.UseVisualStyleBackColor = true;
            this.vButtonExport.Click += new System.EventHandler(this.vButtonExport_Click);
            // 
            // vButtonTokenPlanner
            // 
            this.vButtonTokenPlanner.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonTokenPlanner.IconSize = 32;
            this.vButtonTokenPlanner.ImageFromIconPack = null;
            this.vButtonTokenPlanner.Location = new System.Drawing.Point(6, 77);
            this.vButtonTokenPlanner.MultiLineLabel = true;
            this.vButtonTokenPlanner.Name = "vButtonTokenPlanner";
            this.vButtonTokenPlanner.Size = new System.Drawing.Size(153, 23);
            this.vButtonTokenPlanner.TabIndex = 4;
            this.vButtonTokenPlanner.Text = "Gérer les jetons";
            this.vToolTip.SetToolTip(this.vButtonTokenPlanner, "Ouvre le gestionnaire de jetons");
            this.vButtonTokenPlanner.UseVisualStyleBackColor = true;
            this.vButtonTokenPlanner.Click += new System.EventHandler(this.vButtonTokenPlanner_Click);
            // 
            // vButtonResync
            // 
            this.vButtonResync.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonResync.IconSize = 32;
            this.vButtonResync.ImageFromIconPack = null;
            this.vButtonResync.Location = new System.Drawing.Point(6, 62);
            this.vButtonResync.MultiLineLabel = true;
            this.vButtonResync.Name = "vButtonResync";
            this.vButtonResync.Size = new System.Drawing.Size(153, 23);
            this.vButtonResync.TabIndex = 2;
            this.vButtonResync.Text = "Resynchroniser";
            this.vToolTip.SetToolTip(this.vButtonResync, "");
            this.vButtonResync.UseVisualStyleBackColor = true;
            this.vButtonResync.Click += new System.EventHandler(this.vButtonResync_Click);
            // 
            // vGroupBoxControl
            // 
            this.vGroupBoxControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBoxControl.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBoxControl.Controls.Add(this.vButtonOpen);
            this.vGroupBoxControl.Controls.Add(this.vButtonClose);
            this.vGroupBoxControl.Controls.Add(this.vSeparator2);
            this.vGroupBoxControl.Controls.Add(this.vSeparator1);
            this.vGroupBoxControl.Controls.Add(this.vButtonAuthorize);
            this.vGroupBoxControl.Controls.Add(this.vButtonBlock);
            this.vGroupBoxControl.Controls.Add(this.vButtonRepair);
            this.vGroupBoxControl.Controls.Add(this.vButtonResync);
            this.vGroupBoxControl.Enabled = false;
            this.vGroupBoxControl.Location = new System.Drawing.Point(901, 12);
            this.vGroupBoxControl.Name = "vGroupBoxControl";
            this.vGroupBoxControl.Size = new System.Drawing.Size(165, 242);
            this.vGroupBoxControl.TabIndex = 3;
            this.vGroupBoxControl.TabStop = false;
            this.vGroupBoxControl.Text = "Outils des services";
            this.vToolTip.SetToolTip(this.vGroupBoxControl, "");
            // 
            // vButtonOpen
            // 
            this.vButtonOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonOpen.IconSize = 32;
            this.vButtonOpen.ImageFromIconPack = null;
            this.vButtonOpen.Location = new System.Drawing.Point(88, 213);
            this.vButtonOpen.MultiLineLabel = true;
            this.vButtonOpen.Name = "vButtonOpen";
            this.vButtonOpen.Size = new System.Drawing.Size(71, 23);
            this.vButtonOpen.TabIndex = 9;
            this.vButtonOpen.Text = "Réactiver";
            this.vToolTip.SetToolTip(this.vButtonOpen, "");
            this.vButtonOpen.UseVisualStyleBackColor = true;
            this.vButtonOpen.Click += new System.EventHandler(this.vButtonOpen_Click);
            // 
            // vButtonClose
            // 
            this.vButtonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vButtonClose.IconSize = 32;
            this.vButtonClose.ImageFromIconPack = null;
            this.vButtonClose.Location = new System.Drawing.Point(6, 213);
            this.vButtonClose.MultiLineLabel = true;
            this.vButtonClose.Name = "vButtonClose";
            this.vButtonClose.Size = new System.Drawing.Size(76, 23);
            this.vButtonClose.TabIndex = 8;
            this.vButtonClose.Text = "Désactiver";
            this.vToolTip.SetToolTip(this.vButtonClose, "");
            this.vButtonClose.UseVisualStyleBackColor = true;
            this.vButtonClose.Click += new System.EventHandler(this.vButtonClose_Click);
            // 
            // vSeparator2
            // 
            this.vSeparator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vSeparator2.BackColor = System.Drawing.SystemColors.Control;
            this.vSeparator2.ColorEnd = System.Drawing.SystemColors.Control;
            this.vSeparator2.ColorStart = System.Drawing.SystemColors.Control;
            this.vSeparator2.Degrade = false;
            this.vSeparator2.Location = new System.Drawing.Point(6, 203);
            this.vSeparator2.Name = "vSeparator2";
            this.vSeparator2.Size = new System.Drawing.Size(153, 10);
            this.vSeparator2.TabIndex = 7;
            this.vSeparator2.TabStop = false;
            this.vToolTip.SetToolTip(this.vSeparator2, "");
            // 
            // vSeparator1
            // 
            this.vSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vSeparator1.BackColor = System.Drawing.SystemColors.Control;
            this.vSeparator1.ColorEnd = System.Drawing.SystemColors.Control;
            this.vSeparator1.ColorStart = System.Drawing.SystemColors.Control;
            this.vSeparator1.Degrade = false;
            this.vSeparator1.Location = new System.Drawing.Point(6, 46);
            this.vSeparator1.Name = "vSeparator1";
            this.vSeparator1.Size = new System.Drawing.Size(153, 10);
            this.vSeparator1.TabIndex = 6;
            this.vSeparator1.TabStop = false;
            this.vToolTip.SetToolTip(this.vSeparator1, "");
            // 
            // vButtonAuthorize
            // 
            this.vButtonAuthorize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonAuthorize.IconSize = 32;
            this.vButtonAuthorize.ImageFromIconPack = null;
            this.vButtonAuthorize.Location = new System.Drawing.Point(88, 19);
            this.vButtonAuthorize.MultiLineLabel = true;
            this.vButtonAuthorize.Name = "vButtonAuthorize";
            this.vButtonAuthorize.Size = new System.Drawing.Size(71, 23);
            this.vButtonAuthorize.TabIndex = 5;
            this.vButtonAuthorize.Text = "Reprendre";
            this.vToolTip.SetToolTip(this.vButtonAuthorize, "");
            this.vButtonAuthorize.UseVisualStyleBackColor = true;
            this.vButtonAuthorize.Click += new System.EventHandler(this.vButtonAuthorize_Click);
            // 
            // vButtonBlock
            // 
            this.vButtonBlock.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonBlock.IconSize = 32;
            this.vButtonBlock.ImageFromIconPack = null;
            this.vButtonBlock.Location = new System.Drawing.Point(6, 19);
            this.vButtonBlock.MultiLineLabel = true;
            this.vButtonBlock.Name = "vButtonBlock";
            this.vButtonBlock.Size = new System.Drawing.Size(76, 23);
            this.vButtonBlock.TabIndex = 4;
            this.vButtonBlock.Text = "Suspendre";
            this.vToolTip.SetToolTip(this.vButtonBlock, "");
            this.vButtonBlock.UseVisualStyleBackColor = true;
            this.vButtonBlock.Click += new System.EventHandler(this.vButtonBlock_Click);
            // 
            // vButtonRepair
            // 
            this.vButtonRepair.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonRepair.IconSize = 32;
            this.vButtonRepair.ImageFromIconPack = null;
            this.vButtonRepair.Location = new System.Drawing.Point(6, 91);
            this.vButtonRepair.MultiLineLabel = true;
            this.vButtonRepair.Name = "vButtonRepair";
            this.vButtonRepair.Size = new System.Drawing.Size(153, 23);
            this.vButtonRepair.TabIndex = 3;
            this.vButtonRepair.Text = "Réparer";
            this.vToolTip.SetToolTip(this.vButtonRepair, "");
            this.vButtonRepair.UseVisualStyleBackColor = true;
            this.vButtonRepair.Click += new System.EventHandler(this.vButtonRepair_Click);
            // 
            // vGroupBox2
            // 
            this.vGroupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox2.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox2.Controls.Add(this.vButtonTokenPlanner);
            this.vGroupBox2.Controls.Add(this.vButtonExport);
            this.vGroupBox2.Controls.Add(this.vButtonImport);
            this.vGroupBox2.Location = new System.Drawing.Point(901, 266);
            this.vGroupBox2.Name = "vGroupBox2";
            this.vGroupBox2.Size = new System.Drawing.Size(165, 108);
            this.vGroupBox2.TabIndex = 4;
            this.vGroupBox2.TabStop = false;
            this.vGroupBox2.Text = "Schéma";
            this.vToolTip.SetToolTip(this.vGroupBox2, "");
            // 
            // repBrowseMem1
            // 
            this.repBrowseMem1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.repBrowseMem1.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            this.repBrowseMem1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.repBrowseMem1.BClone = null;
            this.repBrowseMem1.BCreer = this.vButtonCreate;
            this.repBrowseMem1.BModifier = this.vButtonTemplate5;
            this.repBrowseMem1.BSelect = null;
            this.repBrowseMem1.BSupprimer = this.vButtonTemplate6;
            this.repBrowseMem1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.repBrowseMem1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.repBrowseMem1.ColorGrille = System.Drawing.Color.LightGray;
            this.repBrowseMem1.ColorPreSelectFond = System.Drawing.Color.FromArgb(224, 238, 249);
            this.repBrowseMem1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.repBrowseMem1.ColorSelectFond = System.Drawing.Color.FromArgb(160, 208, 246);
            this.repBrowseMem1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.repBrowseMem1.FenetrePop = false;
            this.repBrowseMem1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.repBrowseMem1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.repBrowseMem1.isRGPD = false;
            this.repBrowseMem1.Location = new System.Drawing.Point(0, 0);
            this.repBrowseMem1.Metro = false;
            this.repBrowseMem1.MultiSelect = true;
            this.repBrowseMem1.Name = "repBrowseMem1";
            this.repBrowseMem1.SelectNiveauTree = 0;
            this.repBrowseMem1.Size = new System.Drawing.Size(895, 374);
            this.repBrowseMem1.TabIndex = 1;
            this.repBrowseMem1.TailleHeader = 20;
            this.repBrowseMem1.Tailleligne = 18;
            this.repBrowseMem1.TailleSupHeader = 20;
            this.repBrowseMem1.Text = "repBrowseMem1";
            this.vToolTip.SetToolTip(this.repBrowseMem1, "");
            this.repBrowseMem1.TreeColumn = null;
            this.repBrowseMem1.TypeFormSaisie = "Parametrage.Replication.VisualRepRecord, Parametrage";
            this.repBrowseMem1.EventCreation += new Listes.EventData(this.repBrowseMem1_EventCreation);
            this.repBrowseMem1.EventSuppression += new Listes.EventData(this.browse1_EventSuppression);
            this.repBrowseMem1.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.repBrowseMem1_SelectedIndexChanged);
            // 
            // VisualRepConf
            // 
            this.AcceptButton = this.vButtonCreate;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.vClose;
            this.ClientSize = new System.Drawing.Size(1074, 411);
            this.Controls.Add(this.vGroupBox2);
            this.Controls.Add(this.vGroupBoxControl);
            this.Controls.Add(this.repBrowseMem1);
            this.Controls.Add(this.vPanel2);
            this.MinimumSize = new System.Drawing.Size(642, 450);
            this.Name = "VisualRepConf";
            this.Text = "Schéma de la réplication";
            this.vToolTip.SetToolTip(this, "");
            this.Load += new System.EventHandler(this.VisualRepConf_Load);
            this.Shown += new System.EventHandler(this.VisualRepConf_Shown);
            this.vPanel2.ResumeLayout(false);
            this.vGroupBoxControl.ResumeLayout(false);
            this.vGroupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private ZalvarenControl.VPanel vPanel2;
        private ZalvarenControl.Templates.VButtonTemplate vClose;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplate6;
        private ZalvarenControl.Templates.VButtonTemplate vButtonTemplate5;
        private ZalvarenControl.Templates.VButtonTemplate vButtonCreate;
        private ZalvarenControl.VButton vButtonTokenPlanner;
        private ZalvarenControl.VButton vButtonExport;
        private ZalvarenControl.VButton vButtonImport;
        private Parametrage.Replication.RepBrowseMem repBrowseMem1;
        private ZalvarenControl.VButton vButtonResync;
        private ZalvarenControl.VGroupBox vGroupBoxControl;
        private ZalvarenControl.VButton vButtonBlock;
        private ZalvarenControl.VButton vButtonRepair;
        private ZalvarenControl.VGroupBox vGroupBox2;
        private ZalvarenControl.VButton vButtonAuthorize;
        private ZalvarenControl.VSeparator vSeparator1;
        private ZalvarenControl.VButton vButtonOpen;
        private ZalvarenControl.VButton vButtonClose;
        private ZalvarenControl.VSeparator vSeparator2;
    }
}
