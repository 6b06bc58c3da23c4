/*
 * Edits a bar colour and the list of shops to expose, kept as a RensarenPlusCfg under CfgKey in the
 * shared options dictionary. LoadOptions shows the stored colour at once but waits for the shop
 * browser to report it has been built before selecting the stored shops. SaveOptions reads both
 * back and refuses to store a config with no shop.
 */
using ApiRensaren.RensarenPlus.Models;
using AvForm;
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
    public class RensarenPlus : VUserControl, IAppConfigControl
    {
        #region Variables et constantes
        private const string CfgKey = "RensarenPlus.Cfg";

        private System.ComponentModel.IContainer components;
        private VGroupBox vGroupBoxMagasins;
        private AvControl.AvMultiMag browseMagasins;
        private VGroupBox vGroupBoxTheme;
        private AvTextBox.AvCouleurs avCouleurs1;
        private VLabel vLabel2;
        #endregion

        #region Constructeurs / Init

        public RensarenPlus()
        {
            this.InitializeComponent();
        }

        #endregion

        public void LoadOptions(Dictionary<string, IAppConfig> options)
        {
            var cfg = options.ContainsKey(CfgKey) ? options[CfgKey] as RensarenPlusCfg : null;
            if (cfg == null)
                cfg = new RensarenPlusCfg();

            this.avCouleurs1.Color = System.Drawing.ColorTranslator.FromHtml(cfg.ThemePrimaryColor);
            // The stored shops are applied inside the BrowseGenerated handler, not at once; the
            // lambda captures cfg, and each LoadOptions call adds another handler.
            this.browseMagasins.BrowseGenerated += (s, e) =>
            {
                if (cfg.NoMagasins != null)
                    this.browseMagasins.IncludeListMags(cfg.NoMagasins);
            };
        }

        public bool SaveOptions(Dictionary<string, IAppConfig> options)
        {
            var cfg = new RensarenPlusCfg();
            cfg.NoMagasins = this.browseMagasins.GetNoMagains();
            cfg.ThemePrimaryColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(this.avCouleurs1.Color.ToArgb()));

            // An empty selection shows a long error hotspot on the shop browser and returns false
            // before Add, so nothing is stored for this panel.
            if (cfg.NoMagasins.Count == 0)
            {
                new VCtrlHotSpot(this.browseMagasins, "Aucun magasin !", "Vous devez sélectionner au moins un magasin de la liste !", VCtrlHotSpotMode.LongError);
                return false;
            }
            // Add throws if CfgKey is already in the dictionary.
            options.Add(CfgKey, cfg);

            return true;
        }

        #region "Dispose" methods

        protected override void Dispose(bool disposing)
        {

            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            this.vGroupBoxMagasins = new VGroupBox();
            this.browseMagasins = new AvControl.AvMultiMag();
            this.vGroupBoxTheme = new VGroupBox();
            this.avCouleurs1 = new AvTextBox.AvCouleurs();
            this.vLabel2 = new VLabel();
            this.vGroupBoxMagasins.SuspendLayout();
            this.vGroupBoxTheme.SuspendLayout();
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
            this.vGroupBoxMagasins.Location = new System.Drawing.Point(0, 53);
            this.vGroupBoxMagasins.Name = "vGroupBoxMagasins";
            this.vGroupBoxMagasins.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vGroupBoxMagasins.Size = new System.Drawing.Size(510, 347);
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
            this.browseMagasins.Location = new System.Drawing.Point(9, 20);
            this.browseMagasins.Name = "browseMagasins";
            this.browseMagasins.Size = new System.Drawing.Size(492, 317);
            this.browseMagasins.TabIndex = 2;
            // 
            // vGroupBoxTheme
            // 
            this.vGroupBoxTheme.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBoxTheme.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBoxTheme.Controls.Add(this.avCouleurs1);
            this.vGroupBoxTheme.Controls.Add(this.vLabel2);
            this.vGroupBoxTheme.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vGroupBoxTheme.Location = new System.Drawing.Point(0, 0);
            this.vGroupBoxTheme.Name = "vGroupBoxTheme";
            this.vGroupBoxTheme.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.vGroupBoxTheme.Size = new System.Drawing.Size(510, 47);
            this.vGroupBoxTheme.TabIndex = 13;
            this.vGroupBoxTheme.TabStop = false;
            this.vGroupBoxTheme.Text = "Thème";
            // 
            // avCouleurs1
            // 
            this.avCouleurs1.BackColor = System.Drawing.SystemColors.Control;
            this.avCouleurs1.Color = System.Drawing.Color.White;
            this.avCouleurs1.DefaultColor = System.Drawing.Color.Empty;
            this.avCouleurs1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.avCouleurs1.Location = new System.Drawing.Point(131, 17);
            this.avCouleurs1.Name = "avCouleurs1";
            this.avCouleurs1.Size = new System.Drawing.Size(85, 21);
            this.avCouleurs1.TabIndex = 14;
            // 
            // vLabel2
            // 
            this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel2.Location = new System.Drawing.Point(8, 17);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(107, 21);
            this.vLabel2.TabIndex = 5;
            this.vLabel2.Text = "Couleur de la barre";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // RensarenPlus
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.vGroupBoxTheme);
            this.Controls.Add(this.vGroupBoxMagasins);
            this.Name = "RensarenPlus";
            this.Size = new System.Drawing.Size(510, 403);
            this.vGroupBoxMagasins.ResumeLayout(false);
            this.vGroupBoxTheme.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
