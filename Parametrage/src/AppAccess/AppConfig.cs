/*
 * A configuration dialog for an access, which is either a new or existing association or device.
 * It edits the name, profile, service and test mode, plus the list of apps installed on it. Each
 * app gets an options panel: either a class in Parametrage.AppAccess.Configurations whose name
 * equals the app Id, found by reflection, or one GenericDroit shared by all Invest apps without
 * such a class. Panels are created once, kept in _ConfigsPanel and shown one at a time when the
 * list selection changes. Save gathers every panel's options into _Access and persists it through
 * SGBDM.Action, then may ask for a binding request before closing.
 */
using LienSGBDM;
using Parametrage.AppAccess.Configurations;
using piu_ClientApi.ClientApi.Core;
using norroZo.Core;
using RepCommon;
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TemplateObjet.API;
using static LienSGBDM.SGBDM;
using static norroZo.Core.MetierAppAccess;

namespace Parametrage.AppAccess {
  internal class AppConfig : AvForm.VForm {
    /// <summary>
    /// Maps app Id to its options panel. Several Invest Ids can map to the same GenericDroit
    /// instance. Entries are never removed, so a deleted app's panel just stays hidden in groupCfg.
    /// </summary>
    private readonly Dictionary<string, IAppConfigControl> _ConfigsPanel = new Dictionary<string, IAppConfigControl>();
    
    private MetierAppAccess _Access;
    private AppInfo CurrentSelectedApp;
    /// <summary>
    /// Created lazily by the first Invest app that has no dedicated class, then shared by every
    /// later one.
    /// </summary>
    private GenericDroit genericdroit;

    private IContainer components;
    private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateCancel;
    private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateOk;
    private ZalvarenControl.VPanel panel1;
    private ZalvarenControl.VPanel panel2;
    private ZalvarenControl.VGroupBox groupCfg;
    private LienSGBDM.UIs.SchemaTextBox textBoxAssociationNom;
    private ZalvarenControl.VLabel label1;
    private LienSGBDM.UIs.FileSchema fileSchema1;
    private ZalvarenControl.VPanel vPanelMargeGauche;
    private ZalvarenControl.VPanel vPanelMargeDroit;
    private ZalvarenControl.VButton vButtonBind;
    private ZalvarenControl.VButton vButtonPause;
    private ZalvarenControl.VLabel label2;
    private AvTextBox.AvRechFile avRechercheAssociationNoProfil;
    private ZalvarenControl.VPanel vPanel1;
    private ZalvarenControl.VButton vButtonAddApp;
    private BrowseAppInfo browseAppInfo1;
    private Listes.BColumnHeader bColumnHeader1;
    private ZalvarenControl.VPanel panel3;
    private ZalvarenControl.VCheckBox noLauncherMode;
    private ZalvarenControl.VButton vButtonDelete;
    private ZalvarenControl.VCheckBox vCheckBoxModeTest;
    private ZalvarenControl.VLabel vLabelChoixService;
    private AvTextBox.AvRechFile avRechFileService;

    public AppConfig() {
      InitializeComponent();

      // Fills the first list column with the app Id. The AppInfo itself is read back from data[1]
      // on selection.
      browseAppInfo1.AppelLigneParLigne += delegate (List<AppInfo> items, AppInfo appInfo, Listes.BListViewItem listItem) {
        listItem.data[0].Text = appInfo.Id;
      };
    }

    public AppConfig(MetierAppAccess app): this() {
      _Access = app;

      // On creation the bind and pause buttons are hidden; Save offers binding itself when
      // isCreation is true.
      if (app.IsCreation()) {
        Text = app.IsApi ? 
          LoadResources.LoadPack.StringFormat("Configuration de la nouvelle association") : 
          LoadResources.LoadPack.StringFormat("Configuration du nouvel appareil");

        vButtonBind.Visible = false;
        vButtonPause.Visible = false;
      } else {
        Text = app.IsApi ? 
          LoadResources.LoadPack.StringFormat("Configuration de l'association «{0}»", app.GetAppAccessGuid()) : 
          LoadResources.LoadPack.StringFormat("Configuration de l'appareil «{0}»", app.GetAppAccessGuid());
      }

      // The service chooser and its label are shown only when the access is not IsOnlyRoot;
      // AppListRefresh repeats this after the app list changes.
      avRechFileService.Visible = !app.IsOnlyRoot;
      vLabelChoixService.Visible = avRechFileService.Visible;

      textBoxAssociationNom.Text = _Access.GetAppAccessTitle();

      //Si pas de profil déjà défini, on met le profil du replicateur courant
      if (_Access.GetAppAccessNoProfil() == 0) {
        // A stored profile or replicator number of 0 is treated as unset and replaced by the
        // current user's or service's value, so both choosers start with a real choice.
        _Access.SetAppAccessNoProfil(Convert.ToInt64(Replicateur.CurrentUser.No_Profil));
      }

      if (_Access.GetAppAccessNoRepReplicateur() == 0) {
        _Access.SetAppAccessNoRepReplicateur(Convert.ToInt64(Replicateur.CurrentService.NoReplicateur));
      }

      avRechFileService.ChoixNo = _Access.GetAppAccessNoRepReplicateur();
      avRechercheAssociationNoProfil.ChoixNo = _Access.GetAppAccessNoProfil();

      vCheckBoxModeTest.Checked = _Access.GetAppAccessTestMode();

      UpdatePauseButton();

      textBoxAssociationNom.Focus();

      CreateConfigPanels();

      // With no apps the list stays empty and no options panel is shown.
      if (_Access.AppsInfo.Length > 0) {
        AppListRefresh(_Access.AppsInfo[0]);
      }
    }

