namespace AvControl
{
    partial class ControlList2
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.bColumnHeader1 = new Listes.BColumnHeader();
            this.bListView1 = new Listes.BListView();
            this.vGroupBox1 = new ZalvarenControl.VGroupBox();
            this.vReLoad = new ZalvarenControl.VButton();
            this.vButtonPrioMagE_Down = new ZalvarenControl.BoutonSansFocus();
            this.vButtonPrioMagE_Up = new ZalvarenControl.BoutonSansFocus();
            this.listDragDropper1 = new Listes.DragDroppers.ListDragDropper();
            this.vGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bColumnHeader1
            // 
            this.bColumnHeader1.CheckBox = true;
            this.bColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.bColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bColumnHeader1.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.bColumnHeader1.IconPackImg = null;
            this.bColumnHeader1.ListView = this.bListView1;
            this.bColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.Text = "Eléments";
            this.bColumnHeader1.Width = 214;
            // 
            // bListView1
            // 
            this.bListView1.ActiveBoldRecherche = false;
            this.bListView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bListView1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.bListView1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.bListView1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.bListView1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.bListView1.ColorGrille = System.Drawing.Color.LightGray;
            this.bListView1.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
            this.bListView1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.bListView1.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
            this.bListView1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.bListView1.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bColumnHeader1});
            this.bListView1.FenetrePop = false;
            this.bListView1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.bListView1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.bListView1.Location = new System.Drawing.Point(6, 19);
            this.bListView1.Metro = false;
            this.bListView1.Name = "bListView1";
            this.bListView1.Size = new System.Drawing.Size(219, 232);
            this.bListView1.TabIndex = 0;
            this.bListView1.TailleHeader = 20;
            this.bListView1.Tailleligne = 18;
            this.bListView1.TailleSupHeader = 20;
            this.bListView1.Text = "bListView1";
            this.bListView1.TreeColumn = null;
            this.bListView1.EvCheckBoxChange += new System.EventHandler<Listes.EventArgsCheckBox>(this.bListView1_EvCheckBoxChange);
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vReLoad);
            this.vGroupBox1.Controls.Add(this.bListView1);
            this.vGroupBox1.Controls.Add(this.vButtonPrioMagE_Down);
            this.vGroupBox1.Controls.Add(this.vButtonPrioMagE_Up);
            this.vGroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vGroupBox1.Location = new System.Drawing.Point(0, 0);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Size = new System.Drawing.Size(252, 285);
            this.vGroupBox1.TabIndex = 1;
            this.vGroupBox1.TabStop = false;
            this.vGroupBox1.Text = "Choix multiple";
            // 
            // vReLoad
            // 
            this.vReLoad.IconSize = 32;
            this.vReLoad.ImageFromIconPack = null;
            this.vReLoad.Location = new System.Drawing.Point(6, 257);
            this.vReLoad.MultiLineLabel = true;
            this.vReLoad.Name = "vReLoad";
            this.vReLoad.Size = new System.Drawing.Size(240, 23);
            this.vReLoad.TabIndex = 4;
            this.vReLoad.Text = "Relire la configuration";
            this.vReLoad.UseVisualStyleBackColor = true;
            this.vReLoad.Visible = false;
            this.vReLoad.Click += new System.EventHandler(this.vReLoad_Click);
            // 
            // vButtonPrioMagE_Down
            // 
            this.vButtonPrioMagE_Down.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonPrioMagE_Down.Enabled = false;
            this.vButtonPrioMagE_Down.IconSize = 32;
            this.vButtonPrioMagE_Down.ImageFromIconPack = "FlecheDown";
            this.vButtonPrioMagE_Down.Location = new System.Drawing.Point(226, 213);
            this.vButtonPrioMagE_Down.MultiLineLabel = true;
            this.vButtonPrioMagE_Down.Name = "vButtonPrioMagE_Down";
            this.vButtonPrioMagE_Down.Size = new System.Drawing.Size(20, 38);
            this.vButtonPrioMagE_Down.TabIndex = 3;
            this.vButtonPrioMagE_Down.UseVisualStyleBackColor = true;
            this.vButtonPrioMagE_Down.Click += new System.EventHandler(this.vButtonPrioMagE_Down_Click);
            // 
            // vButtonPrioMagE_Up
            // 
            this.vButtonPrioMagE_Up.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonPrioMagE_Up.Enabled = false;
            this.vButtonPrioMagE_Up.IconSize = 32;
            this.vButtonPrioMagE_Up.ImageFromIconPack = "FlecheUp";
            this.vButtonPrioMagE_Up.Location = new System.Drawing.Point(229, 19);
            this.vButtonPrioMagE_Up.MultiLineLabel = true;
            this.vButtonPrioMagE_Up.Name = "vButtonPrioMagE_Up";
            this.vButtonPrioMagE_Up.Size = new System.Drawing.Size(20, 38);
            this.vButtonPrioMagE_Up.TabIndex = 2;
            this.vButtonPrioMagE_Up.UseVisualStyleBackColor = true;
            this.vButtonPrioMagE_Up.Click += new System.EventHandler(this.vButtonPrioMagE_Up_Click);
            // 
            // listDragDropper1
            // 
            this.listDragDropper1.ParentListView = null;
            this.listDragDropper1.Restriction = Listes.DragDroppers.ListDragDropper.RestrictMode.OnlyInternal;
            this.listDragDropper1.DragDropCompletedSuccessfully += new System.Windows.Forms.DragEventHandler(this.listDragDropper1_DragDropCompletedSuccessfully);
            // 
            // ControlList2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vGroupBox1);
            this.MinimumSize = new System.Drawing.Size(0, 104);
            this.Name = "ControlList2";
            this.Size = new System.Drawing.Size(252, 285);
            this.vGroupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private Listes.BListView bListView1;
        public System.EventHandler CheckChanged;
        public System.EventHandler CliqueBouton;
        private Listes.BColumnHeader bColumnHeader1;
        private ZalvarenControl.VGroupBox vGroupBox1;
        private Listes.DragDroppers.ListDragDropper listDragDropper1;
        private ZalvarenControl.BoutonSansFocus vButtonPrioMagE_Down;
        private ZalvarenControl.BoutonSansFocus vButtonPrioMagE_Up;
        private ZalvarenControl.VButton vReLoad;
    }
}
