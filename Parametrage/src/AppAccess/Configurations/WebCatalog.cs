/*
 * Shows and edits a catalogue's settings. LoadOptions fills the name, the three theme colours, two
 * check boxes and the image ratio from the WebCatalogConfig stored under CfgKey, then passes the
 * same dictionary to the embedded WebConnect panel. SaveOptions saves that panel first and adds a
 * new WebCatalogConfig only if that succeeds.
 */
using ApiRensaren.WebConnect.Models;
using AvForm.HotSpot;
using RepCommon;
using RepCommon.Actions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalvarenControl;

namespace Parametrage.AppAccess.Configurations
{
    public class WebCatalog : VUserControl, IAppConfigControl
    {

        private const string CfgKey = "WebCatalog.Cfg";

        private System.ComponentModel.IContainer components;
        private WebConnect vConnectConf;
        private VTextBox vNomCatalogue;
        private VLabel vLabel5;
        private VGroupBox vGroupBox2;
        private VLabel vLabel2;
        private VLabel vLabel6;
        private VLabel vLabel3;
        private VLabel vLabel1;
        private VTextBox vRatioImg;
        private VCheckBox vCBLargePhoto;
        private System.Windows.Forms.ColorDialog colorDialog1;
        private AvTextBox.AvCouleurs avCouleurs1;
        private AvTextBox.AvCouleurs avCouleurs3;
        private AvTextBox.AvCouleurs avCouleurs2;
        private VCheckBox vCheckBoxGestion;

        public WebCatalog()
        {
            this.InitializeComponent();
            // Must come after InitializeComponent, since vConnectConf is only created there.
            this.vConnectConf.DisableWebConnectOnlyOptions();
        }

        public void LoadOptions(Dictionary<string, IAppConfig> options)
        {
            // A missing key, or an entry of another type, makes the as-cast give null, so the
            // defaults of a new WebCatalogConfig are shown.
            var conf = options.ContainsKey(CfgKey) ? options[CfgKey] as WebCatalogConfig : null;
            if (conf == null)
                conf = new WebCatalogConfig();

            this.vNomCatalogue.Text = conf.NomCatalogue;
            this.avCouleurs1.Color = System.Drawing.ColorTranslator.FromHtml(conf.ThemePrimaryColor);
            this.avCouleurs2.Color = System.Drawing.ColorTranslator.FromHtml(conf.ThemeSecondaryColor);
            this.avCouleurs3.Color = System.Drawing.ColorTranslator.FromHtml(conf.ThemeAccentColor);
            this.vCBLargePhoto.Checked = conf.BigShow;
            this.vRatioImg.Text = conf.ImgRatio.ToString();
            this.vCheckBoxGestion.Checked = conf.ModeGestion;
            this.vConnectConf.LoadOptions(options);
        }