    /// <summary>
    /// Rebuilds the list from _Access.AppsInfo and remembers the row whose Id matches
    /// selectAppInfo. Only when such a row exists is it selected and its panel shown; otherwise the
    /// previous panel stays visible.
    /// </summary>
    private void AppListRefresh(AppInfo selectAppInfo) {
      //Rafraichissement de la liste des apps
      int positionItemToSelect = -1;
      browseAppInfo1.Items.Clear();
      foreach (AppInfo info in _Access.AppsInfo) {
        browseAppInfo1.AddLigne(info);
        if (info.Id == selectAppInfo.Id) {
          positionItemToSelect = browseAppInfo1.Items.Count - 1;
        }
      }
      if (positionItemToSelect >= 0) {
        browseAppInfo1.Refresh();
        browseAppInfo1.Selected = positionItemToSelect;
        ChangeConfigurationForApp(selectAppInfo);
      }
      avRechFileService.Visible = !_Access.IsOnlyRoot;
      vLabelChoixService.Visible = avRechFileService.Visible;

    }

    /// <summary>
    /// Adds a panel for each app Id not yet in _Access.AppsInfo's cache and toggles the app list
    /// column. It is called again after an add or delete so that modeLancer and the list's
    /// visibility follow the new app count.
    /// </summary>
    private void CreateConfigPanels() {
      AppInfo firstAppInfo = _Access.AppsInfo != null && _Access.AppsInfo.Length != 0 ? _Access.AppsInfo[0] : null;
      AppInfo.AppType type = firstAppInfo?.Type ?? default;

      // The list column is shown when there are two or more apps. It is also shown when the first
      // app's type is the default one, launcher mode is on and the app supports it (or there is no
      // app). Example: a single non-default-type app gives false and hides the list.
      bool modeLancer = _Access.GetAppAccessAppsId().Length > 1 || (type == default && _Access.GetAppAccessLauncherMode() && (firstAppInfo == null || firstAppInfo.SupportLauncherMode));
      vPanel1.Visible = modeLancer;
      noLauncherMode.Visible = false;

      //Ajout les écrans de config si il y en a qui n'ont pas été chargé
      //On a pas besoin d'enlever ceux qui ont été supprimé car ils sera caché
      foreach (AppInfo appInfo in _Access.AppsInfo) {
        if (!_ConfigsPanel.ContainsKey(appInfo.Id)) {
          IAppConfigControl config = null;

          // The class must live in this assembly under that exact namespace, have a public
          // parameterless constructor, implement IAppConfigControl and be a Control.
          System.Type configType = System.Reflection.Assembly.GetExecutingAssembly().GetType("Parametrage.AppAccess.Configurations." + appInfo.Id);
          if (configType != null) {
            config = Activator.CreateInstance(configType) as IAppConfigControl;
            
            // A failure to read options is logged and the panel is still added, showing whatever
            // values LoadOptions left.
            try {
                config.LoadOptions(_Access.GetAppAccessOptions());
            } catch (Exception e) {
                logger.ULog.AppLog.Error(e, "Erreur lors de la lecture des paramètres, des paramètres ont du être restaurés à leur valeur par défaut !");
            }

            Control control = (Control)config;
            int menu = vPanelMargeDroit.Width + vPanelMargeGauche.Width + (modeLancer ? vPanel1.Width : 0);
            // The dialog only grows, never shrinks. With margins 12 + 10 plus list 191 (menu 213)
            // and a 500×300 panel, the width becomes at least 713 and the height at least 200 +
            // max(300, 400) = 600.
            Size = new Size(Math.Max(Width, menu + control.Width), Math.Max(Height, 200 + Math.Max(control.Height, 400)));
            control.Dock = DockStyle.Fill;
            control.Visible = false;
            groupCfg.Controls.Add(control);
            _ConfigsPanel[appInfo.Id] = config;
          } else if (appInfo.Type == AppInfo.AppType.Invest) {//Génération auto pour les invest
            //L'application Invest est autogénérée aussi en fonction des droits
            if (genericdroit == null) {
              genericdroit = new GenericDroit();
              config = genericdroit;
              try {
                  config.LoadOptions(_Access.GetAppAccessOptions());
              } catch (Exception e) {
                  logger.ULog.AppLog.Error(e, "Erreur lors de la lecture des paramètres, des paramètres ont du être restaurés à leur valeur par défaut !");
              }
              Control control = (Control)config;
              int menu = vPanelMargeDroit.Width + vPanelMargeGauche.Width + (modeLancer ? vPanel1.Width : 0);
              Size = new Size(Math.Max(Width, menu + control.Width), Math.Max(Height, 200 + Math.Max(control.Height, 400)));

              control.Dock = DockStyle.Fill;
              control.Visible = false;

              //on charge les droits
              genericdroit.changeProfil(avRechercheAssociationNoProfil.NextGenChoix);
              // Each time the profile is validated, the rights are reloaded. BeginInvoke defers
              // this until the current event has finished.
              avRechercheAssociationNoProfil.DataValidated += (sender, e) => {
                BeginInvoke(new System.Threading.ThreadStart(() => {
                  genericdroit.changeProfil(avRechercheAssociationNoProfil.NextGenChoix);
                }));
              };

              groupCfg.Controls.Add(control);
            }

            //on ajoute l'app invest seulement s'il ya le droit
            genericdroit.Add(appInfo.Id);
            // Every Invest Id is registered in the shared GenericDroit and mapped to it, so
            // selecting any of them shows the same panel.
            _ConfigsPanel[appInfo.Id] = genericdroit;
          }
        }
      }
    }

