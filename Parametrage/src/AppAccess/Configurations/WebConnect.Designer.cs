namespace Parametrage.AppAccess.Configurations
{
    partial class WebConnect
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
            this.components = new System.ComponentModel.Container();
            this.vGroupBoxMagasins = new ZalvarenControl.VGroupBox();
            this.vAllMags = new ZalvarenControl.VCheckBox();
            this.browseMagasins = new AvControl.AvMultiMag();
            this.vGroupBox2 = new ZalvarenControl.VGroupBox();
            this.vCheckFiltre = new ZalvarenControl.VCheckBox();
            this.filtreBouton1 = new ExtractionWindow.FiltreBouton();
            this.frontEndFilterComponent1 = new ExtractionWindow.FrontEndFilterComponent(this.components);
            this.vCheckBoxUseSite = new ZalvarenControl.VCheckBox();
            this.vCBOnlyPublicated = new ZalvarenControl.VCheckBox();
            this.avRechFileSiteInternet = new AvTextBox.AvRechFile();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.avMagReference = new AvTextBox.AvRechFile();
            this.groupBoxWebConnectOnly = new ZalvarenControl.VGroupBox();
            this.vLabel8 = new ZalvarenControl.VLabel();
            this.vLabel7 = new ZalvarenControl.VLabel();
            this.vClientMail = new ZalvarenControl.VCheckBox();
            this.vCheckEVente = new ZalvarenControl.VCheckBox();
            this.vCheckBoxImportVenteEnGros = new ZalvarenControl.VCheckBox();
            this.vCheckBoxExportPA = new ZalvarenControl.VCheckBox();
            this.vCheckBoxImportVentes = new ZalvarenControl.VCheckBox();
            this.vCheckBoxExportResa = new ZalvarenControl.VCheckBox();
            this.vCheckBoxImportResa = new ZalvarenControl.VCheckBox();
            this.vCheckBoxImportTransfert = new ZalvarenControl.VCheckBox();
            this.vTextBoxCodeVendeur = new ZalvarenControl.VTextBox();
            this.vTextBoxCodeCaisse = new ZalvarenControl.VTextBox();
            this.vLabel6 = new ZalvarenControl.VLabel();
            this.vLabel5 = new ZalvarenControl.VLabel();
            this.vLabel4 = new ZalvarenControl.VLabel();
            this.vCheckBoxChangeClients = new ZalvarenControl.VCheckBox();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vCheckBoxExportBons = new ZalvarenControl.VCheckBox();
            this.vCheckBoxImportBons = new ZalvarenControl.VCheckBox();
            this.textBoxPrefix = new ZalvarenControl.VTextBox();
            this.vLabel3 = new ZalvarenControl.VLabel();
            this.vCheckBoxExportClients = new ZalvarenControl.VCheckBox();
            this.vCheckBoxImportClients = new ZalvarenControl.VCheckBox();
            this.vGroupBox1 = new ZalvarenControl.VGroupBox();
            this.vAllMagClient = new ZalvarenControl.VCheckBox();
            this.browseMagasinsClient = new AvControl.AvMultiMag();
            this.vSplitContainer1 = new ZalvarenControl.VSplitContainer();
            this.vStokMin = new ZalvarenControl.VNumericUpDown();
            this.vGroupBoxMagasins.SuspendLayout();
            this.vGroupBox2.SuspendLayout();
            this.groupBoxWebConnectOnly.SuspendLayout();
            this.vGroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).BeginInit();
            this.vSplitContainer1.Panel1.SuspendLayout();
            this.vSplitContainer1.Panel2.SuspendLayout();
            this.vSplitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vGroupBoxMagasins
            // 
            this.vGroupBoxMagasins.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBoxMagasins.Controls.Add(this.vAllMags);
            this.vGroupBoxMagasins.Controls.Add(this.browseMagasins);
            this.vGroupBoxMagasins.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vGroupBoxMagasins.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vGroupBoxMagasins.Location = new System.Drawing.Point(0, 0);
            this.vGroupBoxMagasins.Name = "vGroupBoxMagasins";
            this.vGroupBoxMagasins.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vGroupBoxMagasins.Size = new System.Drawing.Size(352, 726);
            this.vGroupBoxMagasins.TabIndex = 8;
            this.vGroupBoxMagasins.TabStop = false;
            this.vGroupBoxMagasins.Text = "Magasins exposés";
            // 
            // vAllMags
            // 
            this.vAllMags.AutoSize = true;
            this.vAllMags.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vAllMags.ImageFromIconPack = null;
            this.vAllMags.Location = new System.Drawing.Point(9, 21);
            this.vAllMags.Name = "vAllMags";
            this.vAllMags.Size = new System.Drawing.Size(150, 17);
            this.vAllMags.TabIndex = 3;
            this.vAllMags.Text = "Exposer tous les magasins";
            this.vAllMags.UseVisualStyleBackColor = false;
            this.vAllMags.CheckedChanged += new System.EventHandler(this.vAllMags_CheckedChanged);
            // 
            // browseMagasins
            // 
            this.browseMagasins.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.browseMagasins.BackColor = System.Drawing.SystemColors.Control;
            this.browseMagasins.LiaisonFiltre = null;
            this.browseMagasins.Location = new System.Drawing.Point(9, 41);
            this.browseMagasins.Margin = new System.Windows.Forms.Padding(4);
            this.browseMagasins.Name = "browseMagasins";
            this.browseMagasins.Size = new System.Drawing.Size(334, 675);
            this.browseMagasins.TabIndex = 2;
            // 
            // vGroupBox2
            // 
            this.vGroupBox2.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox2.Controls.Add(this.vCheckFiltre);
            this.vGroupBox2.Controls.Add(this.filtreBouton1);
            this.vGroupBox2.Controls.Add(this.vCheckBoxUseSite);
            this.vGroupBox2.Controls.Add(this.vCBOnlyPublicated);
            this.vGroupBox2.Controls.Add(this.avRechFileSiteInternet);
            this.vGroupBox2.Controls.Add(this.vLabel2);
            this.vGroupBox2.Controls.Add(this.avMagReference);
            this.vGroupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vGroupBox2.Location = new System.Drawing.Point(3, 3);
            this.vGroupBox2.Name = "vGroupBox2";
            this.vGroupBox2.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vGroupBox2.Size = new System.Drawing.Size(360, 199);
            this.vGroupBox2.TabIndex = 9;
            this.vGroupBox2.TabStop = false;
            this.vGroupBox2.Text = "Configuration des données";
            // 
            // vCheckFiltre
            // 
            this.vCheckFiltre.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckFiltre.ImageFromIconPack = null;
            this.vCheckFiltre.Location = new System.Drawing.Point(11, 154);
            this.vCheckFiltre.Name = "vCheckFiltre";
            this.vCheckFiltre.Size = new System.Drawing.Size(203, 33);
            this.vCheckFiltre.TabIndex = 23;
            this.vCheckFiltre.Text = "Sinon, utiliser le filtrage suivant :";
            this.vCheckFiltre.UseVisualStyleBackColor = false;
            this.vCheckFiltre.CheckedChanged += new System.EventHandler(this.vCheckFiltre_CheckedChanged);
            // 
            // filtreBouton1
            // 
            this.filtreBouton1.BackColor = System.Drawing.SystemColors.Control;
            this.filtreBouton1.ButtonType = ExtractionWindow.FiltreBouton.FilterButtonType.Standard;
            this.filtreBouton1.FilterComponent = this.frontEndFilterComponent1;
            this.filtreBouton1.Location = new System.Drawing.Point(221, 154);
            this.filtreBouton1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.filtreBouton1.Name = "filtreBouton1";
            this.filtreBouton1.Size = new System.Drawing.Size(130, 33);
            this.filtreBouton1.TabIndex = 21;
            this.frontEndFilterComponent1.ActifDynamique = false;
            this.frontEndFilterComponent1.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.No_Qurantine;
            this.frontEndFilterComponent1.Name_OwnedFilter = "";
            this.frontEndFilterComponent1.No_OwnedFilter = "";
            this.frontEndFilterComponent1.RestrictQuarantines = true;
            this.frontEndFilterComponent1.XMLFilter = "<?xml version=\"1.0\" encoding=\"utf-16\"?><filters quarantine=\"Yes\" />";
            // 
            // vCheckBoxUseSite
            // 
            this.vCheckBoxUseSite.AutoSize = true;
            this.vCheckBoxUseSite.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxUseSite.ImageFromIconPack = null;
            this.vCheckBoxUseSite.Location = new System.Drawing.Point(11, 79);
            this.vCheckBoxUseSite.Name = "vCheckBoxUseSite";
            this.vCheckBoxUseSite.Size = new System.Drawing.Size(211, 17);
            this.vCheckBoxUseSite.TabIndex = 8;
            this.vCheckBoxUseSite.Text = "Utiliser les descriptions du site Internet :";
            this.vCheckBoxUseSite.UseVisualStyleBackColor = false;
            this.vCheckBoxUseSite.CheckedChanged += new System.EventHandler(this.vCheckBoxUseSite_CheckedChanged);
            // 
            // vCBOnlyPublicated
            // 
            this.vCBOnlyPublicated.AutoSize = true;
            this.vCBOnlyPublicated.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCBOnlyPublicated.ImageFromIconPack = null;
            this.vCBOnlyPublicated.Location = new System.Drawing.Point(11, 131);
            this.vCBOnlyPublicated.Name = "vCBOnlyPublicated";
            this.vCBOnlyPublicated.Size = new System.Drawing.Size(265, 17);
            this.vCBOnlyPublicated.TabIndex = 4;
            this.vCBOnlyPublicated.Text = "Exposer uniquement les produits publiés sur ce site";
            this.vCBOnlyPublicated.UseVisualStyleBackColor = false;
            this.vCBOnlyPublicated.CheckedChanged += new System.EventHandler(this.vCBOnlyPublicated_CheckedChanged);
            // 
            // avRechFileSiteInternet
            // 
            this.avRechFileSiteInternet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.avRechFileSiteInternet.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFileSiteInternet.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFileSiteInternet.IgnoreRef = "";
            this.avRechFileSiteInternet.Location = new System.Drawing.Point(11, 100);
            this.avRechFileSiteInternet.MaxLength = 0;
            this.avRechFileSiteInternet.Name = "avRechFileSiteInternet";
            this.avRechFileSiteInternet.Size = new System.Drawing.Size(340, 23);
            this.avRechFileSiteInternet.TabIndex = 6;
            this.avRechFileSiteInternet.TableToUse = AvTextBox.AvRechFile.table.site_internet;
            // 
            // vLabel2
            // 
            this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel2.Location = new System.Drawing.Point(8, 17);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(343, 21);
            this.vLabel2.TabIndex = 5;
            this.vLabel2.Text = "Magasin de référence (prix, stocks immédiats, ...) :";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // avMagReference
            // 
            this.avMagReference.BackColor = System.Drawing.SystemColors.Control;
            this.avMagReference.FormSize = new System.Drawing.Size(0, 0);
            this.avMagReference.IgnoreRef = "";
            this.avMagReference.Location = new System.Drawing.Point(11, 41);
            this.avMagReference.MaxLength = 0;
            this.avMagReference.Name = "avMagReference";
            this.avMagReference.Size = new System.Drawing.Size(340, 23);
            this.avMagReference.TabIndex = 4;
            this.avMagReference.TableToUse = AvTextBox.AvRechFile.table.magasin;
            // 
            // groupBoxWebConnectOnly
            // 
            this.groupBoxWebConnectOnly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxWebConnectOnly.BackColor = System.Drawing.SystemColors.Control;
            this.groupBoxWebConnectOnly.Controls.Add(this.vStokMin);
            this.groupBoxWebConnectOnly.Controls.Add(this.vLabel8);
            this.groupBoxWebConnectOnly.Controls.Add(this.vLabel7);
            this.groupBoxWebConnectOnly.Controls.Add(this.vClientMail);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckEVente);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxImportVenteEnGros);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxExportPA);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxImportVentes);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxExportResa);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxImportResa);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxImportTransfert);
            this.groupBoxWebConnectOnly.Controls.Add(this.vTextBoxCodeVendeur);
            this.groupBoxWebConnectOnly.Controls.Add(this.vTextBoxCodeCaisse);
            this.groupBoxWebConnectOnly.Controls.Add(this.vLabel6);
            this.groupBoxWebConnectOnly.Controls.Add(this.vLabel5);
            this.groupBoxWebConnectOnly.Controls.Add(this.vLabel4);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxChangeClients);
            this.groupBoxWebConnectOnly.Controls.Add(this.vLabel1);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxExportBons);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxImportBons);
            this.groupBoxWebConnectOnly.Controls.Add(this.textBoxPrefix);
            this.groupBoxWebConnectOnly.Controls.Add(this.vLabel3);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxExportClients);
            this.groupBoxWebConnectOnly.Controls.Add(this.vCheckBoxImportClients);
            this.groupBoxWebConnectOnly.Location = new System.Drawing.Point(3, 208);
            this.groupBoxWebConnectOnly.Name = "groupBoxWebConnectOnly";
            this.groupBoxWebConnectOnly.Size = new System.Drawing.Size(360, 521);
            this.groupBoxWebConnectOnly.TabIndex = 10;
            this.groupBoxWebConnectOnly.TabStop = false;
            // 
            // vLabel8
            // 
            this.vLabel8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel8.Location = new System.Drawing.Point(40, 359);
            this.vLabel8.Name = "vLabel8";
            this.vLabel8.Size = new System.Drawing.Size(116, 28);
            this.vLabel8.TabIndex = 22;
            this.vLabel8.Text = "Stock minimum pour vendre une taille";
            this.vLabel8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel7
            // 
            this.vLabel7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel7.Location = new System.Drawing.Point(8, 329);
            this.vLabel7.Name = "vLabel7";
            this.vLabel7.Size = new System.Drawing.Size(298, 20);
            this.vLabel7.TabIndex = 21;
            this.vLabel7.Text = "---- Lors de l\'exportation du stock :";
            this.vLabel7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vClientMail
            // 
            this.vClientMail.AutoSize = true;
            this.vClientMail.Enabled = false;
            this.vClientMail.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vClientMail.ImageFromIconPack = null;
            this.vClientMail.Location = new System.Drawing.Point(182, 84);
            this.vClientMail.Name = "vClientMail";
            this.vClientMail.Size = new System.Drawing.Size(152, 17);
            this.vClientMail.TabIndex = 20;
            this.vClientMail.Text = "Que les clients avec e-mail";
            this.vClientMail.UseVisualStyleBackColor = false;
            // 
            // vCheckEVente
            // 
            this.vCheckEVente.AutoSize = true;
            this.vCheckEVente.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckEVente.ImageFromIconPack = null;
            this.vCheckEVente.Location = new System.Drawing.Point(182, 199);
            this.vCheckEVente.Name = "vCheckEVente";
            this.vCheckEVente.Size = new System.Drawing.Size(96, 17);
            this.vCheckEVente.TabIndex = 19;
            this.vCheckEVente.Text = "Exports ventes";
            this.vCheckEVente.UseVisualStyleBackColor = false;
            // 
            // vCheckBoxImportVenteEnGros
            // 
            this.vCheckBoxImportVenteEnGros.AutoSize = true;
            this.vCheckBoxImportVenteEnGros.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxImportVenteEnGros.ImageFromIconPack = null;
            this.vCheckBoxImportVenteEnGros.Location = new System.Drawing.Point(21, 176);
            this.vCheckBoxImportVenteEnGros.Name = "vCheckBoxImportVenteEnGros";
            this.vCheckBoxImportVenteEnGros.Size = new System.Drawing.Size(133, 17);
            this.vCheckBoxImportVenteEnGros.TabIndex = 18;
            this.vCheckBoxImportVenteEnGros.Text = "Imports ventes en gros";
            this.vCheckBoxImportVenteEnGros.UseVisualStyleBackColor = false;
            // 
            // vCheckBoxExportPA
            // 
            this.vCheckBoxExportPA.AutoSize = true;
            this.vCheckBoxExportPA.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxExportPA.ImageFromIconPack = null;
            this.vCheckBoxExportPA.Location = new System.Drawing.Point(182, 153);
            this.vCheckBoxExportPA.Name = "vCheckBoxExportPA";
            this.vCheckBoxExportPA.Size = new System.Drawing.Size(98, 17);
            this.vCheckBoxExportPA.TabIndex = 17;
            this.vCheckBoxExportPA.Text = "Exports des PA";
            this.vCheckBoxExportPA.UseVisualStyleBackColor = false;
            // 
            // vCheckBoxImportVentes
            // 
            this.vCheckBoxImportVentes.AutoSize = true;
            this.vCheckBoxImportVentes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxImportVentes.ImageFromIconPack = null;
            this.vCheckBoxImportVentes.Location = new System.Drawing.Point(182, 107);
            this.vCheckBoxImportVentes.Name = "vCheckBoxImportVentes";
            this.vCheckBoxImportVentes.Size = new System.Drawing.Size(95, 17);
            this.vCheckBoxImportVentes.TabIndex = 16;
            this.vCheckBoxImportVentes.Text = "Imports ventes";
            this.vCheckBoxImportVentes.UseVisualStyleBackColor = false;
            // 
            // vCheckBoxExportResa
            // 
            this.vCheckBoxExportResa.AutoSize = true;
            this.vCheckBoxExportResa.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxExportResa.ImageFromIconPack = null;
            this.vCheckBoxExportResa.Location = new System.Drawing.Point(182, 176);
            this.vCheckBoxExportResa.Name = "vCheckBoxExportResa";
            this.vCheckBoxExportResa.Size = new System.Drawing.Size(121, 17);
            this.vCheckBoxExportResa.TabIndex = 10;
            this.vCheckBoxExportResa.Text = "Exports réservations";
            this.vCheckBoxExportResa.UseVisualStyleBackColor = false;
            // 
            // vCheckBoxImportResa
            // 
            this.vCheckBoxImportResa.AutoSize = true;
            this.vCheckBoxImportResa.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxImportResa.ImageFromIconPack = null;
            this.vCheckBoxImportResa.Location = new System.Drawing.Point(21, 153);
            this.vCheckBoxImportResa.Name = "vCheckBoxImportResa";
            this.vCheckBoxImportResa.Size = new System.Drawing.Size(120, 17);
            this.vCheckBoxImportResa.TabIndex = 9;
            this.vCheckBoxImportResa.Text = "Imports réservations";
            this.vCheckBoxImportResa.UseVisualStyleBackColor = false;
            // 
            // vCheckBoxImportTransfert
            // 
            this.vCheckBoxImportTransfert.AutoSize = true;
            this.vCheckBoxImportTransfert.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxImportTransfert.ImageFromIconPack = null;
            this.vCheckBoxImportTransfert.Location = new System.Drawing.Point(21, 130);
            this.vCheckBoxImportTransfert.Name = "vCheckBoxImportTransfert";
            this.vCheckBoxImportTransfert.Size = new System.Drawing.Size(106, 17);
            this.vCheckBoxImportTransfert.TabIndex = 8;
            this.vCheckBoxImportTransfert.Text = "Imports transferts";
            this.vCheckBoxImportTransfert.UseVisualStyleBackColor = false;
            // 
            // vTextBoxCodeVendeur
            // 
            this.vTextBoxCodeVendeur.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxCodeVendeur.ForceColor = false;
            this.vTextBoxCodeVendeur.Location = new System.Drawing.Point(179, 296);
            this.vTextBoxCodeVendeur.Name = "vTextBoxCodeVendeur";
            this.vTextBoxCodeVendeur.Size = new System.Drawing.Size(127, 20);
            this.vTextBoxCodeVendeur.SupportTransparency = false;
            this.vTextBoxCodeVendeur.TabIndex = 15;
            this.vTextBoxCodeVendeur.TextInterieur = "";
            // 
            // vTextBoxCodeCaisse
            // 
            this.vTextBoxCodeCaisse.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxCodeCaisse.ForceColor = false;
            this.vTextBoxCodeCaisse.Location = new System.Drawing.Point(179, 272);
            this.vTextBoxCodeCaisse.Name = "vTextBoxCodeCaisse";
            this.vTextBoxCodeCaisse.Size = new System.Drawing.Size(127, 20);
            this.vTextBoxCodeCaisse.SupportTransparency = false;
            this.vTextBoxCodeCaisse.TabIndex = 13;
            this.vTextBoxCodeCaisse.TextInterieur = "";
            // 
            // vLabel6
            // 
            this.vLabel6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel6.Location = new System.Drawing.Point(37, 297);
            this.vLabel6.Name = "vLabel6";
            this.vLabel6.Size = new System.Drawing.Size(136, 17);
            this.vLabel6.TabIndex = 14;
            this.vLabel6.Text = "Code vendeur par défaut :";
            this.vLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel5
            // 
            this.vLabel5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel5.Location = new System.Drawing.Point(8, 245);
            this.vLabel5.Name = "vLabel5";
            this.vLabel5.Size = new System.Drawing.Size(298, 19);
            this.vLabel5.TabIndex = 11;
            this.vLabel5.Text = "---- Lors de l\'importation des ventes :";
            this.vLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel4
            // 
            this.vLabel4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel4.Location = new System.Drawing.Point(37, 273);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new System.Drawing.Size(127, 17);
            this.vLabel4.TabIndex = 12;
            this.vLabel4.Text = "Code caisse par défaut :";
            this.vLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vCheckBoxChangeClients
            // 
            this.vCheckBoxChangeClients.AutoSize = true;
            this.vCheckBoxChangeClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxChangeClients.ImageFromIconPack = null;
            this.vCheckBoxChangeClients.Location = new System.Drawing.Point(21, 84);
            this.vCheckBoxChangeClients.Name = "vCheckBoxChangeClients";
            this.vCheckBoxChangeClients.Size = new System.Drawing.Size(135, 17);
            this.vCheckBoxChangeClients.TabIndex = 5;
            this.vCheckBoxChangeClients.Text = "Modif. clients existants ";
            this.vCheckBoxChangeClients.UseVisualStyleBackColor = false;
            // 
            // vLabel1
            // 
            this.vLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel1.Location = new System.Drawing.Point(8, 41);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(57, 17);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "Autoriser :";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vCheckBoxExportBons
            // 
            this.vCheckBoxExportBons.AutoSize = true;
            this.vCheckBoxExportBons.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxExportBons.ImageFromIconPack = null;
            this.vCheckBoxExportBons.Location = new System.Drawing.Point(182, 130);
            this.vCheckBoxExportBons.Name = "vCheckBoxExportBons";
            this.vCheckBoxExportBons.Size = new System.Drawing.Size(87, 17);
            this.vCheckBoxExportBons.TabIndex = 7;
            this.vCheckBoxExportBons.Text = "Exports bons";
            this.vCheckBoxExportBons.UseVisualStyleBackColor = false;
            // 
            // vCheckBoxImportBons
            // 
            this.vCheckBoxImportBons.AutoSize = true;
            this.vCheckBoxImportBons.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxImportBons.ImageFromIconPack = null;
            this.vCheckBoxImportBons.Location = new System.Drawing.Point(21, 107);
            this.vCheckBoxImportBons.Name = "vCheckBoxImportBons";
            this.vCheckBoxImportBons.Size = new System.Drawing.Size(86, 17);
            this.vCheckBoxImportBons.TabIndex = 6;
            this.vCheckBoxImportBons.Text = "Imports bons";
            this.vCheckBoxImportBons.UseVisualStyleBackColor = false;
            // 
            // textBoxPrefix
            // 
            this.textBoxPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPrefix.ForceColor = false;
            this.textBoxPrefix.Location = new System.Drawing.Point(179, 15);
            this.textBoxPrefix.Name = "textBoxPrefix";
            this.textBoxPrefix.Size = new System.Drawing.Size(175, 20);
            this.textBoxPrefix.SupportTransparency = false;
            this.textBoxPrefix.TabIndex = 1;
            this.textBoxPrefix.TextInterieur = "";
            // 
            // vLabel3
            // 
            this.vLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel3.Location = new System.Drawing.Point(8, 16);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(165, 17);
            this.vLabel3.TabIndex = 0;
            this.vLabel3.Text = "Préfixe des références externes :";
            this.vLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vCheckBoxExportClients
            // 
            this.vCheckBoxExportClients.AutoSize = true;
            this.vCheckBoxExportClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxExportClients.ImageFromIconPack = null;
            this.vCheckBoxExportClients.Location = new System.Drawing.Point(182, 61);
            this.vCheckBoxExportClients.Name = "vCheckBoxExportClients";
            this.vCheckBoxExportClients.Size = new System.Drawing.Size(94, 17);
            this.vCheckBoxExportClients.TabIndex = 4;
            this.vCheckBoxExportClients.Text = "Exports clients";
            this.vCheckBoxExportClients.UseVisualStyleBackColor = false;
            this.vCheckBoxExportClients.CheckedChanged += new System.EventHandler(this.vCheckBoxExportClients_CheckedChanged);
            // 
            // vCheckBoxImportClients
            // 
            this.vCheckBoxImportClients.AutoSize = true;
            this.vCheckBoxImportClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxImportClients.ImageFromIconPack = null;
            this.vCheckBoxImportClients.Location = new System.Drawing.Point(21, 61);
            this.vCheckBoxImportClients.Name = "vCheckBoxImportClients";
            this.vCheckBoxImportClients.Size = new System.Drawing.Size(93, 17);
            this.vCheckBoxImportClients.TabIndex = 3;
            this.vCheckBoxImportClients.Text = "Imports clients";
            this.vCheckBoxImportClients.UseVisualStyleBackColor = false;
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vAllMagClient);
            this.vGroupBox1.Controls.Add(this.browseMagasinsClient);
            this.vGroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vGroupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vGroupBox1.Location = new System.Drawing.Point(0, 0);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vGroupBox1.Size = new System.Drawing.Size(348, 726);
            this.vGroupBox1.TabIndex = 11;
            this.vGroupBox1.TabStop = false;
            this.vGroupBox1.Text = "Magasins autorisés pour les clients";
            // 
            // vAllMagClient
            // 
            this.vAllMagClient.AutoSize = true;
            this.vAllMagClient.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vAllMagClient.ImageFromIconPack = null;
            this.vAllMagClient.Location = new System.Drawing.Point(9, 21);
            this.vAllMagClient.Name = "vAllMagClient";
            this.vAllMagClient.Size = new System.Drawing.Size(113, 17);
            this.vAllMagClient.TabIndex = 3;
            this.vAllMagClient.Text = "Tous les magasins";
            this.vAllMagClient.UseVisualStyleBackColor = false;
            this.vAllMagClient.CheckedChanged += new System.EventHandler(this.vAllMagClient_CheckedChanged);
            // 
            // browseMagasinsClient
            // 
            this.browseMagasinsClient.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.browseMagasinsClient.BackColor = System.Drawing.SystemColors.Control;
            this.browseMagasinsClient.LiaisonFiltre = null;
            this.browseMagasinsClient.Location = new System.Drawing.Point(9, 41);
            this.browseMagasinsClient.Margin = new System.Windows.Forms.Padding(4);
            this.browseMagasinsClient.Name = "browseMagasinsClient";
            this.browseMagasinsClient.Size = new System.Drawing.Size(330, 675);
            this.browseMagasinsClient.TabIndex = 2;
            // 
            // vSplitContainer1
            // 
            this.vSplitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vSplitContainer1.Location = new System.Drawing.Point(369, 3);
            this.vSplitContainer1.Name = "vSplitContainer1";
            // 
            // vSplitContainer1.Panel1
            // 
            this.vSplitContainer1.Panel1.Controls.Add(this.vGroupBoxMagasins);
            // 
            // vSplitContainer1.Panel2
            // 
            this.vSplitContainer1.Panel2.Controls.Add(this.vGroupBox1);
            this.vSplitContainer1.Size = new System.Drawing.Size(704, 726);
            this.vSplitContainer1.SplitterDistance = 352;
            this.vSplitContainer1.TabIndex = 20;
            this.vSplitContainer1.TabStop = false;
            // 
            // vStokMin
            // 
            this.vStokMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vStokMin.BackColor = System.Drawing.SystemColors.Window;
            this.vStokMin.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vStokMin.Location = new System.Drawing.Point(179, 363);
            this.vStokMin.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.vStokMin.Name = "vStokMin";
            this.vStokMin.Size = new System.Drawing.Size(127, 20);
            this.vStokMin.TabIndex = 23;
            // 
            // WebConnect
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.vSplitContainer1);
            this.Controls.Add(this.groupBoxWebConnectOnly);
            this.Controls.Add(this.vGroupBox2);
            this.Name = "WebConnect";
            this.Size = new System.Drawing.Size(1076, 732);
            this.vGroupBoxMagasins.ResumeLayout(false);
            this.vGroupBoxMagasins.PerformLayout();
            this.vGroupBox2.ResumeLayout(false);
            this.vGroupBox2.PerformLayout();
            this.groupBoxWebConnectOnly.ResumeLayout(false);
            this.groupBoxWebConnectOnly.PerformLayout();
            this.vGroupBox1.ResumeLayout(false);
            this.vGroupBox1.PerformLayout();
            this.vSplitContainer1.Panel1.ResumeLayout(false);
            this.vSplitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).EndInit();
            this.vSplitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ZalvarenControl.VGroupBox vGroupBoxMagasins;
        private AvControl.AvMultiMag browseMagasins;
        private ZalvarenControl.VGroupBox vGroupBox2;
        private ZalvarenControl.VCheckBox vAllMags;
        private AvTextBox.AvRechFile avMagReference;
        private ZalvarenControl.VLabel vLabel2;
        private AvTextBox.AvRechFile avRechFileSiteInternet;
        private ZalvarenControl.VCheckBox vCBOnlyPublicated;
        private ZalvarenControl.VGroupBox groupBoxWebConnectOnly;
        private ZalvarenControl.VTextBox textBoxPrefix;
        private ZalvarenControl.VLabel vLabel3;
        private ZalvarenControl.VCheckBox vCheckBoxExportClients;
        private ZalvarenControl.VCheckBox vCheckBoxImportClients;
        private ZalvarenControl.VCheckBox vCheckBoxUseSite;
        private ZalvarenControl.VTextBox vTextBoxCodeVendeur;
        private ZalvarenControl.VTextBox vTextBoxCodeCaisse;
        private ZalvarenControl.VLabel vLabel6;
        private ZalvarenControl.VLabel vLabel5;
        private ZalvarenControl.VLabel vLabel4;
        private ZalvarenControl.VCheckBox vCheckBoxChangeClients;
        private ZalvarenControl.VLabel vLabel1;
        private ZalvarenControl.VCheckBox vCheckBoxExportBons;
        private ZalvarenControl.VCheckBox vCheckBoxImportBons;
        private ZalvarenControl.VCheckBox vCheckBoxImportTransfert;
        private ZalvarenControl.VCheckBox vCheckBoxExportResa;
        private ZalvarenControl.VCheckBox vCheckBoxImportResa;
        private ZalvarenControl.VCheckBox vCheckBoxImportVentes;
        private ZalvarenControl.VCheckBox vCheckBoxExportPA;
        private ZalvarenControl.VCheckBox vCheckBoxImportVenteEnGros;
        private ZalvarenControl.VCheckBox vCheckEVente;
        private ZalvarenControl.VGroupBox vGroupBox1;
        private ZalvarenControl.VCheckBox vAllMagClient;
        private AvControl.AvMultiMag browseMagasinsClient;
        private ZalvarenControl.VSplitContainer vSplitContainer1;
        private ZalvarenControl.VCheckBox vClientMail;
        private ExtractionWindow.FiltreBouton filtreBouton1;
        private ExtractionWindow.FrontEndFilterComponent frontEndFilterComponent1;
        private ZalvarenControl.VCheckBox vCheckFiltre;
        private ZalvarenControl.VLabel vLabel8;
        private ZalvarenControl.VLabel vLabel7;
        private ZalvarenControl.VNumericUpDown vStokMin;

    }
}
