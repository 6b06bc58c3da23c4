/*
 * Binds one MetaComportement settings object to this panel's controls and back again. LoadOptions
 * reads the object stored under "cfg.MetaComportement" and fills the controls from it, but only
 * when the store browser raises BrowseGenerated, so the panel is filled once that browser has been
 * built. SaveOptions first validates the prefix, the cashier and classification lookups and the
 * store selection. Only when all of them pass does it build a new object from the controls and add
 * it under the same key. InitializeComponent creates and lays out the controls.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AvControl;
using AvForm;
using AvTextBox;
using Filters;
using static norroZo.MetaCentral;
using RepCommon;
using ZalvarenControl;

namespace Parametrage.AppAccess.Configurations
{
    /// <summary>
    /// A configuration panel implementing IAppConfigControl that moves one MetaComportement between
    /// a dictionary of IAppConfig entries and its check boxes, text boxes, lookup controls and
    /// store browser. The controls are fields shared by LoadOptions and SaveOptions, so the
    /// constructor must have run InitializeComponent before either is called. LoadOptions only
    /// subscribes to the browser's BrowseGenerated event, so the controls change when that event
    /// fires, not when LoadOptions returns. SaveOptions reads the same controls back and writes
    /// under the key that LoadOptions reads, so a saved object can be loaded into the panel again.
    /// </summary>
    public class Meta : VUserControl, IAppConfigControl
    {
        private System.ComponentModel.IContainer components;
        private VGroupBox vGroupBox1;
        /// <summary>
        /// Carries the store code list both ways: LoadListCodeMags fills it, GetListCodeMags reads
        /// it, and its BrowseGenerated event is what triggers the filling in LoadOptions.
        /// </summary>
        private AvMultiMag browseMagasins;
        private VLabel vLabel1;
        private VLabel vLabel2;
        /// <summary>
        /// Cashier lookup on the Caissier table; its NextGenChoix is the value stored as NoCaisse,
        /// and its CheckMustExist result gates saving.
        /// </summary>
        private AvRechFile avCaissier;
        /// <summary>
        /// Same pattern as avCaissier for the Classification table, carrying NoClassification.
        /// </summary>
        private AvRechFile avClassification;
        private VCheckBox vCat1;
        private VGroupBox vGroupBox2;
        private VCheckBox vNiv4;
        private VCheckBox vNiv3;
        private VCheckBox vNiv2;
        private VCheckBox vNiv1;
        private VCheckBox vCat4;
        private VCheckBox vCat3;
        private VCheckBox vCat2;
        private VLabel vLabel3;
        /// <summary>
        /// Starts as "+" and must hold exactly one character for SaveOptions to succeed.
        /// </summary>
        private VTextBox vPrefix;
        private VCheckBox vsynall;
        private VCheckBox vClassif;
        private VLabel vLabel4;
        /// <summary>
        /// Edits PrefixClient; starts as "meta" and, unlike vPrefix, is saved without any length
        /// check.
        /// </summary>
        private VTextBox vPrixClient;
        private VLabel vLabel5;
        /// <summary>
        /// Edits CodeMagasinCLient; starts blank and is saved exactly as typed.
        /// </summary>
        private VTextBox vMagclient;
        private VCheckBox vClient;
        private VCheckBox vmodele;
        private VCheckBox vclientmeta;
        private VCheckBox vclientlocal;
        private VCheckBox vAllMag;
        private VCheckBox vCptP;
        private VCheckBox vCheckStock;

        public Meta()
        {
            // Creates every control before the instance is returned, so browseMagasins exists when
            // LoadOptions subscribes to it.
            InitializeComponent();
        }

        public void LoadOptions(Dictionary<string, IAppConfig> options)
        {
            // Captured by the handler below, so store codes are loaded only on the first
            // BrowseGenerated; later raises still rewrite every other control from the same
            // object.
            bool load = true;
            // With no entry, the controls keep their defaults: Niveau 1 and 2 are checked, the
            // prefix is "+" and the client prefix is "meta".
            if (!options.ContainsKey("cfg.MetaComportement"))
                return;

            // The as cast yields null when the stored entry is some other IAppConfig type.
            MetaComportement metaComportement = options["cfg.MetaComportement"] as MetaComportement;
            // Filling is deferred to this event instead of being done now, and the handler is
            // never detached, so it runs on every regeneration of the browser.
            this.browseMagasins.BrowseGenerated += delegate
            {
                // Example: on the first BrowseGenerated, load is true and the stored codes go into
                // the browser; on a second raise load is false, so the browser keeps the user's
                // current selection while the flags and texts below are reset to the stored
                // values.
                if (load && metaComportement != null)
                    this.browseMagasins.LoadListCodeMags(metaComportement.Magasins, false);
                this.vCat1.Checked = metaComportement.TestCat1;
                this.vCat2.Checked = metaComportement.TestCat2;
                this.vCat3.Checked = metaComportement.TestCat3;
                this.vCat4.Checked = metaComportement.TestCat4;
                this.vNiv1.Checked = metaComportement.TestNiv1;
                this.vNiv2.Checked = metaComportement.TestNiv2;
                this.vNiv3.Checked = metaComportement.TestNiv3;
                this.vNiv4.Checked = metaComportement.TestNiv4;
                this.vClassif.Checked = metaComportement.Testclassif;

                // NextGenChoix is read back in SaveOptions, so the chosen cashier and
                // classification round-trip unchanged.
                this.avCaissier.NextGenChoix = metaComportement.NoCaisse;
                this.avClassification.NextGenChoix = metaComportement.NoClassification;
                // A stored prefix is shown as is; one such as "++" loads without complaint but
                // makes SaveOptions fail until it is cut to one character.
                this.vPrefix.Text            = metaComportement.Prefix;
                this.vsynall.Checked         = metaComportement.SyncroAll;
                this.vCptP.Checked           = metaComportement.SyncroCompeurPassage;
                this.vclientlocal.Checked    = metaComportement.SyncroClientLocal;
                this.vclientmeta.Checked     = metaComportement.SyncroClientMeta;
                this.vmodele.Checked         = metaComportement.SyncroModele;
                this.vPrixClient.Text        = metaComportement.PrefixClient;
                this.vMagclient.Text         = metaComportement.CodeMagasinCLient;
                this.vClient.Checked         = metaComportement.GestionClient;
                this.vAllMag.Checked         = metaComportement.ForceAllMagasin;
                this.vCheckStock.Checked     = metaComportement.ForceControlStock;
                // Cleared only after every assignment, so the store list is skipped on every later
                // raise of the event.
                load = false;
            };
        }

        /// <summary>
        /// Every check runs, even after one has failed, so all invalid controls are flagged in one
        /// pass; on failure it returns false and leaves options untouched.
        /// </summary>
        public bool SaveOptions(Dictionary<string, IAppConfig> options)
        {
            // Set by any failing check below and read once all of them have run.
            bool needStopConfig = false;

            // vPrefix
            if (this.vPrefix.Text.Length != 1)
            {
                // The prefix must be exactly one character: "+" passes, while "" or "++" both fail
                // and get a hot-spot marker on the box.
                new VCtrlHotSpot(this.vPrefix, 150994945);
                needStopConfig = true;
            }

            // avCaissier
            if (!this.avCaissier.CheckMustExist(true))
                needStopConfig = true;

            // avClassification
            if (!this.avClassification.CheckMustExist(true))
                needStopConfig = true;

            // browse magasins
            if (this.browseMagasins.ControlSaisie(true))
            {
                // ControlSaisie reports a problem by returning true, which is the opposite sense
                // of CheckMustExist above.
                needStopConfig = true;
            }

            if (needStopConfig)
            {
                return false;
            }

            // A fresh object is built, so any MetaComportement member not set below keeps its
            // constructor default instead of a previously saved value.
            var metaComportement         = new MetaComportement();
            // AddRange appends the browser's current codes to the list on the freshly constructed
            // object rather than assigning a new list.
            metaComportement.Magasins.AddRange(this.browseMagasins.GetListCodeMags());
            metaComportement.TestCat1        = vCat1.Checked;
            metaComportement.TestCat2        = vCat2.Checked;
            metaComportement.TestCat3        = vCat3.Checked;
            metaComportement.TestCat4        = vCat4.Checked;
            metaComportement.TestNiv1        = vNiv1.Checked;
            metaComportement.TestNiv2        = vNiv2.Checked;
            metaComportement.TestNiv3        = vNiv3.Checked;
            metaComportement.TestNiv4        = vNiv4.Checked;
            metaComportement.Testclassif     = vClassif.Checked;
            // Copies back the lookups' NextGenChoix values that CheckMustExist accepted above, so
            // what is saved is what passed validation.
            metaComportement.NoCaisse        = avCaissier.NextGenChoix;
            metaComportement.NoClassification= avClassification.NextGenChoix;
            metaComportement.Prefix          = vPrefix.Text;
            metaComportement.SyncroAll       = vsynall.Checked;
            metaComportement.SyncroClientLocal = vclientlocal.Checked;
            metaComportement.SyncroClientMeta= vclientmeta.Checked;
            metaComportement.SyncroModele    = vmodele.Checked;
            // Neither this text nor the magasin client text is validated; both are stored exactly
            // as typed, even when blank.
            metaComportement.PrefixClient    = vPrixClient.Text;
            metaComportement.CodeMagasinCLient = vMagclient.Text;
            metaComportement.GestionClient   = vClient.Checked;
            metaComportement.ForceAllMagasin = vAllMag.Checked;
            metaComportement.SyncroCompeurPassage = vCptP.Checked;
            metaComportement.ForceControlStock = vCheckStock.Checked;
            // Dictionary.Add throws if the key is already present, so the caller must pass options
            // without a "cfg.MetaComportement" entry.
            options.Add("cfg.MetaComportement", metaComportement);

            // True tells the caller the new entry was added to options.
            return true;
        }

        /// <summary>
        /// Disposes the designer container only on explicit disposal, then lets the base class
        /// release the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The null check keeps Dispose from failing when no container is set.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // Runs on both paths, including calls where disposing is false.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The store browser fills the bottom-docked group box, and the import-check boxes sit in
        /// the second group box. The layout passes are suspended while the controls are created and
        /// resumed at the end, and the control's Name is set to "MetaCentral".
        /// </summary>
        private void InitializeComponent()
        {
            this.vGroupBox1 = new VGroupBox();
            this.browseMagasins = new AvMultiMag();
            this.vLabel1 = new VLabel();
            this.vLabel2 = new VLabel();
            this.avCaissier = new AvRechFile();
            this.avClassification = new AvRechFile();
            this.vCat1 = new VCheckBox();
            this.vGroupBox2 = new VGroupBox();
            this.vClassif = new VCheckBox();
            this.vNiv4 = new VCheckBox();
            this.vNiv3 = new VCheckBox();
            this.vNiv2 = new VCheckBox();
            this.vNiv1 = new VCheckBox();
            this.vCat4 = new VCheckBox();
            this.vCat3 = new VCheckBox();
            this.vCat2 = new VCheckBox();
            this.vLabel3 = new VLabel();
            this.vPrefix = new VTextBox();
            this.vsynall = new VCheckBox();
            this.vLabel4 = new VLabel();
            this.vPrixClient = new VTextBox();
            this.vLabel5 = new VLabel();
            this.vMagclient = new VTextBox();
            this.vClient = new VCheckBox();
            this.vmodele = new VCheckBox();
            this.vclientmeta = new VCheckBox();
            this.vclientlocal = new VCheckBox();
            this.vAllMag = new VCheckBox();
            this.vCptP = new VCheckBox();
            this.vCheckStock = new VCheckBox();
            this.vGroupBox1.SuspendLayout();
            this.vGroupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.BackColor = SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.browseMagasins);
            this.vGroupBox1.Dock = DockStyle.Bottom;
            this.vGroupBox1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.vGroupBox1.Location = new Point(0, 150);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Padding = new Padding(0, 4, 0, 0);
            this.vGroupBox1.Size = new Size(750, 235);
            this.vGroupBox1.TabIndex = 16;
            this.vGroupBox1.TabStop = false;
            this.vGroupBox1.Text = "Configurer les magasins de cet accès";
            // 
            // browseMagasins
            // 
            this.browseMagasins.BackColor = SystemColors.Control;
            this.browseMagasins.Dock = DockStyle.Fill;
            this.browseMagasins.LiaisonFiltre = null;
            this.browseMagasins.Location = new Point(0, 17);
            this.browseMagasins.Name = "browseMagasins";
            this.browseMagasins.Size = new Size(750, 218);
            this.browseMagasins.TabIndex = 0;
            // 
            // vLabel1
            // 
            this.vLabel1.Location = new Point(3, 0);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new Size(148, 21);
            this.vLabel1.TabIndex = 0;
            this.vLabel1.Text = "Caissier";
            this.vLabel1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // vLabel2
            // 
            this.vLabel2.Location = new Point(3, 29);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new Size(148, 21);
            this.vLabel2.TabIndex = 2;
            this.vLabel2.Text = "Classification par défaut";
            this.vLabel2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // avCaissier
            // 
            this.avCaissier.BackColor = SystemColors.Control;
            this.avCaissier.FormSize = new Size(0, 0);
            this.avCaissier.IgnoreRef = "";
            this.avCaissier.Location = new Point(157, 0);
            this.avCaissier.MaxLength = 0;
            this.avCaissier.Name = "avCaissier";
            this.avCaissier.Size = new Size(135, 21);
            this.avCaissier.TabIndex = 1;
            this.avCaissier.TableToUse = AvRechFile.table.Caissier;
            // 
            // avClassification
            // 
            this.avClassification.BackColor = SystemColors.Control;
            this.avClassification.FormSize = new Size(0, 0);
            this.avClassification.IgnoreRef = "";
            this.avClassification.Location = new Point(157, 29);
            this.avClassification.MaxLength = 0;
            this.avClassification.Name = "avClassification";
            this.avClassification.Size = new Size(135, 21);
            this.avClassification.TabIndex = 3;
            this.avClassification.TableToUse = AvRechFile.table.Classification;
            // 
            // vCat1
            // 
            this.vCat1.AutoSize = true;
            this.vCat1.ImageFromIconPack = null;
            this.vCat1.Location = new Point(18, 19);
            this.vCat1.Name = "vCat1";
            this.vCat1.Size = new Size(80, 17);
            this.vCat1.TabIndex = 0;
            this.vCat1.Text = "Categorie 1";
            this.vCat1.UseVisualStyleBackColor = false;
            // 
            // vGroupBox2
            // 
            this.vGroupBox2.BackColor = SystemColors.Control;
            this.vGroupBox2.Controls.Add(this.vClassif);
            this.vGroupBox2.Controls.Add(this.vNiv4);
            this.vGroupBox2.Controls.Add(this.vNiv3);
            this.vGroupBox2.Controls.Add(this.vNiv2);
            this.vGroupBox2.Controls.Add(this.vNiv1);
            this.vGroupBox2.Controls.Add(this.vCat4);
            this.vGroupBox2.Controls.Add(this.vCat3);
            this.vGroupBox2.Controls.Add(this.vCat2);
            this.vGroupBox2.Controls.Add(this.vCat1);
            this.vGroupBox2.Location = new Point(448, 0);
            this.vGroupBox2.Name = "vGroupBox2";
            this.vGroupBox2.Size = new Size(299, 114);
            this.vGroupBox2.TabIndex = 15;
            this.vGroupBox2.TabStop = false;
            this.vGroupBox2.Text = "Contrôle d'importation de modèle";
            // 
            // vClassif
            // 
            this.vClassif.AutoSize = true;
            this.vClassif.ImageFromIconPack = null;
            this.vClassif.Location = new Point(200, 19);
            this.vClassif.Name = "vClassif";
            this.vClassif.Size = new Size(87, 17);
            this.vClassif.TabIndex = 8;
            this.vClassif.Text = "Classification";
            this.vClassif.UseVisualStyleBackColor = false;
            // 
            // vNiv4
            // 
            this.vNiv4.AutoSize = true;
            this.vNiv4.ImageFromIconPack = null;
            this.vNiv4.Location = new Point(125, 88);
            this.vNiv4.Name = "vNiv4";
            this.vNiv4.Size = new Size(69, 17);
            this.vNiv4.TabIndex = 7;
            this.vNiv4.Text = "Niveau 4";
            this.vNiv4.UseVisualStyleBackColor = false;
            // 
            // vNiv3
            // 
            this.vNiv3.AutoSize = true;
            this.vNiv3.ImageFromIconPack = null;
            this.vNiv3.Location = new Point(125, 65);
            this.vNiv3.Name = "vNiv3";
            this.vNiv3.Size = new Size(69, 17);
            this.vNiv3.TabIndex = 6;
            this.vNiv3.Text = "Niveau 3";
            this.vNiv3.UseVisualStyleBackColor = false;
            // 
            // vNiv2
            // 
            this.vNiv2.AutoSize = true;
            this.vNiv2.Checked = true;
            this.vNiv2.CheckState = CheckState.Checked;
            this.vNiv2.ImageFromIconPack = null;
            this.vNiv2.Location = new Point(125, 42);
            this.vNiv2.Name = "vNiv2";
            this.vNiv2.Size = new Size(69, 17);
            this.vNiv2.TabIndex = 5;
            this.vNiv2.Text = "Niveau 2";
            this.vNiv2.UseVisualStyleBackColor = false;
            // 
            // vNiv1
            // 
            this.vNiv1.AutoSize = true;
            this.vNiv1.Checked = true;
            this.vNiv1.CheckState = CheckState.Checked;
            this.vNiv1.ImageFromIconPack = null;
            this.vNiv1.Location = new Point(125, 19);
            this.vNiv1.Name = "vNiv1";
            this.vNiv1.Size = new Size(69, 17);
            this.vNiv1.TabIndex = 4;
            this.vNiv1.Text = "Niveau 1";
            this.vNiv1.UseVisualStyleBackColor = false;
            // 
            // vCat4
            // 
            this.vCat4.AutoSize = true;
            this.vCat4.ImageFromIconPack = null;
            this.vCat4.Location = new Point(18, 89);
            this.vCat4.Name = "vCat4";
            this.vCat4.Size = new Size(80, 17);
            this.vCat4.TabIndex = 3;
            this.vCat4.Text = "Categorie 4";
            this.vCat4.UseVisualStyleBackColor = false;
            // 
            // vCat3
            // 
            this.vCat3.AutoSize = true;
            this.vCat3.ImageFromIconPack = null;
            this.vCat3.Location = new Point(18, 65);
            this.vCat3.Name = "vCat3";
            this.vCat3.Size = new Size(80, 17);
            this.vCat3.TabIndex = 2;
            this.vCat3.Text = "Categorie 3";
            this.vCat3.UseVisualStyleBackColor = false;
            // 
            // vCat2
            // 
            this.vCat2.AutoSize = true;
            this.vCat2.ImageFromIconPack = null;
            this.vCat2.Location = new Point(18, 42);
            this.vCat2.Name = "vCat2";
            this.vCat2.Size = new Size(80, 17);
            this.vCat2.TabIndex = 1;
            this.vCat2.Text = "Categorie 2";
            this.vCat2.UseVisualStyleBackColor = false;
            // 
            // vLabel3
            // 
            this.vLabel3.Location = new Point(327, -1);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new Size(63, 20);
            this.vLabel3.TabIndex = 4;
            this.vLabel3.Text = "préfix";
            this.vLabel3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // vPrefix
            // 
            this.vPrefix.ForceColor = false;
            this.vPrefix.Location = new Point(408, 0);
            this.vPrefix.Name = "vPrefix";
            this.vPrefix.Size = new Size(34, 20);
            this.vPrefix.SupportTransparency = false;
            this.vPrefix.TabIndex = 5;
            this.vPrefix.Text = "+";
            this.vPrefix.TextInterieur = "";
            // 
            // vsynall
            // 
            this.vsynall.AutoSize = true;
            this.vsynall.ImageFromIconPack = null;
            this.vsynall.Location = new Point(6, 79);
            this.vsynall.Name = "vsynall";
            this.vsynall.Size = new Size(145, 17);
            this.vsynall.TabIndex = 11;
            this.vsynall.Text = "Synchronisation structure";
            this.vsynall.UseVisualStyleBackColor = false;
            // 
            // vLabel4
            // 
            this.vLabel4.Location = new Point(327, 26);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new Size(63, 20);
            this.vLabel4.TabIndex = 6;
            this.vLabel4.Text = "préfix client";
            this.vLabel4.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // vPrixClient
            // 
            this.vPrixClient.ForceColor = false;
            this.vPrixClient.Location = new Point(408, 26);
            this.vPrixClient.Name = "vPrixClient";
            this.vPrixClient.Size = new Size(34, 20);
            this.vPrixClient.SupportTransparency = false;
            this.vPrixClient.TabIndex = 7;
            this.vPrixClient.Text = "meta";
            this.vPrixClient.TextInterieur = "";
            // 
            // vLabel5
            // 
            this.vLabel5.Location = new Point(327, 54);
            this.vLabel5.Name = "vLabel5";
            this.vLabel5.Size = new Size(75, 20);
            this.vLabel5.TabIndex = 8;
            this.vLabel5.Text = "magasin client ";
            this.vLabel5.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // vMagclient
            // 
            this.vMagclient.ForceColor = false;
            this.vMagclient.Location = new Point(408, 54);
            this.vMagclient.Name = "vMagclient";
            this.vMagclient.Size = new Size(34, 20);
            this.vMagclient.SupportTransparency = false;
            this.vMagclient.TabIndex = 9;
            this.vMagclient.TextInterieur = "";
            // 
            // vClient
            // 
            this.vClient.AutoSize = true;
            this.vClient.ImageFromIconPack = null;
            this.vClient.Location = new Point(157, 56);
            this.vClient.Name = "vClient";
            this.vClient.Size = new Size(91, 17);
            this.vClient.TabIndex = 10;
            this.vClient.Text = "Gestion Client";
            this.vClient.UseVisualStyleBackColor = false;
            // 
            // vmodele
            // 
            this.vmodele.AutoSize = true;
            this.vmodele.ImageFromIconPack = null;
            this.vmodele.Location = new Point(6, 97);
            this.vmodele.Name = "vmodele";
            this.vmodele.Size = new Size(138, 17);
            this.vmodele.TabIndex = 13;
            this.vmodele.Text = "Synchronisation modèle";
            this.vmodele.UseVisualStyleBackColor = false;
            // 
            // vclientmeta
            // 
            this.vclientmeta.AutoSize = true;
            this.vclientmeta.ImageFromIconPack = null;
            this.vclientmeta.Location = new Point(157, 79);
            this.vclientmeta.Name = "vclientmeta";
            this.vclientmeta.Size = new Size(155, 17);
            this.vclientmeta.TabIndex = 12;
            this.vclientmeta.Text = "Synchronisation client méta";
            this.vclientmeta.UseVisualStyleBackColor = false;
            // 
            // vclientlocal
            // 
            this.vclientlocal.AutoSize = true;
            this.vclientlocal.ImageFromIconPack = null;
            this.vclientlocal.Location = new Point(157, 97);
            this.vclientlocal.Name = "vclientlocal";
            this.vclientlocal.Size = new Size(154, 17);
            this.vclientlocal.TabIndex = 14;
            this.vclientlocal.Text = "Synchronisation client local";
            this.vclientlocal.UseVisualStyleBackColor = false;
            // 
            // vAllMag
            // 
            this.vAllMag.AutoSize = true;
            this.vAllMag.ImageFromIconPack = null;
            this.vAllMag.Location = new Point(6, 57);
            this.vAllMag.Name = "vAllMag";
            this.vAllMag.Size = new Size(139, 17);
            this.vAllMag.TabIndex = 17;
            this.vAllMag.Text = "Force tous les magasins";
            this.vAllMag.UseVisualStyleBackColor = false;
            // 
            // vCptP
            // 
            this.vCptP.AutoSize = true;
            this.vCptP.ImageFromIconPack = null;
            this.vCptP.Location = new Point(6, 120);
            this.vCptP.Name = "vCptP";
            this.vCptP.Size = new Size(217, 17);
            this.vCptP.TabIndex = 18;
            this.vCptP.Text = "Synchronisation Compteurs de passages";
            this.vCptP.UseVisualStyleBackColor = false;
            // 
            // vCheckStock
            // 
            this.vCheckStock.AutoSize = true;
            this.vCheckStock.ImageFromIconPack = null;
            this.vCheckStock.Location = new Point(330, 97);
            this.vCheckStock.Name = "vCheckStock";
            this.vCheckStock.Size = new Size(109, 17);
            this.vCheckStock.TabIndex = 19;
            this.vCheckStock.Text = "Contrôle du stock";
            this.vCheckStock.UseVisualStyleBackColor = false;
            // 
            // Meta
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.vCheckStock);
            this.Controls.Add(this.vCptP);
            this.Controls.Add(this.vAllMag);
            this.Controls.Add(this.vclientlocal);
            this.Controls.Add(this.vclientmeta);
            this.Controls.Add(this.vmodele);
            this.Controls.Add(this.vClient);
            this.Controls.Add(this.vMagclient);
            this.Controls.Add(this.vLabel5);
            this.Controls.Add(this.vPrixClient);
            this.Controls.Add(this.vLabel4);
            this.Controls.Add(this.vsynall);
            this.Controls.Add(this.vPrefix);
            this.Controls.Add(this.vLabel3);
            this.Controls.Add(this.vGroupBox2);
            this.Controls.Add(this.avClassification);
            this.Controls.Add(this.avCaissier);
            this.Controls.Add(this.vLabel2);
            this.Controls.Add(this.vLabel1);
            this.Controls.Add(this.vGroupBox1);
            this.Name = "MetaCentral";
            this.Size = new Size(750, 385);
            this.vGroupBox1.ResumeLayout(false);
            this.vGroupBox2.ResumeLayout(false);
            this.vGroupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