    /// <summary>
    /// Hides every child of groupCfg, including panel3, then shows only the panel mapped to
    /// appInfo.Id. If no panel is mapped, the area stays empty. Layout is suspended during the
    /// switch and resumed in finally.
    /// </summary>
    private void ChangeConfigurationForApp(AppInfo appInfo) {

      CurrentSelectedApp = appInfo;
      SuspendLayout();
      try {
        // Deletion is allowed only while more than one app Id is attached, so at least one always
        // remains to select afterwards.
        vButtonDelete.Enabled = _Access.GetAppAccessAppsId().Length > 1 && appInfo != null;

        groupCfg.Text = $"Configuration de {appInfo.Title}";
        foreach (object o in groupCfg.Controls) {
          ((Control)o).Visible = false;
        }

        if (_ConfigsPanel.ContainsKey(appInfo.Id)) {
          Control c = _ConfigsPanel[appInfo.Id] as Control;
          if (c != null) {
            c.Visible = true;
          }
        }

      } finally {
        ResumeLayout(true);
      }
    }

    private void UpdatePauseButton() {
      vButtonPause.Text = _Access.GetAppAccessSuspended() ? "Reprendre" : "Suspendre";
      vButtonPause.ImageFromIconPack = _Access.GetAppAccessSuspended() ? "RepSync" : "RepBlocked";
    }

    private void vButtonTemplateCancel_Click(object sender, EventArgs e) {
      Close();
    }

