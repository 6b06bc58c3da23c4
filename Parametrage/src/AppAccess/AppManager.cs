/*
 * Shows the app access records in a grid filled from a join of app_access, profil and
 * rep_replicateur, and opens editors for them. Modify loads the chosen record in the background
 * and opens AppConfig on it. Delete flips the quarantine flag of each selected record. The two
 * creation buttons open AppChoice and then AppConfig with a prefilled new record. Each AppConfig
 * it opens reloads the grid through GeneListe when ApresParentReactive fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvForm;
using AvForm.FormFlottante;
using DesignProgress;
using LienSGBDM;
using Listes;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using ZalvarenControl;
using ZalvarenControl.Templates;
using norroZo.Core;
using System.Windows.Forms;
using System.Drawing;

namespace Parametrage.AppAccess
{
    public class AppManager : VForm
    {
        private System.ComponentModel.IContainer components;
        private ZalvarenControl.Templates.VExplainations vExplainations1;
        private Browse.Browse bBrowse;
        private ZalvarenControl.VPanel vPanel2;
        private ZalvarenControl.Templates.VButtonTemplate vClose;
        private ZalvarenControl.VPanel vPanelList1;
        private Browse.BrowseColumnHeader browseColumnHeaderNomApp;
        private Browse.BrowseColumnHeader browseColumnHeaderTypeApp;
        private Browse.BrowseColumnHeader browseColumnHeaderStatus;
        private Browse.BrowseColumnHeader browseColumnHeaderGUID;
        private ZalvarenControl.VButton vButtonNew;
        private ZalvarenControl.Templates.VButtonTemplate vButtonQuarantaine;
        private Browse.BrowseColumnHeader browseColumnHeaderRep;
        private ZalvarenControl.VButton vButtonModify;
        private ZalvarenControl.VButton vButtonNewApi;
        private Browse.BrowseColumnHeader browseColumnHeaderTest;
        private Browse.BrowseColumnHeader browseColumnHeaderUser;

        public AppManager()
        {
            InitializeComponent();

            // Initialisation
            browseColumnHeaderTypeApp.procStyle = (a, b, c) => {
                List<string> apps = new List<string>();
                MetierAppAccess.GetAppsInfo(((string)c[0]).Split(','))
                .ForEach(i => apps.Add(i.Title));
                return String.Join(", ", apps);
            };
        }

        private void vClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void bBrowse_EventModification(object sender, Listes.BrowseEventDataArgs e)
        {
            object selectedNo = e.ChampDeSelection;

            // With no selection value nothing is loaded and no window opens.
            if (selectedNo != null)
            {
                MetierAppAccess selectedApp = null;

                // selectedApp is shared by the two callbacks: OnDo fills it in the background, and
                // OnNoError opens the editor only when the load ran without error and found a
                // record.
                new Traitment()
                .OnDo((Traitment tt, ProgressStats stats) => {
                    selectedApp = MetierAppAccess.LoadFromNo(new ContexteFrontEnd(tt), Convert.ToInt64(selectedNo));
                })
                .OnNoError((tt) => {
                    if (selectedApp != null)
                    {
                        AppConfig config = new AppConfig(selectedApp);
                        config.ApresParentReactive += (snd, ea) => bBrowse.GeneListe();
                        config.ShowOwned(this);
                    }
                })
                .BeginExecute(this);
            }
        }

        private void bBrowse_EventSuppression(object sender, Listes.BrowseEventDataArgs e)
        {
            // The selected ids are copied before the action starts, so the closure works on a
            // fixed list.
            List<string> todo = new List<string>(bBrowse.GetSelectedNoInterne());

            SGBDM.Action(this.FindForm(), (c) => {
                foreach (string no in todo) {
                    MetierAppAccess metierAppAccess = MetierAppAccess.LoadFromNo(c, Convert.ToInt64(no));
                    if(metierAppAccess != null) {
                        // This flips the flag rather than deleting, so selecting a quarantined
                        // record again restores it; the Etat column reads 'Suspendue' while
                        // quarantaine > 0. Ids whose load returns null are skipped, and the grid
                        // reloads afterwards.
                        metierAppAccess.SetAppAccessQuarantaine(!metierAppAccess.GetAppAccessQuarantaine());
                        metierAppAccess.Sauvegarde(c);
                    }
                }
            }, t => bBrowse.GeneListe());
        }

        private void vButtonNew_Click(object sender, EventArgs e)
        {
            Add(AppInfo.AppType.TEE);
        }

        private void vButtonNewApi_Click(object sender, EventArgs e)
        {
            Add(AppInfo.AppType.Simple);
        }

        private void Add(AppInfo.AppType appType)
        {
            AppChoice app = new AppChoice(appType, false);

            // Everything happens after the chooser closes; if it closes with no app chosen, no
            // record is built.
            app.FormClosed += (snd, ea) => {
                if (app.ChoosenApp != null)
                {
                    long noService = Convert.ToInt64(SGBDM.Replicateur.CurrentService.NoReplicateur);

                    MetierAppAccess newAccess = new MetierAppAccess();
                    // Launcher mode is true only for the TEE type, so the "Nouvel appareil" button
                    // gives a launcher and "Nouveau prestataire" does not.
                    newAccess.SetAppAccessLauncherMode(appType == AppInfo.AppType.TEE);
                    newAccess.SetAppAccessTitle("Nouvel appareil");
                    newAccess.SetAppAccessAppsId(new string[] { app.ChoosenApp.Id });
                    // The new record is tied to the current replicator service number.
                    newAccess.SetAppAccessNoRepReplicateur(noService);

                    // The record is only built here; it is passed unsaved to AppConfig.
                    AppConfig config = new AppConfig(newAccess);
                    config.ApresParentReactive += (snd2, ea2) => bBrowse.GeneListe();
                    config.ShowOwned(this);
                }
            };

            app.ShowOwned(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid's BCreer, BModifier and BSupprimer slots are bound to vButtonNew, vButtonModify
        /// and vButtonQuarantaine, so the delete-styled button raises EventSuppression;
        /// vButtonNewApi reaches Add only through its own Click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.vExplainations1 = new ZalvarenControl.Templates.VExplainations();
            this.bBrowse = new Browse.Browse();
            this.vButtonNew = new ZalvarenControl.VButton();
            this.vButtonModify = new ZalvarenControl.VButton();
            this.vButtonQuarantaine = new ZalvarenControl.Templates.VButtonTemplate();
            this.browseColumnHeaderNomApp = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderRep = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderStatus = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderUser = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderTypeApp = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderGUID = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderTest = new Browse.BrowseColumnHeader();
            this.vPanel2 = new ZalvarenControl.VPanel();
            this.vButtonNewApi = new ZalvarenControl.VButton();
            this.vClose = new ZalvarenControl.Templates.VButtonTemplate();
            this.vPanelList1 = new ZalvarenControl.VPanel();
            this.vPanel2.SuspendLayout();
            this.vPanelList1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vToolTip
            // 
            this.vToolTip.AutoPopDelay = 6200;
            // 
            // vExplainations1
            // 
            this.vExplainations1.BackColor = System.Drawing.SystemColors.Control;
            this.vExplainations1.ColorFix = true;
            this.vExplainations1.Dock = System.Windows.Forms.DockStyle.Top;
            this.vExplainations1.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vExplainations1.Image = null;
            this.vExplainations1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vExplainations1.Location = new System.Drawing.Point(0, 0);
            this.vExplainations1.Name = "vExplainations1";
            this.vExplainations1.Size = new System.Drawing.Size(669, 36);
            this.vExplainations1.TabIndex = 0;
            this.vExplainations1.Text = "Retrouvez ici les applications que vous avez autorisé à se connecter à Rensaren";
            this.vExplainations1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vToolTip.SetToolTip(this.vExplainations1, "");
            // 
            // bBrowse
            // 
            this.bBrowse.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            this.bBrowse.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.bBrowse.BClone = null;
            this.bBrowse.BCreer = this.vButtonNew;
            this.bBrowse.BLien = null;
            this.bBrowse.BModifier = this.vButtonModify;
            this.bBrowse.BSelect = null;
            this.bBrowse.BSupprimer = this.vButtonQuarantaine;
            this.bBrowse.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.bBrowse.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.bBrowse.ColorGrille = System.Drawing.Color.LightGray;
            this.bBrowse.ColorPreSelectFond = System.Drawing.Color.FromArgb(224, 238, 249);
            this.bBrowse.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.bBrowse.ColorSelectFond = System.Drawing.Color.FromArgb(160, 208, 246);
            this.bBrowse.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.bBrowse.Columns.AddRange(new Listes.BColumnHeader[] {
            this.browseColumnHeaderNomApp,
            this.browseColumnHeaderRep,
            this.browseColumnHeaderStatus,
            this.browseColumnHeaderUser,
            this.browseColumnHeaderTypeApp,
            this.browseColumnHeaderGUID,
            this.browseColumnHeaderTest});
            this.bBrowse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bBrowse.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.bBrowse.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.bBrowse.GuidBrowse = "{b19c63c8-3d07-4fd9-95c7-5f2257f5f5c6}";
            this.bBrowse.LinkedTabForms = null;
            this.bBrowse.Location = new System.Drawing.Point(0, 36);
            this.bBrowse.Metro = false;
            this.bBrowse.Name = "bBrowse";
            this.bBrowse.SelectNiveauTree = 0;
            this.bBrowse.Size = new System.Drawing.Size(669, 336);
            this.bBrowse.SqlAddTable = "app_access AS a LEFT JOIN profil as p USING(no_profil) LEFT JOIN rep_replicateur AS r ON (r.no_rep_replicateur = a.no_rep_replicateur)";
            this.bBrowse.SqlChampDeReference = "a.no_app_access";
            this.bBrowse.SQLLien = "";
            this.bBrowse.SupportLocalization = false;
            this.bBrowse.TabIndex = 2;
            this.bBrowse.TailleHeader = 20;
            this.bBrowse.Tailleligne = 18;
            this.bBrowse.TailleSupHeader = 20;
            this.vToolTip.SetToolTip(this.bBrowse, "");
            this.bBrowse.TreeColumn = null;
            this.bBrowse.TypeFormSaisie = "";
            this.bBrowse.EventModification += new Listes.EventData(this.bBrowse_EventModification);
            this.bBrowse.EventSuppression += new Listes.EventData(this.bBrowse_EventSuppression);
            // 
            // vButtonNew
            // 
            this.vButtonNew.IconSize = 32;
            this.vButtonNew.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonNew.ImageFromIconPack = "add";
            this.vButtonNew.Location = new System.Drawing.Point(6, 7);
            this.vButtonNew.MultiLineLabel = true;
            this.vButtonNew.Name = "vButtonNew";
            this.vButtonNew.Size = new System.Drawing.Size(128, 23);
            this.vButtonNew.TabIndex = 6;
            this.vButtonNew.Text = "Nouvel appareil";
            this.vToolTip.SetToolTip(this.vButtonNew, "");
            this.vButtonNew.UseVisualStyleBackColor = true;
            this.vButtonNew.Click += new System.EventHandler(this.vButtonNew_Click);
            // 
            // vButtonModify
            // 
            this.vButtonModify.IconSize = 32;
            this.vButtonModify.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonModify.ImageFromIconPack = "Modifier";
            this.vButtonModify.Location = new System.Drawing.Point(140, 7);
            this.vButtonModify.MultiLineLabel = true;
            this.vButtonModify.Name = "vButtonModify";
            this.vButtonModify.Size = new System.Drawing.Size(99, 23);
            this.vButtonModify.TabIndex = 8;
            this.vButtonModify.Text = "Paramétrer";
            this.vToolTip.SetToolTip(this.vButtonModify, "");
            this.vButtonModify.UseVisualStyleBackColor = true;
            // 
            // vButtonQuarantaine
            // 
            this.vButtonQuarantaine.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Supprimer;
            this.vButtonQuarantaine.Location = new System.Drawing.Point(245, 7);
            this.vButtonQuarantaine.Name = "vButtonQuarantaine";
            this.vButtonQuarantaine.TabIndex = 7;
            this.vToolTip.SetToolTip(this.vButtonQuarantaine, "Supprime l'enregistrement actuellement sélectionné");
            this.vButtonQuarantaine.UseVisualStyleBackColor = true;
            // 
            // browseColumnHeaderNomApp
            // 
            this.browseColumnHeaderNomApp.AutoGt = true;
            this.browseColumnHeaderNomApp.ChampSQL = "a.title";
            this.browseColumnHeaderNomApp.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderNomApp.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderNomApp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderNomApp.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderNomApp.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.browseColumnHeaderNomApp.IconPackImg = null;
            this.browseColumnHeaderNomApp.ListView = this.bBrowse;
            this.browseColumnHeaderNomApp.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderNomApp.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderNomApp.Text = "Nom de l'appareil ou du prestataire";
            this.browseColumnHeaderNomApp.Width = 160;
            // 
            // browseColumnHeaderRep
            // 
            this.browseColumnHeaderRep.AutoGt = true;
            this.browseColumnHeaderRep.ChampSQL = "COALESCE(NULLIF(complete_name, ''), CONCAT(r.url, ':', r.port))";
            this.browseColumnHeaderRep.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderRep.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderRep.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderRep.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderRep.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.browseColumnHeaderRep.IconPackImg = null;
            this.browseColumnHeaderRep.ListView = this.bBrowse;
            this.browseColumnHeaderRep.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderRep.NonVisible = true;
            this.browseColumnHeaderRep.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderRep.Text = "Service de connexion";
            this.browseColumnHeaderRep.Width = 0;
            // 
            // browseColumnHeaderStatus
            // 
            this.browseColumnHeaderStatus.AutoGt = true;
            this.browseColumnHeaderStatus.ChampSQL = "CASE WHEN (a.suspended > 0 OR a.quarantaine > 0) THEN 'Suspendue' ELSE CASE WHEN (pin_code IS NULL) THEN 'Active' ELSE 'En attente d''association' END END";
            this.browseColumnHeaderStatus.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderStatus.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderStatus.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.browseColumnHeaderStatus.IconPackImg = null;
            this.browseColumnHeaderStatus.ListView = this.bBrowse;
            this.browseColumnHeaderStatus.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderStatus.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderStatus.Text = "Etat";
            this.browseColumnHeaderStatus.Width = 120;
            // 
            // browseColumnHeaderUser
            // 
            this.browseColumnHeaderUser.AutoGt = true;
            this.browseColumnHeaderUser.ChampSQL = "p.utilisateur";
            this.browseColumnHeaderUser.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderUser.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderUser.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderUser.FormatChamp = RepCommon.ColumnCasing.Capitalize;
            this.browseColumnHeaderUser.IconPackImg = null;
            this.browseColumnHeaderUser.ListView = this.bBrowse;
            this.browseColumnHeaderUser.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderUser.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderUser.Text = "Utilisateur";
            this.browseColumnHeaderUser.Width = 120;
            // 
            // browseColumnHeaderTypeApp
            // 
            this.browseColumnHeaderTypeApp.AutoGt = true;
            this.browseColumnHeaderTypeApp.ChampSQL = "a.apps_id";
            this.browseColumnHeaderTypeApp.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderTypeApp.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderTypeApp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderTypeApp.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderTypeApp.FormatChamp = RepCommon.ColumnCasing.Procedure;
            this.browseColumnHeaderTypeApp.IconPackImg = null;
            this.browseColumnHeaderTypeApp.ListView = this.bBrowse;
            this.browseColumnHeaderTypeApp.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderTypeApp.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderTypeApp.Text = "Applications installées";
            this.browseColumnHeaderTypeApp.Width = 120;
            // 
            // browseColumnHeaderGUID
            // 
            this.browseColumnHeaderGUID.AutoGt = true;
            this.browseColumnHeaderGUID.ChampSQL = "a.guid";
            this.browseColumnHeaderGUID.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderGUID.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderGUID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderGUID.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderGUID.FormatChamp = RepCommon.ColumnCasing.None;
            this.browseColumnHeaderGUID.IconPackImg = null;
            this.browseColumnHeaderGUID.ListView = this.bBrowse;
            this.browseColumnHeaderGUID.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderGUID.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderGUID.Text = "Identifiant unique";
            this.browseColumnHeaderGUID.Width = 180;
            // 
            // browseColumnHeaderTest
            // 
            this.browseColumnHeaderTest.AutoGt = true;
            this.browseColumnHeaderTest.ChampSQL = "test_mode";
            this.browseColumnHeaderTest.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderTest.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderTest.FormatChamp = RepCommon.ColumnCasing.Boolean;
            this.browseColumnHeaderTest.IconPackImg = null;
            this.browseColumnHeaderTest.ListView = this.bBrowse;
            this.browseColumnHeaderTest.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderTest.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.browseColumnHeaderTest.Text = "Mode test";
            this.browseColumnHeaderTest.Width = 90;
            // 
            // vPanel2
            // 
            this.vPanel2.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel2.Controls.Add(this.vButtonNewApi);
            this.vPanel2.Controls.Add(this.vButtonModify);
            this.vPanel2.Controls.Add(this.vButtonQuarantaine);
            this.vPanel2.Controls.Add(this.vButtonNew);
            this.vPanel2.Controls.Add(this.vClose);
            this.vPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.vPanel2.Location = new System.Drawing.Point(2, 374);
            this.vPanel2.Name = "vPanel2";
            this.vPanel2.Size = new System.Drawing.Size(669, 37);
            this.vPanel2.TabIndex = 3;
            this.vToolTip.SetToolTip(this.vPanel2, "");
            // 
            // vButtonNewApi
            // 
            this.vButtonNewApi.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.vButtonNewApi.IconSize = 32;
            this.vButtonNewApi.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonNewApi.ImageFromIconPack = "Creer";
            this.vButtonNewApi.Location = new System.Drawing.Point(448, 7);
            this.vButtonNewApi.MultiLineLabel = true;
            this.vButtonNewApi.Name = "vButtonNewApi";
            this.vButtonNewApi.Size = new System.Drawing.Size(132, 23);
            this.vButtonNewApi.TabIndex = 9;
            this.vButtonNewApi.Text = "Nouveau prestataire";
            this.vToolTip.SetToolTip(this.vButtonNewApi, "");
            this.vButtonNewApi.UseVisualStyleBackColor = true;
            this.vButtonNewApi.Click += new System.EventHandler(this.vButtonNewApi_Click);
            // 
            // vClose
            // 
            this.vClose.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Fermer;
            this.vClose.Location = new System.Drawing.Point(586, 7);
            this.vClose.Name = "vClose";
            this.vClose.TabIndex = 5;
            this.vToolTip.SetToolTip(this.vClose, "Ferme la fenêtre");
            this.vClose.UseVisualStyleBackColor = true;
            this.vClose.Click += new System.EventHandler(this.vClose_Click);
            // 
            // vPanelList1
            // 
            this.vPanelList1.Controls.Add(this.bBrowse);
            this.vPanelList1.Controls.Add(this.vExplainations1);
            this.vPanelList1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vPanelList1.Location = new System.Drawing.Point(2, 2);
            this.vPanelList1.Name = "vPanelList1";
            this.vPanelList1.Size = new System.Drawing.Size(669, 372);
            this.vPanelList1.TabIndex = 4;
            this.vToolTip.SetToolTip(this.vPanelList1, "");
            // 
            // AppManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(673, 413);
            this.Controls.Add(this.vPanelList1);
            this.Controls.Add(this.vPanel2);
            this.Name = "AppManager";
            this.Text = "Gestion des appareils";
            this.vToolTip.SetToolTip(this, "");
            this.vPanel2.ResumeLayout(false);
            this.vPanelList1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