        public bool SaveOptions(Dictionary<string, IAppConfig> options)
        {
            // When the connection panel refuses to save, this method returns false and adds
            // nothing under CfgKey.
            if (!this.vConnectConf.SaveOptions(options))
                return false;

            var conf = new WebCatalogConfig();
            conf.NomCatalogue = this.vNomCatalogue.Text;
            // Rebuilding the colour from its ARGB value drops any known-colour name, so ToHtml
            // writes a hex form such as #FFFFFF rather than White.
            conf.ThemePrimaryColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(this.avCouleurs1.Color.ToArgb()));
            conf.ThemeSecondaryColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(this.avCouleurs2.Color.ToArgb()));
            conf.ThemeAccentColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(this.avCouleurs3.Color.ToArgb()));
            conf.BigShow = this.vCBLargePhoto.Checked;
            conf.ModeGestion = this.vCheckBoxGestion.Checked;
            float ttt;
            // Parsing uses the current culture, and text that doesn't parse, such as "abc", leaves
            // ttt at 0, which is what gets stored.
            float.TryParse(this.vRatioImg.Text, out ttt);
            conf.ImgRatio = ttt;
            // Dictionary.Add throws if CfgKey is already present, so the caller's dictionary must
            // not hold it yet.
            options.Add(CfgKey, conf);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.vNomCatalogue = new VTextBox();
            this.vLabel5 = new VLabel();
            this.vGroupBox2 = new VGroupBox();
            this.vCheckBoxGestion = new VCheckBox();
            this.avCouleurs3 = new AvTextBox.AvCouleurs();
            this.avCouleurs2 = new AvTextBox.AvCouleurs();
            this.avCouleurs1 = new AvTextBox.AvCouleurs();
            this.vRatioImg = new VTextBox();
            this.vCBLargePhoto = new VCheckBox();
            this.vLabel6 = new VLabel();
            this.vLabel3 = new VLabel();
            this.vLabel1 = new VLabel();
            this.vLabel2 = new VLabel();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.vConnectConf = new WebConnect();
            this.vGroupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // vNomCatalogue
            // 
            this.vNomCatalogue.ForceColor = false;
            this.vNomCatalogue.Location = new System.Drawing.Point(114, 10);
            this.vNomCatalogue.Name = "vNomCatalogue";
            this.vNomCatalogue.Size = new System.Drawing.Size(280, 20);
            this.vNomCatalogue.SupportTransparency = false;
            this.vNomCatalogue.TabIndex = 11;
            this.vNomCatalogue.TextInterieur = "";
            // 
            // vLabel5
            // 
            this.vLabel5.Location = new System.Drawing.Point(6, 9);
            this.vLabel5.Name = "vLabel5";
            this.vLabel5.Size = new System.Drawing.Size(102, 20);
            this.vLabel5.TabIndex = 10;
            this.vLabel5.Text = "Nom du catalogue :";
            this.vLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vGroupBox2
            // 
            this.vGroupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox2.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox2.Controls.Add(this.vCheckBoxGestion);
            this.vGroupBox2.Controls.Add(this.avCouleurs3);
            this.vGroupBox2.Controls.Add(this.avCouleurs2);
            this.vGroupBox2.Controls.Add(this.avCouleurs1);
            this.vGroupBox2.Controls.Add(this.vRatioImg);
            this.vGroupBox2.Controls.Add(this.vCBLargePhoto);
            this.vGroupBox2.Controls.Add(this.vLabel6);
            this.vGroupBox2.Controls.Add(this.vLabel3);
            this.vGroupBox2.Controls.Add(this.vLabel1);
            this.vGroupBox2.Controls.Add(this.vLabel2);
            this.vGroupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vGroupBox2.Location = new System.Drawing.Point(7, 36);
            this.vGroupBox2.Name = "vGroupBox2";
            this.vGroupBox2.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vGroupBox2.Size = new System.Drawing.Size(822, 114);
            this.vGroupBox2.TabIndex = 12;
            this.vGroupBox2.TabStop = false;
            this.vGroupBox2.Text = "Thème";
            // 
            // vCheckBoxGestion
            // 
            this.vCheckBoxGestion.AutoSize = true;
            this.vCheckBoxGestion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCheckBoxGestion.ImageFromIconPack = null;
            this.vCheckBoxGestion.Location = new System.Drawing.Point(421, 21);
            this.vCheckBoxGestion.Name = "vCheckBoxGestion";
            this.vCheckBoxGestion.Size = new System.Drawing.Size(190, 17);
            this.vCheckBoxGestion.TabIndex = 17;
            this.vCheckBoxGestion.Text = "Informations de gestion (stocks, ...)";
            this.vCheckBoxGestion.UseVisualStyleBackColor = false;
            // 
            // avCouleurs3
            // 
            this.avCouleurs3.BackColor = System.Drawing.SystemColors.Control;
            this.avCouleurs3.Color = System.Drawing.Color.White;
            this.avCouleurs3.DefaultColor = System.Drawing.Color.Empty;
            this.avCouleurs3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.avCouleurs3.Location = new System.Drawing.Point(152, 71);
            this.avCouleurs3.Name = "avCouleurs3";
            this.avCouleurs3.Size = new System.Drawing.Size(141, 21);
            this.avCouleurs3.TabIndex = 16;
            // 
            // avCouleurs2
            // 
            this.avCouleurs2.BackColor = System.Drawing.SystemColors.Control;
            this.avCouleurs2.Color = System.Drawing.Color.White;
            this.avCouleurs2.DefaultColor = System.Drawing.Color.Empty;
            this.avCouleurs2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.avCouleurs2.Location = new System.Drawing.Point(152, 44);
            this.avCouleurs2.Name = "avCouleurs2";
            this.avCouleurs2.Size = new System.Drawing.Size(141, 21);
            this.avCouleurs2.TabIndex = 15;
            // 
            // avCouleurs1
            // 
            this.avCouleurs1.BackColor = System.Drawing.SystemColors.Control;
            this.avCouleurs1.Color = System.Drawing.Color.White;
            this.avCouleurs1.DefaultColor = System.Drawing.Color.Empty;
            this.avCouleurs1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.avCouleurs1.Location = new System.Drawing.Point(152, 17);
            this.avCouleurs1.Name = "avCouleurs1";
            this.avCouleurs1.Size = new System.Drawing.Size(141, 21);
            this.avCouleurs1.TabIndex = 14;
            // 
            // vRatioImg
            // 
            this.vRatioImg.ForceColor = false;
            this.vRatioImg.Location = new System.Drawing.Point(404, 45);
            this.vRatioImg.Name = "vRatioImg";
            this.vRatioImg.Size = new System.Drawing.Size(51, 20);
            this.vRatioImg.SupportTransparency = false;
            this.vRatioImg.TabIndex = 13;
            this.vRatioImg.TextInterieur = "";
            // 
            // vCBLargePhoto
            // 
            this.vCBLargePhoto.AutoSize = true;
            this.vCBLargePhoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vCBLargePhoto.ImageFromIconPack = null;
            this.vCBLargePhoto.Location = new System.Drawing.Point(325, 21);
            this.vCBLargePhoto.Name = "vCBLargePhoto";
            this.vCBLargePhoto.Size = new System.Drawing.Size(90, 17);
            this.vCBLargePhoto.TabIndex = 10;
            this.vCBLargePhoto.Text = "Photos larges";
            this.vCBLargePhoto.UseVisualStyleBackColor = false;
            // 
            // vLabel6
            // 
            this.vLabel6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel6.Location = new System.Drawing.Point(322, 44);
            this.vLabel6.Name = "vLabel6";
            this.vLabel6.Size = new System.Drawing.Size(77, 21);
            this.vLabel6.TabIndex = 9;
            this.vLabel6.Text = "Ratio image :";
            this.vLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel3
            // 
            this.vLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel3.Location = new System.Drawing.Point(8, 71);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(138, 21);
            this.vLabel3.TabIndex = 7;
            this.vLabel3.Text = "Couleur d'accentuation";
            this.vLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel1
            // 
            this.vLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel1.Location = new System.Drawing.Point(8, 44);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(138, 21);
            this.vLabel1.TabIndex = 6;
            this.vLabel1.Text = "Couleur secondaire";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel2
            // 
            this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel2.Location = new System.Drawing.Point(8, 17);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(138, 21);
            this.vLabel2.TabIndex = 5;
            this.vLabel2.Text = "Couleur primaire";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vConnectConf
            // 
            this.vConnectConf.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vConnectConf.BackColor = System.Drawing.SystemColors.Control;
            this.vConnectConf.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vConnectConf.Location = new System.Drawing.Point(3, 156);
            this.vConnectConf.Name = "vConnectConf";
            this.vConnectConf.Size = new System.Drawing.Size(829, 593);
            this.vConnectConf.TabIndex = 9;
            this.vConnectConf.TabStop = false;
            // 
            // WebCatalog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vGroupBox2);
            this.Controls.Add(this.vNomCatalogue);
            this.Controls.Add(this.vLabel5);
            this.Controls.Add(this.vConnectConf);
            this.Name = "WebCatalog";
            this.Size = new System.Drawing.Size(832, 749);
            this.vGroupBox2.ResumeLayout(false);
            this.vGroupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