    /// <summary>
    /// The header fields are written into _Access first. Launcher mode is forced off when a single
    /// app is created with "isolated app" ticked, or when the only app does not support it.
    /// </summary>
    private void Save(bool bind) {
      bool isCreation = _Access.IsCreation();
      AppBindResponse bindParams = null;

      _Access.SetAppAccessTitle(textBoxAssociationNom.Text);
      _Access.SetAppAccessNoProfil(avRechercheAssociationNoProfil.ChoixNo);
      _Access.SetAppAccessNoRepReplicateur(avRechFileService.ChoixNo);
      _Access.SetAppAccessTestMode(vCheckBoxModeTest.Checked);
      if (noLauncherMode.Checked && isCreation && _Access.GetAppAccessAppsId().Length == 1) {
        _Access.SetAppAccessLauncherMode(false);
      }
      if (_Access.GetAppAccessAppsId().Length == 1 && !_Access.AppsInfo[0].SupportLauncherMode) {
        _Access.SetAppAccessLauncherMode(false);
      }

      Dictionary<string, AppInfo> appInfoById = new Dictionary<string, AppInfo>();
      foreach (AppInfo i in _Access.AppsInfo) {
        appInfoById[i.Id] = i;
      }

      Dictionary<string, IAppConfig> options = new Dictionary<string, IAppConfig>();
      foreach (string appId in _Access.GetAppAccessAppsId()) {
        if (_ConfigsPanel.ContainsKey(appId) && _ConfigsPanel[appId] != null) {
          // Each panel adds its entries to the shared options dictionary. The first panel refusing
          // (false) is brought into view and the save stops before SetAppAccessOptions and
          // Sauvegarde run. A shared GenericDroit is asked once per Invest Id.
          if (!_ConfigsPanel[appId].SaveOptions(options)) {
            ChangeConfigurationForApp(appInfoById[appId]);
            return;
          }
        }
      }
      _Access.SetAppAccessOptions(options);

      // Sauvegarde runs inside SGBDM.Action. The second lambda then decides between closing and
      // asking for a binding request.
      SGBDM.Action(FindForm(),
         c => {
           _Access.Sauvegarde(c, ikToState: true);
         },
         t => {
           // Ne rien faire ici pour ne rien perdre !!

           if (isCreation | bind) {
             // Binding is requested for a new access or an explicit re-association. The recipients
             // come from AppChooseBindTo and are sent with the access GUID through
             // ClientCore.AppPutBinding.
             AppChooseBindTo bind_to = new AppChooseBindTo(_Access);
             bind_to.ApresParentReactive += delegate (object e, EventArgs s) {
               if (bind_to.IsOk) {
                 string sendto = bind_to.Destinataires;
                 SGBDM.Action(FindForm(),
                     c => {
                       bindParams = c.APIs.GetApi<ClientCore>().AppPutBinding(_Access.GetAppAccessGuid(), sendto);
                     },
                     t2 => {
                       // A non-null response shows the confirmation and closes only on creation. A
                       // null response closes at once. If the user does not confirm in
                       // AppChooseBindTo, the dialog stays open.
                       if (bindParams != null) {
                         MessageBox.Show($"Votre demande de jumelage a été transmise au site central. Lorsqu'elle aura été traitée par le système, '{sendto}' recevra un message avec toutes les informations nécessaires pour effectuer le jumelage.", "Demande de jumelage envoyée !", MessageBoxButtons.OK);
                         if (isCreation) {
                           Close();
                         }
                       } else {
                         Close();
                       }
                     });

               }
             };
             bind_to.ShowOwned(this);
           } else {
             Close();
           }
         });
    }

    private void vButtonTemplateOk_Click(object sender, EventArgs e) {
      // A binding request is offered automatically only for a new access; existing ones go through
      // the re-associate button.
      Save(_Access.IsCreation());
    }

    private void vButtonBind_Click(object sender, EventArgs e) {
      // Re-association asks for confirmation, then saves with bind forced to true.
      if (MessageBox.Show("La réassociation va définitivement désactiver l'ancien accès.\r\nSouhaitez-vous continuer ?", "Attention", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes) {
        Save(true);
      }
    }

    private void vButtonPause_Click(object sender, EventArgs e) {
      // Toggles the suspended flag and saves it with ikToState false, then refreshes the button
      // text and icon to the new state.
      SGBDM.Action(FindForm(),
          c => {
            _Access.SetAppAccessSuspended(!_Access.GetAppAccessSuspended());
            _Access.Sauvegarde(c, ikToState: false);
          },
          t => { UpdatePauseButton(); });
    }

    private void vButtonAddApp_Click(object sender, EventArgs e) {
      // The first app's type and the current Ids are passed to AppChoice. After it closes, a
      // chosen app is added, given a panel and selected in the list.
      AppInfo.AppType type = _Access.AppsInfo != null && _Access.AppsInfo.Length != 0 ? _Access.AppsInfo[0].Type : default;
      AppChoice appChoice = new AppChoice(type, true, new HashSet<string>(_Access.GetAppAccessAppsId()));
      appChoice.FormClosed += (snd, ea) => {
        if (appChoice.ChoosenApp != null) {
          _Access.AddAppAccessAppId(appChoice.ChoosenApp.Id);
          CreateConfigPanels();
          AppListRefresh(appChoice.ChoosenApp);
        }
      };
      appChoice.ShowOwned(this);
    }

    private void browseAppInfo1_SelectedIndexChanged(object sender, EventArgs e) {
      if (browseAppInfo1.SelectedItem != null) {
        // The AppInfo is stored in data[1] of each row. Rows without one are ignored.
        AppInfo info = browseAppInfo1.SelectedItem.data[1].donnee as AppInfo;
        if (info != null) {
          ChangeConfigurationForApp(info);
        }
      }
    }

    private void vButtonDelete_Click(object sender, EventArgs e) {
      if (MessageBox.Show($"Vous êtes sur le point de supprimer l'application {CurrentSelectedApp.Title} de l'appareil {textBoxAssociationNom.Text}, souhaitez-vous continuer ?", "Suppression ?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
        String oldId = CurrentSelectedApp.Id;
        // The Id is also removed from the shared GenericDroit, so the rights panel no longer
        // covers that app. The panels are then rebuilt and the first remaining app is selected.
        _Access.RemoveAppAccessAppId(oldId);
        if (genericdroit != null) {
          genericdroit.Remove(oldId);
        }
        CreateConfigPanels();
        AppListRefresh(_Access.AppsInfo[0]);
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the fixed layout. groupCfg is added to Controls first, so that it fills whatever
    /// space the top, bottom and side panels leave, since WinForms docks the last-added control
    /// first.
    /// </summary>
    private void InitializeComponent() {
      components = new Container();
      vButtonTemplateCancel = new ZalvarenControl.Templates.VButtonTemplate();
      vButtonTemplateOk = new ZalvarenControl.Templates.VButtonTemplate();
      panel1 = new ZalvarenControl.VPanel();
      vLabelChoixService = new ZalvarenControl.VLabel();
      avRechFileService = new AvTextBox.AvRechFile();
      label2 = new ZalvarenControl.VLabel();
      avRechercheAssociationNoProfil = new AvTextBox.AvRechFile();
      textBoxAssociationNom = new LienSGBDM.UIs.SchemaTextBox();
      fileSchema1 = new LienSGBDM.UIs.FileSchema(components);
      label1 = new ZalvarenControl.VLabel();
      panel2 = new ZalvarenControl.VPanel();
      vCheckBoxModeTest = new ZalvarenControl.VCheckBox();
      noLauncherMode = new ZalvarenControl.VCheckBox();
      vButtonPause = new ZalvarenControl.VButton();
      vButtonBind = new ZalvarenControl.VButton();
      groupCfg = new ZalvarenControl.VGroupBox();
      panel3 = new ZalvarenControl.VPanel();
      vButtonDelete = new ZalvarenControl.VButton();
      vPanelMargeGauche = new ZalvarenControl.VPanel();
      vPanelMargeDroit = new ZalvarenControl.VPanel();
      vPanel1 = new ZalvarenControl.VPanel();
      browseAppInfo1 = new BrowseAppInfo();
      bColumnHeader1 = new Listes.BColumnHeader();
      vButtonAddApp = new ZalvarenControl.VButton();
      panel1.SuspendLayout();
      panel2.SuspendLayout();
      groupCfg.SuspendLayout();
      vPanel1.SuspendLayout();
      SuspendLayout();

      vToolTip.AutoPopDelay = 6200;

      // vButtonTemplateCancel
      vButtonTemplateCancel.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Cancel;
      vButtonTemplateCancel.Location = new Point(532, 13);
      vButtonTemplateCancel.Name = "vButtonTemplateCancel";
      vButtonTemplateCancel.TabIndex = 3;
      vToolTip.SetToolTip(vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
      vButtonTemplateCancel.UseVisualStyleBackColor = true;
      vButtonTemplateCancel.Click += vButtonTemplateCancel_Click;

      // vButtonTemplateOk
      vButtonTemplateOk.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Ok;
      vButtonTemplateOk.Location = new Point(613, 13);
      vButtonTemplateOk.Name = "vButtonTemplateOk";
      vButtonTemplateOk.TabIndex = 0;
      vToolTip.SetToolTip(vButtonTemplateOk, "Valide les modifications et ferme la fenêtre");
      vButtonTemplateOk.UseVisualStyleBackColor = true;
      vButtonTemplateOk.Click += vButtonTemplateOk_Click;

      // panel1
      panel1.Controls.Add(vLabelChoixService);
      panel1.Controls.Add(avRechFileService);
      panel1.Controls.Add(label2);
      panel1.Controls.Add(avRechercheAssociationNoProfil);
      panel1.Controls.Add(textBoxAssociationNom);
      panel1.Controls.Add(label1);
      panel1.Dock = DockStyle.Top;
      panel1.Location = new Point(2, 2);
      panel1.Name = "panel1";
      panel1.Size = new Size(700, 57);
      panel1.TabIndex = 0;
      vToolTip.SetToolTip(panel1, "");

      // vLabelChoixService
      vLabelChoixService.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      vLabelChoixService.AutoSize = true;
      vLabelChoixService.Location = new Point(278, 10);
      vLabelChoixService.Name = "vLabelChoixService";
      vLabelChoixService.Size = new Size(177, 13);
      vLabelChoixService.TabIndex = 4;
      vLabelChoixService.Text = "Cet appareil est associé au service :";
      vToolTip.SetToolTip(vLabelChoixService, "");

      // avRechFileService
      avRechFileService.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      avRechFileService.BackColor = SystemColors.Control;
      avRechFileService.FormSize = new Size(0, 0);
      avRechFileService.IgnoreRef = "";
      avRechFileService.Location = new Point(278, 29);
      avRechFileService.MaxLength = 0;
      avRechFileService.Name = "avRechFileService";
      avRechFileService.Size = new Size(202, 23);
      avRechFileService.TabIndex = 5;
      avRechFileService.TableToUse = AvTextBox.AvRechFile.table.Replicateur;
      vToolTip.SetToolTip(avRechFileService, "");

      // label2
      label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      label2.AutoSize = true;
      label2.Location = new Point(486, 10);
      label2.Name = "label2";
      label2.Size = new Size(165, 13);
      label2.TabIndex = 2;
      label2.Text = "Cet appareil est associé au profil :";
      vToolTip.SetToolTip(label2, "");

      // avRechercheAssociationNoProfil
      avRechercheAssociationNoProfil.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      avRechercheAssociationNoProfil.BackColor = SystemColors.Control;
      avRechercheAssociationNoProfil.FormSize = new Size(0, 0);
      avRechercheAssociationNoProfil.IgnoreRef = "";
      avRechercheAssociationNoProfil.Location = new Point(486, 29);
      avRechercheAssociationNoProfil.MaxLength = 0;
      avRechercheAssociationNoProfil.Name = "avRechercheAssociationNoProfil";
      avRechercheAssociationNoProfil.Size = new Size(202, 23);
      avRechercheAssociationNoProfil.TabIndex = 3;
      avRechercheAssociationNoProfil.TableToUse = AvTextBox.AvRechFile.table.Profil;
      vToolTip.SetToolTip(avRechercheAssociationNoProfil, "");

      // textBoxAssociationNom
      textBoxAssociationNom.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      textBoxAssociationNom.Champs = "nom";
      textBoxAssociationNom.FileSchema = fileSchema1;
      textBoxAssociationNom.ForceColor = false;
      textBoxAssociationNom.Location = new Point(12, 29);
      textBoxAssociationNom.Name = "textBoxAssociationNom";
      textBoxAssociationNom.Size = new Size(260, 20);
      textBoxAssociationNom.SupportTransparency = false;
      textBoxAssociationNom.TabIndex = 1;
      textBoxAssociationNom.TextInterieur = "";
      vToolTip.SetToolTip(textBoxAssociationNom, "");

      // fileSchema1
      fileSchema1.Table = "app_externe";

      // label1
      label1.AutoSize = true;
      label1.Location = new Point(9, 13);
      label1.Name = "label1";
      label1.Size = new Size(94, 13);
      label1.TabIndex = 0;
      label1.Text = "Nom de l'appareil :";
      vToolTip.SetToolTip(label1, "");

      // panel2
      panel2.Controls.Add(vCheckBoxModeTest);
      panel2.Controls.Add(noLauncherMode);
      panel2.Controls.Add(vButtonPause);
      panel2.Controls.Add(vButtonBind);
      panel2.Controls.Add(vButtonTemplateCancel);
      panel2.Controls.Add(vButtonTemplateOk);
      panel2.Dock = DockStyle.Bottom;
      panel2.Location = new Point(2, 375);
      panel2.Name = "panel2";
      panel2.Size = new Size(700, 48);
      panel2.TabIndex = 3;
      vToolTip.SetToolTip(panel2, "");

      // vCheckBoxModeTest
      vCheckBoxModeTest.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      vCheckBoxModeTest.AutoSize = true;
      vCheckBoxModeTest.ImageFromIconPack = null;
      vCheckBoxModeTest.Location = new Point(238, 17);
      vCheckBoxModeTest.Name = "vCheckBoxModeTest";
      vCheckBoxModeTest.Size = new Size(288, 17);
      vCheckBoxModeTest.TabIndex = 5;
      vCheckBoxModeTest.Text = "Cet accès n'est valable qu'en mode isolé (mode de test)";
      vToolTip.SetToolTip(vCheckBoxModeTest, "");
      vCheckBoxModeTest.UseVisualStyleBackColor = true;

      // noLauncherMode
      noLauncherMode.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      noLauncherMode.AutoSize = true;
      noLauncherMode.ImageFromIconPack = null;
      noLauncherMode.Location = new Point(12, 17);
      noLauncherMode.Name = "noLauncherMode";
      noLauncherMode.Size = new Size(167, 17);
      noLauncherMode.TabIndex = 4;
      noLauncherMode.Text = "Installer une application isolée";
      vToolTip.SetToolTip(noLauncherMode, "Ne pas installer le lanceur d'application pour cet appareil");
      noLauncherMode.UseVisualStyleBackColor = true;
      noLauncherMode.Visible = false;

      // vButtonPause
      vButtonPause.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      vButtonPause.IconSize = 32;
      vButtonPause.ImageAlign = ContentAlignment.MiddleLeft;
      vButtonPause.ImageFromIconPack = "RepSync";
      vButtonPause.Location = new Point(12, 13);
      vButtonPause.MultiLineLabel = true;
      vButtonPause.Name = "vButtonPause";
      vButtonPause.Size = new Size(94, 23);
      vButtonPause.TabIndex = 2;
      vButtonPause.Text = "Suspendre";
      vToolTip.SetToolTip(vButtonPause, "");
      vButtonPause.UseVisualStyleBackColor = true;
      vButtonPause.Click += vButtonPause_Click;

      // vButtonBind
      vButtonBind.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      vButtonBind.IconSize = 32;
      vButtonBind.ImageAlign = ContentAlignment.MiddleLeft;
      vButtonBind.ImageFromIconPack = "licence";
      vButtonBind.Location = new Point(112, 13);
      vButtonBind.MultiLineLabel = true;
      vButtonBind.Name = "vButtonBind";
      vButtonBind.Size = new Size(107, 23);
      vButtonBind.TabIndex = 1;
      vButtonBind.Text = "Ré-associer";
      vToolTip.SetToolTip(vButtonBind, "");
      vButtonBind.UseVisualStyleBackColor = true;
      vButtonBind.Click += vButtonBind_Click;

      // groupCfg
      groupCfg.BackColor = SystemColors.Control;
      groupCfg.Controls.Add(panel3);
      groupCfg.Dock = DockStyle.Fill;
      groupCfg.Location = new Point(203, 59);
      groupCfg.Name = "groupCfg";
      groupCfg.Size = new Size(487, 316);
      groupCfg.TabIndex = 8;
      groupCfg.TabStop = false;
      vToolTip.SetToolTip(groupCfg, "");

      // panel3
      panel3.BackColor = SystemColors.Control;
      panel3.Dock = DockStyle.Fill;
      panel3.Location = new Point(3, 16);
      panel3.Name = "panel3";
      panel3.Size = new Size(481, 297);
      panel3.TabIndex = 9;
      vToolTip.SetToolTip(panel3, "");

      // vButtonDelete
      vButtonDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      vButtonDelete.Enabled = false;
      vButtonDelete.IconSize = 16;
      vButtonDelete.ImageAlign = ContentAlignment.MiddleLeft;
      vButtonDelete.ImageFromIconPack = "empty_trash";
      vButtonDelete.Location = new Point(157, 284);
      vButtonDelete.MultiLineLabel = true;
      vButtonDelete.Name = "vButtonDelete";
      vButtonDelete.Size = new Size(28, 26);
      vButtonDelete.TabIndex = 5;
      vToolTip.SetToolTip(vButtonDelete, "Supprimer l'application de l'appareil");
      vButtonDelete.UseVisualStyleBackColor = true;
      vButtonDelete.Click += vButtonDelete_Click;

      // vPanelMargeGauche
      vPanelMargeGauche.Dock = DockStyle.Left;
      vPanelMargeGauche.Location = new Point(193, 59);
      vPanelMargeGauche.Name = "vPanelMargeGauche";
      vPanelMargeGauche.Size = new Size(10, 316);
      vPanelMargeGauche.TabIndex = 10;
      vToolTip.SetToolTip(vPanelMargeGauche, "");

      // vPanelMargeDroit
      vPanelMargeDroit.Dock = DockStyle.Right;
      vPanelMargeDroit.Location = new Point(690, 59);
      vPanelMargeDroit.Name = "vPanelMargeDroit";
      vPanelMargeDroit.Size = new Size(12, 316);
      vPanelMargeDroit.TabIndex = 11;
      vToolTip.SetToolTip(vPanelMargeDroit, "");

      // vPanel1
      vPanel1.BackColor = SystemColors.Control;
      vPanel1.Controls.Add(vButtonDelete);
      vPanel1.Controls.Add(browseAppInfo1);
      vPanel1.Controls.Add(vButtonAddApp);
      vPanel1.Dock = DockStyle.Left;
      vPanel1.Location = new Point(2, 59);
      vPanel1.Name = "vPanel1";
      vPanel1.Size = new Size(191, 316);
      vPanel1.TabIndex = 9;
      vToolTip.SetToolTip(vPanel1, "");

      // browseAppInfo1
      browseAppInfo1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      browseAppInfo1.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
      browseAppInfo1.BackColor_ligne2 = SystemColors.Window;
      browseAppInfo1.BClone = null;
      browseAppInfo1.BCreer = null;
      browseAppInfo1.BModifier = null;
      browseAppInfo1.BSelect = null;
      browseAppInfo1.BSupprimer = null;
      browseAppInfo1.ColorDisable = SystemColors.GrayText;
      browseAppInfo1.ColorFondTotal = SystemColors.Window;
      browseAppInfo1.ColorGrille = Color.LightGray;
      browseAppInfo1.ColorPreSelectFond = Color.FromArgb(224, 238, 249);
      browseAppInfo1.ColorSelectContour = SystemColors.Highlight;
      browseAppInfo1.ColorSelectFond = Color.FromArgb(160, 208, 246);
      browseAppInfo1.ColorTotal = SystemColors.WindowText;
      browseAppInfo1.Columns.AddRange(new Listes.BColumnHeader[] { bColumnHeader1 });
      browseAppInfo1.FenetrePop = false;
      browseAppInfo1.ForeColor_ligne1 = SystemColors.WindowText;
      browseAppInfo1.ForeColor_ligne2 = SystemColors.WindowText;
      browseAppInfo1.Location = new Point(12, 6);
      browseAppInfo1.Metro = false;
      browseAppInfo1.Name = "browseAppInfo1";
      browseAppInfo1.Quarantaine = false;
      browseAppInfo1.SelectNiveauTree = 0;
      browseAppInfo1.Size = new Size(173, 272);
      browseAppInfo1.TabIndex = 0;
      browseAppInfo1.TailleHeader = 20;
      browseAppInfo1.Tailleligne = 18;
      browseAppInfo1.TailleSupHeader = 20;
      browseAppInfo1.Text = "browseAppInfo1";
      vToolTip.SetToolTip(browseAppInfo1, "");
      browseAppInfo1.TreeColumn = null;
      browseAppInfo1.TypeFormSaisie = "";
      browseAppInfo1.SelectedIndexChanged += browseAppInfo1_SelectedIndexChanged;

      // bColumnHeader1
      bColumnHeader1.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      bColumnHeader1.ColForeColor = Color.Black;
      bColumnHeader1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      bColumnHeader1.ForeColor = SystemColors.ControlText;
      bColumnHeader1.IconPackImg = null;
      bColumnHeader1.ListView = browseAppInfo1;
      bColumnHeader1.MargeColumn = new Rectangle(0, 0, 0, 0);
      bColumnHeader1.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      bColumnHeader1.Text = "Applications installées";
      bColumnHeader1.Width = 165;

      // vButtonAddApp
      vButtonAddApp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      vButtonAddApp.IconSize = 32;
      vButtonAddApp.ImageAlign = ContentAlignment.MiddleLeft;
      vButtonAddApp.ImageFromIconPack = "InclureIcon";
      vButtonAddApp.Location = new Point(12, 284);
      vButtonAddApp.MultiLineLabel = true;
      vButtonAddApp.Name = "vButtonAddApp";
      vButtonAddApp.Size = new Size(145, 26);
      vButtonAddApp.TabIndex = 4;
      vButtonAddApp.Text = "Ajouter une app.";
      vToolTip.SetToolTip(vButtonAddApp, "");
      vButtonAddApp.UseVisualStyleBackColor = true;
      vButtonAddApp.Click += vButtonAddApp_Click;

      // AppConfig
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(704, 425);
      Controls.Add(groupCfg);
      Controls.Add(vPanelMargeDroit);
      Controls.Add(vPanelMargeGauche);
      Controls.Add(vPanel1);
      Controls.Add(panel2);
      Controls.Add(panel1);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimumSize = new Size(720, 250);
      Name = "AppConfig";
      Text = "Paramètres pour l'appareil";
      vToolTip.SetToolTip(this, "");
      panel1.ResumeLayout(false);
      panel1.PerformLayout();
      panel2.ResumeLayout(false);
      panel2.PerformLayout();
      groupCfg.ResumeLayout(false);
      vPanel1.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
