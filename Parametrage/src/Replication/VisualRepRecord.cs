/*
 * Creates, updates and deletes rows of rep_replicateur, each describing a replication service:
 * host, port, store, parent replicator, certificate, store-group filters, and an XML-serialized
 * RepRemoteConfig holding the service options. ReceiptSQLData loads a row into the controls, and
 * Publish copies _LoadedConfig onto the options tab. CheckData rebuilds a fresh RepRemoteConfig
 * from the controls, flags every bad field and serializes the result into _WantToSaveConfig, which
 * FillFields then writes with the other columns for the insert or update instruction. The
 * certificate is held in _LoadedCertif and can come from the stored row, a file, the running
 * service or a store chooser; every path that sets it ends in PublishCertificate, which refreshes
 * the certificate label and view button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml.Serialization;
using AvForm;
using AvForm.FormFlottante;
using AvTextBox;
using DesignProgress;
using LienSGBDM;
using logger;
using NetworkLayer.Utilitaires;
using norroZo.Utilitaire;
using RepClient;
using RepClient.Utilitaires;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateRecord;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Parametrage.Replication
{
    public class VisualRepRecord : RecordSQLObject
    {

        /// <summary>
        /// Certificate currently shown and saved; null means none or unreadable, which CheckData
        /// rejects and PublishCertificate reports.
        /// </summary>
        private X509Certificate2 _LoadedCertif = null;

        /// <summary>
        /// Designer container; Dispose releases it, including the FileSchema built with it.
        /// </summary>
        private IContainer components;

        private ConteneurTabForm conteneurTabForm;

        private VTabPage tabPage1;

        private VTabPage tabPage2;

        private VGroupBox vGroupBox1;

        private VLabel vLabelCertif;

        private VButton vButton1;

        private VButton vButton3;

        private VExplainations vExplainations1;

        private VLabel vLabel1;

        private VGroupBox vGroupBox2;

        private VTextBox vTextBox2;

        private VTextBox vTextBox1;

        private VLabel vLabel2;

        private VGroupBox vGroupBox3;

        private AvTextBox.AvRechFile avRechFile1;

        private VLabel vLabel9;

        private VLabel vLabel6;

        private VLabel vLabel4;

        private VCheckBox vCheckBox3;

        private VTextBox vTextBox3;

        private VCheckBox vCheckBox4;

        private VTextBox vTextBox6;

        private VTextBox vTextBox4;

        private VLabel vLabel12;

        private VLabel vLabel8;

        private VLabel vLabel7;

        private VLabel vLabel13;

        private VTextBox vTextBox11;

        private VTextBox vTextBox10;

        private VTextBox vTextBox9;

        private VTextBox vTextBox8;

        private VContextMenu vContextMenu1;

        private VMenuItem vMenuItem1;

        private VMenuItem vMenuItem2;

        private AvTextBox.AvRechFile avRechFileRep;

        private VLabel vLabel14;

        private VTextBox vTextBox13;

        private VRetractGroup2 vRetractGroup21;

        private VRetractGroup2 vRetractGroup22;

        private VRetractGroup2 vRetractGroup23;

        private VRetractGroup2 vRetractGroup24;

        private VLabel vLabel15;

        private VLabel vLabel16;

        private VTextBox vTextBoxSmtpHost;

        private VTextBox vTextBoxSmtpPort;

        private VMenuItem menuItem1;

        private VMenuItem menuItemDepuisStore;

        private VButton vButtonDelock;

        private VCheckBox vCheckBoxProxySync;

        private VLabel vLabel17;

        private VTextBox vTextBoxSmtpPassword;

        private VLabel vLabel11;

        private VTextBox vTextBoxSmtpUser;

        private VCheckBox vCheckBoxSmtpSSL;

        private VCheckBox vCheckBoxProxySyncLan;

        private VLabel vLabel19;

        private VTextBox vTextBoxNbSQL;

        private VLabel vLabel20;

        private VTextBox vTextBoxRepCharge;

        private VGroupBox vGroupBox4;

        private VCheckBox vCheckBoxDeAct;

        private AvTextBox.AvRechFile avRechFileGroupeMagasins;

        private LienSGBDM.UIs.FileSchema fileSchemaGroupeMagasins;

        private VCheckBox vCheckPartielle;

        private VLabel vLabel21;

        private VTextBox vTextBoxOPCCD;

        private VTabPage vTabPageFRep;

        private VExplainations vExplainations2;

        private VExplainations vExplainations3;

        private VGroupBox vGroupBox6;

        private VCheckBox vCheckBoxRF_Inv;

        private VGroupBox vGroupBox5;

        private VCheckBox vCheckBoxRF_O;

        private VExplainations vExplainations4;

        private VLabel vLabel22;

        private VLabel vLabel3;

        private AvTextBox.AvRechFile avRechFileGroupeMagasinsCli;

        /// <summary>
        /// Options read from the row's XML column; starts as defaults so the constructor's Publish
        /// fills a new record with RepRemoteConfig's default values.
        /// </summary>
        private RepRemoteConfig _LoadedConfig = new RepRemoteConfig();

        /// <summary>
        /// XML produced by the last CheckData and read by FillFields; CheckData resets it to empty
        /// before rebuilding it.
        /// </summary>
        private string _WantToSaveConfig = "";

        public VisualRepRecord()
        {
            // Publish runs after the host and port are locked, so the designer texts ("localhost",
            // "3000", "7" and so on) are replaced by the default config values before the form is
            // shown.
            InitializeComponent();

            // Host and port stay read-only on an existing record until GetTitleOnCreate or the
            // unlock button enables them.
            vTextBox1.Enabled = false;
            vTextBox2.Enabled = false;
            menuItemDepuisStore.Text = menuItemDepuisStore.Text.Replace("ZALVAREN Informatique", LoadResources.LoadPack.PublisherName);
            Publish();
        }

        protected override RepPriorities GetOpPriority()
        {
            return RepPriorities.LowPriority;
        }

        /// <summary>
        /// Besides giving the title, this unlocks host and port for a new record and disables the
        /// unlock button, which would have nothing to unlock.
        /// </summary>
        protected override string GetTitleOnCreate()
        {
            vTextBox1.Enabled = true;
            vTextBox2.Enabled = true;
            vButtonDelock.Enabled = false;
            return LoadResources.LoadPack.Translate("Ajout d'un serveur de réplication");
        }

        protected override string GetTitleOnUpdate()
        {
            return LoadResources.LoadPack.Translate("Configuration d'un serveur de réplication");
        }

        /// <summary>
        /// Builds the column list shared by insert (create true) and update (create false); it
        /// reads _WantToSaveConfig, so the XML saved is whatever the preceding CheckData produced.
        /// </summary>
        protected Fields FillFields(bool create)
        {
            string certData = "";
            if (_LoadedCertif != null)
            {
                // Only the public certificate is kept (Mono refuses PrivateKey = null; a copy of the raw data has no key).
                _LoadedCertif = new X509Certificate2(_LoadedCertif.RawData);
                // Stored as base64 of the DER certificate export; ReceiptSQLData decodes column 6
                // with Convert.FromBase64String. With no certificate the column gets an empty
                // string.
                certData = Convert.ToBase64String(_LoadedCertif.Export(X509ContentType.Cert));
            }
            Fields champs = new Fields();
            champs.Add(new Field[]
            {
            new Field("complete_name", vTextBox13.Text.Trim().ToLower()),
            new Field("url", vTextBox1.Text.ToLower().Trim().ToLower()),
            new Field("port", Convert.ToInt32(vTextBox2.Text.Trim())),
            new Field("no_magasin", avRechFile1.Choix),
            new Field("pem_certificate", certData),
            new Field("repconf", _WantToSaveConfig)
            });
            // The suspended flag is written only on update. When checked, the field carries
            // operator "|" with value 1; otherwise operator "&" with value "~1". ReceiptSQLData
            // treats any nonzero action column as suspended.
            if (!create)
            {
                UField champAction = new UField("action", 1, "+", "");
                if (vCheckBoxDeAct.Checked)
                {
                    champAction.Action = "|";
                }
                else
                {
                    champAction.Action = "&";
                    champAction.Value = "~1";
                }
                champs.Add(champAction);
            }
            // An empty group choice is sent as the "%nil%" marker, not as an empty string.
            if (avRechFileGroupeMagasins.Choix == "")
            {
                champs.Add(new Field("no_groupe_magasins", "%nil%"));
            }
            else
            {
                champs.Add(new Field("no_groupe_magasins", avRechFileGroupeMagasins.Choix));
            }
            if (avRechFileGroupeMagasinsCli.Choix == "")
            {
                champs.Add(new Field("no_groupe_magasins_cli", "%nil%"));
            }
            else
            {
                champs.Add(new Field("no_groupe_magasins_cli", avRechFileGroupeMagasinsCli.Choix));
            }
            // Unlike the group columns, no_replicateur_maitre is left out of the list entirely
            // when no parent is chosen.
            if (avRechFileRep.Choix != "")
            {
                champs.Add(new Field("no_replicateur_maitre", avRechFileRep.Choix));
            }
            return champs;
        }

        /// <summary>
        /// The insert is logged to the audit trail before it is returned. Any cron-task
        /// instructions created for the new service are nested inside it, so they travel with the
        /// insert.
        /// </summary>
        protected override Instruction InstructionAdd()
        {
            Instruction instruction = new InstructionInsert("rep_replicateur", FillFields(create: true));

            new ContexteFrontEnd(new ProgressTraitment(LoadResources.LString.From(""), null, null)).Logs.NF525.Audit126_AjoutPointDeVente(string.Format("Ajout du service de réplication : {0}", vTextBox13.Text.Trim().ToLower()));

            Instructions instructions = CronTache.CreateCronTaskForNewRep(SGBDM.Replicateur.CurrentUser.No_Profil, SGBDM.Replicateur.CurrentUser.Name, false);
            if (instructions != null)
            {
                instruction.Instructions.Add(instructions);
            }
            return instruction;
        }

        protected override string GetSQLTableName()
        {
            return "rep_replicateur";
        }

        /// <summary>
        /// The row is targeted through the base class's _Reference; the reference parameter is not
        /// read.
        /// </summary>
        protected override Instruction InstructionUpdate(string reference)
        {
            return new InstructionUpdate("rep_replicateur", FillFields(create: false), Convert.ToString(_Reference));
        }

        /// <summary>
        /// The audit entry is written before the delete instruction is returned to the caller.
        /// </summary>
        protected override Instruction InstructionDelete(string reference, string Quarantaine)
        {
            new ContexteFrontEnd(new ProgressTraitment(LoadResources.LString.From(""), null, null)).Logs.NF525.Audit127_SuppressionPointDeVente(string.Format("Suppression définitive du service : {0}", reference));
            return new InstructionDelete("rep_replicateur", reference);
        }

        /// <summary>
        /// The view button is enabled only while a certificate is held. Its label shows issuer,
        /// owner host, expiry and thumbprint.
        /// </summary>
        public void PublishCertificate()
        {
            if (_LoadedCertif == null)
            {
                vButton3.Enabled = false;
                vLabelCertif.Text = LoadResources.LoadPack.Translate("Certificat inexistant ou illisible!");
                return;
            }
            vButton3.Enabled = true;
            vLabelCertif.Text = LoadResources.LoadPack.StringFormat("Certificat d'authentification délivré par {0} pour {1} valide jusqu'au {2}.\nEmprunte : {3}", X509Utils.GetCertIssuerName(_LoadedCertif), X509Utils.GetCertOwnerHost(_LoadedCertif), _LoadedCertif.GetExpirationDateString(), _LoadedCertif.Thumbprint);
        }

        /// <summary>
        /// Copies _LoadedConfig onto the controls and then refreshes the certificate display; it is
        /// called from the constructor and at the end of ReceiptSQLData.
        /// </summary>
        public void Publish()
        {
            vCheckBox3.Checked = _LoadedConfig.AutoUpdate;
            vCheckBox4.Checked = _LoadedConfig.EnableZipping;
            // Log retention under 30 days shows 365 instead. For example, a stored 7 displays 365,
            // and a stored 45 displays 45.
            vTextBox3.Text = Convert.ToString((_LoadedConfig.LogKeepInDays >= 30) ? _LoadedConfig.LogKeepInDays : 365);
            vTextBox4.Text = Convert.ToString(_LoadedConfig.SyncReconnectWait);
            vTextBox6.Text = Convert.ToString(_LoadedConfig.OperationTimeout);
            vTextBox8.Text = Convert.ToString(_LoadedConfig.LoginTimeOut);
            vTextBox9.Text = Convert.ToString(_LoadedConfig.BadPasswordDelay);
            vTextBox10.Text = Convert.ToString(_LoadedConfig.BadPasswordAccepted);
            vTextBox11.Text = Convert.ToString(_LoadedConfig.IdleTimeOut);
            vTextBox13.Text = Convert.ToString(_LoadedConfig.RepAlias);
            vTextBoxOPCCD.Text = Convert.ToString(_LoadedConfig.MaxConcurrentOperationsDispatch);
            vTextBoxNbSQL.Text = Convert.ToString(_LoadedConfig.MaxSqlConnections);
            vCheckBoxSmtpSSL.Checked = _LoadedConfig.SmtpSSL;
            vTextBoxSmtpUser.Text = _LoadedConfig.SmtpUser;
            vTextBoxSmtpPassword.Text = _LoadedConfig.SmtpPassword;
            vTextBoxSmtpHost.Text = _LoadedConfig.SmtpHost;
            vTextBoxSmtpPort.Text = Convert.ToString(_LoadedConfig.SmtpPort);
            vCheckBoxProxySync.Checked = _LoadedConfig.UseProxyForSyncIfAvailable;
            // The check box shows the inverse of DisableProxyForSyncOnLAN; CheckData inverts it
            // back when saving.
            vCheckBoxProxySyncLan.Checked = !_LoadedConfig.DisableProxyForSyncOnLAN;
            vCheckPartielle.Checked = _LoadedConfig.RepFiltreMagasin;
            // JobType None checks both filter boxes. Otherwise each box reflects its own flag, for
            // example Orders alone checks only vCheckBoxRF_O.
            vCheckBoxRF_O.Checked = _LoadedConfig.JobType == JobTypes.None || (_LoadedConfig.JobType & JobTypes.Orders) > JobTypes.None;
            vCheckBoxRF_Inv.Checked = _LoadedConfig.JobType == JobTypes.None || (_LoadedConfig.JobType & JobTypes.Inventories) > JobTypes.None;
            PublishCertificate();
        }

        /// <summary>
        /// Champ is assigned only when parsing succeeds, because Convert.ToInt32 throws before the
        /// assignment. On empty, non-numeric or overflowing text the control is marked and Champ
        /// keeps its previous value.
        /// </summary>
        private bool CheckAndAffectInt(VTextBox Control, ref int Champ)
        {
            try
            {
                Champ = Convert.ToInt32(Control.Text);
                return true;
            }
            catch
            {
                new VCtrlHotSpot(Control, 150994946);
                return false;
            }
        }

        /// <summary>
        /// Each failed check marks its control and clears valide but does not stop, so all errors
        /// show at once. The XML is serialized and stored even when the result is false.
        /// </summary>
        protected override bool CheckData()
        {
            bool valide = base.CheckData();
            _WantToSaveConfig = "";
            RepRemoteConfig controlConfig = new RepRemoteConfig();
            if (!avRechFile1.CheckMustExist(true))
            {
                valide = false;
            }
            else
            {
                controlConfig.NoMagasin = avRechFile1.Choix;
            }
            if (avRechFileRep.Text != "" && !avRechFileRep.CheckMustExist(true))
            {
                valide = false;
            }
            // Clearing the picker text also clears its choice, so FillFields then writes "%nil%"
            // for the group.
            if (avRechFileGroupeMagasins.Text == "")
            {
                avRechFileGroupeMagasins.Choix = "";
            }
            controlConfig.AutoUpdate = vCheckBox3.Checked;
            controlConfig.EnableZipping = vCheckBox4.Checked;
            // Both boxes checked may equal JobTypes.All, which is stored as None; Publish reads
            // None back as both boxes checked.
            controlConfig.JobType = JobTypes.None;
            if (vCheckBoxRF_O.Checked)
            {
                controlConfig.JobType |= JobTypes.Orders;
            }
            if (vCheckBoxRF_Inv.Checked)
            {
                controlConfig.JobType |= JobTypes.Inventories;
            }
            if (controlConfig.JobType == JobTypes.All)
            {
                controlConfig.JobType = JobTypes.None;
            }
            if (vTextBox1.Text.Trim().Length == 0)
            {
                valide = false;
                new VCtrlHotSpot(vTextBox1, 150994945);
            }
            // avRechFileRep is disabled after ReceiptSQLData, so on an existing record this check
            // does not apply.
            if (avRechFileRep.Enabled && avRechFileRep.Choix == "")
            {
                valide = false;
                new VCtrlHotSpot(avRechFileRep, 150994945);
            }
            controlConfig.RepAlias = vTextBox13.Text.Trim();
            if (vTextBox2.Text.Trim().Length == 0)
            {
                valide = false;
                new VCtrlHotSpot(vTextBox2, 150994945);
            }
            else
            {
                // The port is only test-parsed here; FillFields converts it again when building
                // the columns.
                try
                {
                    Convert.ToInt32(vTextBox2.Text);
                }
                catch
                {
                    valide = false;
                    new VCtrlHotSpot(vTextBox2, 150994946);
                }
            }
            controlConfig.SmtpHost = vTextBoxSmtpHost.Text.ToLower().Trim();
            if (controlConfig.SmtpHost == "")
            {
                new VCtrlHotSpot(vTextBoxSmtpHost, 150994945);
                valide = false;
            }
            controlConfig.UseProxyForSyncIfAvailable = vCheckBoxProxySync.Checked;
            controlConfig.DisableProxyForSyncOnLAN = !vCheckBoxProxySyncLan.Checked;
            controlConfig.SmtpSSL = vCheckBoxSmtpSSL.Checked;
            controlConfig.SmtpUser = vTextBoxSmtpUser.Text;
            controlConfig.SmtpPassword = vTextBoxSmtpPassword.Text;
            // ChargeReplication is never read from vTextBoxRepCharge; this clamps the new config's
            // value into 10 to 100.
            if (controlConfig.ChargeReplication < 10)
            {
                controlConfig.ChargeReplication = 10;
            }
            if (controlConfig.ChargeReplication > 100)
            {
                controlConfig.ChargeReplication = 100;
            }
            // "&=" always evaluates the right side, so every field is parsed and marked even after
            // an earlier failure.
            valide &= CheckAndAffectInt(vTextBoxSmtpPort, ref controlConfig.SmtpPort);
            valide &= CheckAndAffectInt(vTextBox3, ref controlConfig.LogKeepInDays);
            valide &= CheckAndAffectInt(vTextBox4, ref controlConfig.SyncReconnectWait);
            valide &= CheckAndAffectInt(vTextBox6, ref controlConfig.OperationTimeout);
            valide &= CheckAndAffectInt(vTextBox8, ref controlConfig.LoginTimeOut);
            valide &= CheckAndAffectInt(vTextBox9, ref controlConfig.BadPasswordDelay);
            valide &= CheckAndAffectInt(vTextBox10, ref controlConfig.BadPasswordAccepted);
            valide &= CheckAndAffectInt(vTextBox11, ref controlConfig.IdleTimeOut);
            valide &= CheckAndAffectInt(vTextBoxOPCCD, ref controlConfig.MaxConcurrentOperationsDispatch);
            // A dispatch count below 1, for example 0 or -3, is saved as 1; the field still counts
            // as valid.
            if (controlConfig.MaxConcurrentOperationsDispatch < 1)
            {
                controlConfig.MaxConcurrentOperationsDispatch = 1;
            }
            // Passed through a local; if the text does not parse, the local keeps the new config's
            // current value, which is written back unchanged.
            int MaxSqlConnections = controlConfig.MaxSqlConnections;
            valide &= CheckAndAffectInt(vTextBoxNbSQL, ref MaxSqlConnections);
            controlConfig.MaxSqlConnections = MaxSqlConnections;
            // The alias is set a second time without Trim, so the serialized alias keeps any
            // surrounding spaces. The complete_name column, by contrast, is trimmed and lowercased
            // in FillFields.
            controlConfig.RepAlias = vTextBox13.Text;
            controlConfig.RepFiltreMagasin = vCheckPartielle.Checked;
            // A missing certificate fails validation; the mark is placed on the certificate label.
            if (_LoadedCertif == null)
            {
                new VCtrlHotSpot(vLabelCertif, 150994945);
                valide = false;
            }
            // The finally block closes the writer after the XML has been copied into
            // _WantToSaveConfig, including when Serialize throws.
            StringWriter stringWriter = new StringWriter();
            try
            {
                new XmlSerializer(typeof(RepRemoteConfig)).Serialize(stringWriter, controlConfig);
                _WantToSaveConfig = stringWriter.GetStringBuilder().ToString();
                return valide;
            }
            finally
            {
                stringWriter.Close();
            }
        }

        /// <summary>
        /// Columns are read by position: 0 the record reference, 1 the store, 2 the parent
        /// replicator, 3 the host, 4 the port, 5 the action flags, 6 the base64 certificate, 7 the
        /// config XML, and 9 and 10 the two store groups.
        /// </summary>
        protected override void ReceiptSQLData(string[] SqlDatas)
        {
            base.ReceiptSQLData(SqlDatas);
            vTextBox1.Text = SqlDatas[3];
            vTextBox2.Text = SqlDatas[4];
            avRechFile1.Choix = SqlDatas[1];
            avRechFileGroupeMagasins.Choix = SqlDatas[9];
            avRechFileGroupeMagasinsCli.Choix = SqlDatas[10];
            try
            {
                // Mono's certificates are immutable: Import is refused there, the constructor reads the same
                // data (and takes no data without complaint until the certificate is read: Thumbprint checks it).
                X509Certificate2 certificat = new X509Certificate2(Convert.FromBase64String(SqlDatas[6]));
                // Reading Thumbprint makes empty or bad data fail inside this try, so
                // _LoadedCertif becomes null rather than holding an unusable certificate.
                _ = certificat.Thumbprint;
                _LoadedCertif = certificat;
            }
            catch
            {
                _LoadedCertif = null;
            }
            try
            {
                // Unparsable XML falls back to default options rather than failing the load.
                _LoadedConfig = SerializableXml<RepRemoteConfig>.LoadFromXML(SqlDatas[7]);
            }
            catch
            {
                _LoadedConfig = new RepRemoteConfig();
            }
            // The parent picker is enabled only while IgnoreRef and Choix are set, and it ends
            // disabled. The store filter and the suspension group are enabled only when a parent
            // exists.
            avRechFileRep.Enabled = true;
            avRechFileRep.IgnoreRef = SqlDatas[0];
            avRechFileRep.Choix = SqlDatas[2];
            vCheckPartielle.Enabled = avRechFileRep.Choix != "";
            vGroupBox4.Enabled = vCheckPartielle.Enabled;
            avRechFileRep.Enabled = false;
            // Any nonzero action value checks the suspended box. A zero leaves it as it was, which
            // is unchecked from the designer.
            if (Convert.ToInt32(SqlDatas[5]) != 0)
            {
                vCheckBoxDeAct.Checked = true;
            }
            // Without a parent replicator the filtering tab is removed from the tab container.
            if (SqlDatas[2] == "" || SqlDatas[2] == null)
            {
                ((TabControl.TabPageCollection)conteneurTabForm.TabPages).Remove((TabPage)vTabPageFRep);
            }
            Publish();
        }

        private void vButton3_Click(object sender, EventArgs e)
        {
            if (_LoadedCertif != null)
            {
                X509Certificate2UI.DisplayCertificate(_LoadedCertif);
            }
        }

        /// <summary>
        /// Warns the user first, then fetches the certificate on a background job; the host and
        /// port texts are passed to the job as a two-element ContextData array.
        /// </summary>
        private void vMenuItem2_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this.FindForm(), LoadResources.LoadPack.Translate("Vous avez souhaité importer le certificat de ce service de réplication directement depuis ce dernier.") + "\n" + LoadResources.LoadPack.Translate("Nous vous conseillons de grandement étudier la cohérence des données importées, telle que l'emprunte numérique du certificat ou son émetteur."), LoadResources.LoadPack.Translate("Importation de certificat"), MessageBoxButtons.OK);
            Traitment traitement = new Traitment();
            traitement.Title = LoadResources.LoadPack.Translate("Importation du certificat");
            traitement.Stats.AddStep(new ProgressStep(LoadResources.LoadPack.Translate("Connexion au service"), LoadResources.LoadPack.Translate("Le programme se connecte au service afin de lui demander son certificat..."), false));
            traitement.TraitmentProc += ImportCertifFromService_TraitmentProc;
            traitement.TraitmentComplete += ImportCertifFromService_TraitmentComplete;

            traitement.ContextData = new object[2]
            {
            vTextBox1.Text,
            vTextBox2.Text
            };
            traitement.BeginExecute(this.FindForm());
        }

        /// <summary>
        /// A failed job (Error not null) leaves the current certificate untouched. On success, the
        /// certificate the job returned replaces it.
        /// </summary>
        private void ImportCertifFromService_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null)
            {
                _LoadedCertif = (X509Certificate2)Source.ContextReturnData;
                PublishCertificate();
            }
        }

        /// <summary>
        /// Progress advances 25 of 100 on start and 50 more once the certificate is read.
        /// ignore_certificate lets the connection open without a certificate to check against. A
        /// non-numeric port throws from Convert.ToInt32 and surfaces as Error in the completion
        /// handler.
        /// </summary>
        private void ImportCertifFromService_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            Stats.ChangeToStep(0, 100);
            Stats.CurrentNbMade += 25;
            X509Certificate2 certificat = null;
            RepStream flux = new RepStream();
            try
            {
                OpenConfig oc = new OpenConfig();
                oc.ignore_certificate = true;
                oc.LogInEmergencyMode = true;
                flux.Open(Source, (string)((object[])Source.ContextData)[0], "", "", oc, Convert.ToInt32(((object[])Source.ContextData)[1]));
                certificat = flux.ServiceCertificate;
                Stats.CurrentNbMade += 50;
            }
            finally
            {
                flux.Close();
                Source.ContextReturnData = certificat;
            }
        }

        /// <summary>
        /// Opens the menu offering the certificate sources: file, service or store.
        /// </summary>
        private void vButton1_Click(object sender, EventArgs e)
        {
            vContextMenu1.Show((Control)sender, new Point(0, 0));
        }

        /// <summary>
        /// Any failure while opening or reading is logged and shown in a message box. The held
        /// certificate changes only after a new one has been built successfully.
        /// </summary>
        private void vMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dialogue = new OpenFileDialog();
                dialogue.DefaultExt = "*.p12";
                dialogue.CheckFileExists = true;
                dialogue.CheckPathExists = true;
                dialogue.Filter = LoadResources.LoadPack.Translate("Certificat au format PEM") + "|*.pem|" + LoadResources.LoadPack.Translate("Certificat au format CRT") + "|*.crt|" + LoadResources.LoadPack.Translate("Certificat au format CER") + "|*.cer|" + LoadResources.LoadPack.Translate("Certificat au format PKCS#12") + "|*.p12";
                dialogue.Multiselect = false;
                dialogue.RestoreDirectory = true;
                dialogue.Title = LoadResources.LoadPack.Translate("Choisissez le certificat de ce service...");
                if (dialogue.ShowDialog() == DialogResult.OK)
                {
                    X509Certificate2 certificat = null;
                    // A .p12 file asks for a password; an empty password uses the constructor
                    // without one. Cancelling the password dialog returns without changing the
                    // certificate.
                    if (dialogue.FileName.EndsWith(".p12"))
                    {
                        CertPassword certPassword = new CertPassword();
                        if (certPassword.ShowDialog() == DialogResult.OK)
                        {
                            if (certPassword.PasswordSet != "")
                            {
                                certificat = new X509Certificate2(dialogue.FileName, certPassword.PasswordSet);
                            }
                            else
                            {
                                certificat = new X509Certificate2(dialogue.FileName);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        certificat = new X509Certificate2(dialogue.FileName);
                    }
                    _LoadedCertif = certificat;
                    PublishCertificate();
                }
            }
            catch (Exception ex)
            {
                ULog.AppLog.Error(ex);
                MessageBox.Show(this.FindForm(), ex.Message, LoadResources.LoadPack.Translate("Importation de certificat"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The chooser is shown owned and non-modal; its choice is read in the handler that runs
        /// when the parent form is reactivated.
        /// </summary>
        private void menuItemDepuisStore_Click(object sender, EventArgs e)
        {
            StoreCertificatesChooser storeCertificatesChooser = new StoreCertificatesChooser();
            storeCertificatesChooser.ApresParentReactive += storecert_chooser_ApresParentReactive;
            storeCertificatesChooser.ShowOwned(this.FindForm());
        }

        private void storecert_chooser_ApresParentReactive(object sender, EventArgs e)
        {
            StoreCertificatesChooser storeCertificatesChooser = (StoreCertificatesChooser)sender;
            // Closing the chooser without a choice keeps the current certificate.
            if (storeCertificatesChooser.ChoosedCertificate != null)
            {
                _LoadedCertif = storeCertificatesChooser.ChoosedCertificate;
                PublishCertificate();
            }
        }

        /// <summary>
        /// Host and port become editable only after the user confirms with Yes; the unlock button
        /// is then disabled.
        /// </summary>
        private void vButtonDelock_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(LoadResources.LoadPack.Translate("Attention, merci de confirmer que vous souhaitez modifier le nom de la machine qui héberge ce service de réplication. Un mauvais paramétrage peut entraîner l'arrêt du fonctionnement du système de réplication.") + " " + LoadResources.LoadPack.Translate("Ne faîtes rien si vous n'êtes pas sûr et certain de savoir précisemment ce que vous êtes en train de faire. ") + "\n" + LoadResources.LoadPack.Translate("Souhaitez-vous confirmer votre action ?"), LoadResources.LoadPack.Translate("Attention!"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                vTextBox1.Enabled = true;
                vTextBox2.Enabled = true;
                vButtonDelock.Enabled = false;
            }
        }

        /// <summary>
        /// Checking the store filter enables both group pickers, and unchecking it disables them
        /// again.
        /// </summary>
        private void vCheckPartielle_CheckStateChanged(object sender, EventArgs e)
        {
            avRechFileGroupeMagasins.Enabled = vCheckPartielle.Checked;
            avRechFileGroupeMagasinsCli.Enabled = vCheckPartielle.Checked;
        }

        /// <summary>
        /// Clearing the parent also unchecks the filter, which through CheckStateChanged disables
        /// both group pickers.
        /// </summary>
        private void avRechFileRep_DataValidated(object sender, EventArgs e)
        {
            if (avRechFileRep.Choix != "")
            {
                vCheckPartielle.Enabled = true;
                return;
            }
            vCheckPartielle.Enabled = false;
            vCheckPartielle.Checked = false;
        }

        /// <summary>
        /// Log retention below 30 or non-numeric text is reset to "30" when the field is validated.
        /// For example, "12" becomes "30", while "90" is kept.
        /// </summary>
        private void vTextBox3_Validated(object sender, EventArgs e)
        {
            int result = 0;
            if (int.TryParse(vTextBox3.Text, out result))
            {
                if (result < 30)
                {
                    vTextBox3.Text = "30";
                }
            }
            else
            {
                vTextBox3.Text = "30";
            }
        }

        /// <summary>
        /// components is disposed only on explicit disposal; the base class disposes the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three tabs (identification, filtering, options) and a four-entry certificate
        /// menu. It also sets IdTable and loads SqlSelect from resources, and that query defines
        /// the column positions ReceiptSQLData reads.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Parametrage.Replication.VisualRepRecord));
            this.conteneurTabForm = new AvForm.FormFlottante.ConteneurTabForm();
            this.tabPage1 = new ZalvarenControl.VTabPage();
            this.vGroupBox4 = new ZalvarenControl.VGroupBox();
            this.vExplainations2 = new ZalvarenControl.Templates.VExplainations();
            this.vCheckBoxDeAct = new ZalvarenControl.VCheckBox();
            this.vGroupBox3 = new ZalvarenControl.VGroupBox();
            this.avRechFileRep = new AvTextBox.AvRechFile();
            this.vGroupBox2 = new ZalvarenControl.VGroupBox();
            this.vButtonDelock = new ZalvarenControl.VButton();
            this.vLabel14 = new ZalvarenControl.VLabel();
            this.vTextBox13 = new ZalvarenControl.VTextBox();
            this.avRechFile1 = new AvTextBox.AvRechFile();
            this.vTextBox2 = new ZalvarenControl.VTextBox();
            this.vTextBox1 = new ZalvarenControl.VTextBox();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.vGroupBox1 = new ZalvarenControl.VGroupBox();
            this.vExplainations1 = new ZalvarenControl.Templates.VExplainations();
            this.vLabelCertif = new ZalvarenControl.VLabel();
            this.vButton1 = new ZalvarenControl.VButton();
            this.vButton3 = new ZalvarenControl.VButton();
            this.vTabPageFRep = new ZalvarenControl.VTabPage();
            this.vExplainations3 = new ZalvarenControl.Templates.VExplainations();
            this.vGroupBox6 = new ZalvarenControl.VGroupBox();
            this.vCheckBoxRF_O = new ZalvarenControl.VCheckBox();
            this.vExplainations4 = new ZalvarenControl.Templates.VExplainations();
            this.vCheckBoxRF_Inv = new ZalvarenControl.VCheckBox();
            this.vGroupBox5 = new ZalvarenControl.VGroupBox();
            this.vLabel22 = new ZalvarenControl.VLabel();
            this.vLabel3 = new ZalvarenControl.VLabel();
            this.avRechFileGroupeMagasinsCli = new AvTextBox.AvRechFile();
            this.vCheckPartielle = new ZalvarenControl.VCheckBox();
            this.avRechFileGroupeMagasins = new AvTextBox.AvRechFile();
            this.tabPage2 = new ZalvarenControl.VTabPage();
            this.vRetractGroup24 = new ZalvarenControl.VRetractGroup2();
            this.vLabel17 = new ZalvarenControl.VLabel();
            this.vTextBoxSmtpPassword = new ZalvarenControl.VTextBox();
            this.vLabel11 = new ZalvarenControl.VLabel();
            this.vTextBoxSmtpUser = new ZalvarenControl.VTextBox();
            this.vCheckBoxSmtpSSL = new ZalvarenControl.VCheckBox();
            this.vLabel15 = new ZalvarenControl.VLabel();
            this.vLabel16 = new ZalvarenControl.VLabel();
            this.vTextBoxSmtpHost = new ZalvarenControl.VTextBox();
            this.vTextBoxSmtpPort = new ZalvarenControl.VTextBox();
            this.vRetractGroup23 = new ZalvarenControl.VRetractGroup2();
            this.vTextBox11 = new ZalvarenControl.VTextBox();
            this.vLabel12 = new ZalvarenControl.VLabel();
            this.vLabel7 = new ZalvarenControl.VLabel();
            this.vTextBox10 = new ZalvarenControl.VTextBox();
            this.vLabel13 = new ZalvarenControl.VLabel();
            this.vLabel8 = new ZalvarenControl.VLabel();
            this.vTextBox8 = new ZalvarenControl.VTextBox();
            this.vTextBox9 = new ZalvarenControl.VTextBox();
            this.vRetractGroup22 = new ZalvarenControl.VRetractGroup2();
            this.vLabel21 = new ZalvarenControl.VLabel();
            this.vTextBoxOPCCD = new ZalvarenControl.VTextBox();
            this.vLabel20 = new ZalvarenControl.VLabel();
            this.vTextBoxRepCharge = new ZalvarenControl.VTextBox();
            this.vLabel19 = new ZalvarenControl.VLabel();
            this.vTextBoxNbSQL = new ZalvarenControl.VTextBox();
            this.vCheckBoxProxySyncLan = new ZalvarenControl.VCheckBox();
            this.vCheckBoxProxySync = new ZalvarenControl.VCheckBox();
            this.vCheckBox3 = new ZalvarenControl.VCheckBox();
            this.vCheckBox4 = new ZalvarenControl.VCheckBox();
            this.vLabel6 = new ZalvarenControl.VLabel();
            this.vTextBox6 = new ZalvarenControl.VTextBox();
            this.vLabel9 = new ZalvarenControl.VLabel();
            this.vTextBox4 = new ZalvarenControl.VTextBox();
            this.vRetractGroup21 = new ZalvarenControl.VRetractGroup2();
            this.vTextBox3 = new ZalvarenControl.VTextBox();
            this.vLabel4 = new ZalvarenControl.VLabel();
            this.fileSchemaGroupeMagasins = new LienSGBDM.UIs.FileSchema(this.components);
            this.vContextMenu1 = new ZalvarenControl.VContextMenu();
            this.vMenuItem1 = new ZalvarenControl.VMenuItem();
            this.vMenuItem2 = new ZalvarenControl.VMenuItem();
            this.menuItem1 = new ZalvarenControl.VMenuItem();
            this.menuItemDepuisStore = new ZalvarenControl.VMenuItem();
            this.conteneurTabForm.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.vGroupBox4.SuspendLayout();
            this.vGroupBox3.SuspendLayout();
            this.vGroupBox2.SuspendLayout();
            this.vGroupBox1.SuspendLayout();
            this.vTabPageFRep.SuspendLayout();
            this.vGroupBox6.SuspendLayout();
            this.vGroupBox5.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.vRetractGroup24.vPanelContainer.SuspendLayout();
            this.vRetractGroup24.SuspendLayout();
            this.vRetractGroup23.vPanelContainer.SuspendLayout();
            this.vRetractGroup23.SuspendLayout();
            this.vRetractGroup22.vPanelContainer.SuspendLayout();
            this.vRetractGroup22.SuspendLayout();
            this.vRetractGroup21.vPanelContainer.SuspendLayout();
            this.vRetractGroup21.SuspendLayout();
            this.SuspendLayout();
            // 
            // conteneurTabForm
            // 
            this.conteneurTabForm.Controls.Add(this.tabPage1);
            this.conteneurTabForm.Controls.Add(this.vTabPageFRep);
            this.conteneurTabForm.Controls.Add(this.tabPage2);
            this.conteneurTabForm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.conteneurTabForm.Font = new System.Drawing.Font("Segoe UI Historic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.conteneurTabForm.Location = new System.Drawing.Point(0, 0);
            this.conteneurTabForm.MinimumSize = new System.Drawing.Size(475, 382);
            this.conteneurTabForm.Name = "conteneurTabForm";
            this.conteneurTabForm.SelectedIndex = 0;
            this.conteneurTabForm.Size = new System.Drawing.Size(607, 457);
            this.conteneurTabForm.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.vGroupBox4);
            this.tabPage1.Controls.Add(this.vGroupBox3);
            this.tabPage1.Controls.Add(this.vGroupBox2);
            this.tabPage1.Controls.Add(this.vGroupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 23);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(599, 430);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Identification";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // vGroupBox4
            // 
            this.vGroupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox4.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox4.Controls.Add(this.vExplainations2);
            this.vGroupBox4.Controls.Add(this.vCheckBoxDeAct);
            this.vGroupBox4.Location = new System.Drawing.Point(8, 306);
            this.vGroupBox4.Name = "vGroupBox4";
            this.vGroupBox4.Size = new System.Drawing.Size(585, 104);
            this.vGroupBox4.TabIndex = 4;
            this.vGroupBox4.TabStop = false;
            this.vGroupBox4.Text = "Désactivation";
            // 
            // vExplainations2
            // 
            this.vExplainations2.BackColor = System.Drawing.SystemColors.Control;
            this.vExplainations2.ColorFix = true;
            this.vExplainations2.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vExplainations2.Image = null;
            this.vExplainations2.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vExplainations2.Location = new System.Drawing.Point(9, 16);
            this.vExplainations2.Name = "vExplainations2";
            this.vExplainations2.Size = new System.Drawing.Size(559, 51);
            this.vExplainations2.TabIndex = 1;
            this.vExplainations2.Text = resources.GetString("vExplainations2.Text");
            this.vExplainations2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vCheckBoxDeAct
            // 
            this.vCheckBoxDeAct.AutoSize = true;
            this.vCheckBoxDeAct.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBoxDeAct.ImageFromIconPack = null;
            this.vCheckBoxDeAct.Location = new System.Drawing.Point(269, 81);
            this.vCheckBoxDeAct.Name = "vCheckBoxDeAct";
            this.vCheckBoxDeAct.Size = new System.Drawing.Size(302, 17);
            this.vCheckBoxDeAct.TabIndex = 0;
            this.vCheckBoxDeAct.Text = "Ce service de réplication est provisoirement suspendu";
            this.vToolTip.SetToolTip(this.vCheckBoxDeAct, "Lorsque cochée, désactive l\'accès à ce service temporairement.");
            this.vCheckBoxDeAct.UseVisualStyleBackColor = true;
            // 
            // vGroupBox3
            // 
            this.vGroupBox3.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox3.Controls.Add(this.avRechFileRep);
            this.vGroupBox3.Location = new System.Drawing.Point(277, 114);
            this.vGroupBox3.Name = "vGroupBox3";
            this.vGroupBox3.Size = new System.Drawing.Size(314, 44);
            this.vGroupBox3.TabIndex = 1;
            this.vGroupBox3.TabStop = false;
            this.vGroupBox3.Text = "Réplicateur parent (NON MODIFIABLE)";
            // 
            // avRechFileRep
            // 
            this.avRechFileRep.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFileRep.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFileRep.IgnoreRef = "";
            this.avRechFileRep.Location = new System.Drawing.Point(6, 19);
            this.avRechFileRep.MaxLength = 0;
            this.avRechFileRep.Name = "avRechFileRep";
            this.avRechFileRep.Size = new System.Drawing.Size(302, 23);
            this.avRechFileRep.TabIndex = 0;
            this.avRechFileRep.TableToUse = AvTextBox.AvRechFile.table.REPLICATEUR;
            this.avRechFileRep.DataValidated += new System.EventHandler(this.avRechFileRep_DataValidated);
            // 
            // vGroupBox2
            // 
            this.vGroupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox2.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox2.Controls.Add(this.vButtonDelock);
            this.vGroupBox2.Controls.Add(this.vLabel14);
            this.vGroupBox2.Controls.Add(this.vTextBox13);
            this.vGroupBox2.Controls.Add(this.avRechFile1);
            this.vGroupBox2.Controls.Add(this.vTextBox2);
            this.vGroupBox2.Controls.Add(this.vTextBox1);
            this.vGroupBox2.Controls.Add(this.vLabel1);
            this.vGroupBox2.Controls.Add(this.vLabel2);
            this.vGroupBox2.Location = new System.Drawing.Point(6, 6);
            this.vGroupBox2.Name = "vGroupBox2";
            this.vGroupBox2.Size = new System.Drawing.Size(587, 102);
            this.vGroupBox2.TabIndex = 0;
            this.vGroupBox2.TabStop = false;
            this.vGroupBox2.Text = "Connexion";
            // 
            // vButtonDelock
            // 
            this.vButtonDelock.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonDelock.IconSize = 32;
            this.vButtonDelock.ImageFromIconPack = "paramSysteme";
            this.vButtonDelock.Location = new System.Drawing.Point(528, 14);
            this.vButtonDelock.MultiLineLabel = true;
            this.vButtonDelock.Name = "vButtonDelock";
            this.vButtonDelock.Size = new System.Drawing.Size(24, 20);
            this.vButtonDelock.TabIndex = 7;
            this.vButtonDelock.UseVisualStyleBackColor = true;
            this.vButtonDelock.Click += new System.EventHandler(this.vButtonDelock_Click);
            // 
            // vLabel14
            // 
            this.vLabel14.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel14.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel14.Location = new System.Drawing.Point(28, 43);
            this.vLabel14.Name = "vLabel14";
            this.vLabel14.Size = new System.Drawing.Size(137, 15);
            this.vLabel14.TabIndex = 6;
            this.vLabel14.Text = "&Libellé du service :";
            // 
            // vTextBox13
            // 
            this.vTextBox13.ForceColor = false;
            this.vTextBox13.Location = new System.Drawing.Point(171, 40);
            this.vTextBox13.Name = "vTextBox13";
            this.vTextBox13.Size = new System.Drawing.Size(249, 22);
            this.vTextBox13.SupportTransparency = false;
            this.vTextBox13.TabIndex = 2;
            this.vTextBox13.TextInterieur = "";
            // 
            // avRechFile1
            // 
            this.avRechFile1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.avRechFile1.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFile1.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFile1.IgnoreRef = "";
            this.avRechFile1.Location = new System.Drawing.Point(237, 65);
            this.avRechFile1.MaxLength = 0;
            this.avRechFile1.Name = "avRechFile1";
            this.avRechFile1.Size = new System.Drawing.Size(315, 23);
            this.avRechFile1.TabIndex = 5;
            this.avRechFile1.TableToUse = AvTextBox.AvRechFile.table.MAGASIN;
            // 
            // vTextBox2
            // 
            this.vTextBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vTextBox2.ForceColor = true;
            this.vTextBox2.ForeColor = System.Drawing.Color.Crimson;
            this.vTextBox2.Location = new System.Drawing.Point(171, 66);
            this.vTextBox2.Name = "vTextBox2";
            this.vTextBox2.Size = new System.Drawing.Size(60, 20);
            this.vTextBox2.SupportTransparency = false;
            this.vTextBox2.TabIndex = 4;
            this.vTextBox2.Text = "3000";
            this.vTextBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.vTextBox2.TextInterieur = "";
            // 
            // vTextBox1
            // 
            this.vTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vTextBox1.ForceColor = true;
            this.vTextBox1.ForeColor = System.Drawing.Color.Crimson;
            this.vTextBox1.Location = new System.Drawing.Point(171, 14);
            this.vTextBox1.Name = "vTextBox1";
            this.vTextBox1.Size = new System.Drawing.Size(351, 20);
            this.vTextBox1.SupportTransparency = false;
            this.vTextBox1.TabIndex = 1;
            this.vTextBox1.Text = "localhost";
            this.vTextBox1.TextInterieur = "";
            // 
            // vLabel1
            // 
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(28, 17);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(137, 15);
            this.vLabel1.TabIndex = 0;
            this.vLabel1.Text = "&Nom d\'hôte du service :";
            // 
            // vLabel2
            // 
            this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel2.Location = new System.Drawing.Point(28, 69);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(137, 15);
            this.vLabel2.TabIndex = 3;
            this.vLabel2.Text = "&Port et mag. du service :";
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vExplainations1);
            this.vGroupBox1.Controls.Add(this.vLabelCertif);
            this.vGroupBox1.Controls.Add(this.vButton1);
            this.vGroupBox1.Controls.Add(this.vButton3);
            this.vGroupBox1.Location = new System.Drawing.Point(6, 166);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Size = new System.Drawing.Size(587, 136);
            this.vGroupBox1.TabIndex = 3;
            this.vGroupBox1.TabStop = false;
            this.vGroupBox1.Text = "Certificat de sécurité";
            // 
            // vExplainations1
            // 
            this.vExplainations1.BackColor = System.Drawing.SystemColors.Control;
            this.vExplainations1.ColorFix = true;
            this.vExplainations1.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vExplainations1.Image = null;
            this.vExplainations1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vExplainations1.Location = new System.Drawing.Point(6, 16);
            this.vExplainations1.Name = "vExplainations1";
            this.vExplainations1.Size = new System.Drawing.Size(443, 40);
            this.vExplainations1.TabIndex = 4;
            this.vExplainations1.Text = resources.GetString("vExplainations1.Text");
            this.vExplainations1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabelCertif
            // 
            this.vLabelCertif.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelCertif.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelCertif.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelCertif.Location = new System.Drawing.Point(25, 62);
            this.vLabelCertif.Name = "vLabelCertif";
            this.vLabelCertif.Size = new System.Drawing.Size(556, 42);
            this.vLabelCertif.TabIndex = 3;
            this.vLabelCertif.Text = "-";
            // 
            // vButton1
            // 
            this.vButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vButton1.IconSize = 32;
            this.vButton1.ImageFromIconPack = null;
            this.vButton1.Location = new System.Drawing.Point(510, 107);
            this.vButton1.MultiLineLabel = true;
            this.vButton1.Name = "vButton1";
            this.vButton1.Size = new System.Drawing.Size(71, 23);
            this.vButton1.TabIndex = 1;
            this.vButton1.Text = "&Changer...";
            this.vToolTip.SetToolTip(this.vButton1, "Importe un nouveau certificat pour identifier ce service");
            this.vButton1.UseVisualStyleBackColor = true;
            this.vButton1.Click += new System.EventHandler(this.vButton1_Click);
            // 
            // vButton3
            // 
            this.vButton3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vButton3.IconSize = 32;
            this.vButton3.ImageFromIconPack = null;
            this.vButton3.Location = new System.Drawing.Point(6, 107);
            this.vButton3.MultiLineLabel = true;
            this.vButton3.Name = "vButton3";
            this.vButton3.Size = new System.Drawing.Size(101, 23);
            this.vButton3.TabIndex = 0;
            this.vButton3.Text = "&Voir le certificat";
            this.vButton3.UseVisualStyleBackColor = true;
            this.vButton3.Click += new System.EventHandler(this.vButton3_Click);
            // 
            // vTabPageFRep
            // 
            this.vTabPageFRep.Controls.Add(this.vExplainations3);
            this.vTabPageFRep.Controls.Add(this.vGroupBox6);
            this.vTabPageFRep.Controls.Add(this.vGroupBox5);
            this.vTabPageFRep.Location = new System.Drawing.Point(4, 23);
            this.vTabPageFRep.Name = "vTabPageFRep";
            this.vTabPageFRep.Size = new System.Drawing.Size(599, 430);
            this.vTabPageFRep.TabIndex = 2;
            this.vTabPageFRep.Text = "Filtrage de la réplication";
            // 
            // vExplainations3
            // 
            this.vExplainations3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vExplainations3.BackColor = System.Drawing.SystemColors.Control;
            this.vExplainations3.ColorFix = true;
            this.vExplainations3.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vExplainations3.Image = null;
            this.vExplainations3.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vExplainations3.Location = new System.Drawing.Point(8, 9);
            this.vExplainations3.Name = "vExplainations3";
            this.vExplainations3.Size = new System.Drawing.Size(0, 33);
            this.vExplainations3.TabIndex = 22;
            this.vExplainations3.Text = "Le filtrage de la réplication vous permet de décider quelles informations sont r" +
    "épliquées sur ce service de réplication.";
            this.vExplainations3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vGroupBox6
            // 
            this.vGroupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox6.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox6.Controls.Add(this.vCheckBoxRF_O);
            this.vGroupBox6.Controls.Add(this.vExplainations4);
            this.vGroupBox6.Controls.Add(this.vCheckBoxRF_Inv);
            this.vGroupBox6.Location = new System.Drawing.Point(11, 127);
            this.vGroupBox6.Name = "vGroupBox6";
            this.vGroupBox6.Size = new System.Drawing.Size(0, 100);
            this.vGroupBox6.TabIndex = 21;
            this.vGroupBox6.TabStop = false;
            this.vGroupBox6.Text = "Filtrer par type de service :";
            // 
            // vCheckBoxRF_O
            // 
            this.vCheckBoxRF_O.AutoSize = true;
            this.vCheckBoxRF_O.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBoxRF_O.ImageFromIconPack = null;
            this.vCheckBoxRF_O.Location = new System.Drawing.Point(215, 43);
            this.vCheckBoxRF_O.Name = "vCheckBoxRF_O";
            this.vCheckBoxRF_O.Size = new System.Drawing.Size(112, 17);
            this.vCheckBoxRF_O.TabIndex = 24;
            this.vCheckBoxRF_O.Text = "Toutes les autres";
            this.vCheckBoxRF_O.UseVisualStyleBackColor = true;
            // 
            // vExplainations4
            // 
            this.vExplainations4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vExplainations4.BackColor = System.Drawing.SystemColors.Control;
            this.vExplainations4.ColorFix = true;
            this.vExplainations4.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vExplainations4.Image = null;
            this.vExplainations4.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vExplainations4.Location = new System.Drawing.Point(8, 16);
            this.vExplainations4.Name = "vExplainations4";
            this.vExplainations4.Size = new System.Drawing.Size(0, 24);
            this.vExplainations4.TabIndex = 23;
            this.vExplainations4.Text = "Ce service prend en charge les opérations suivantes :";
            this.vExplainations4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vCheckBoxRF_Inv
            // 
            this.vCheckBoxRF_Inv.AutoSize = true;
            this.vCheckBoxRF_Inv.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBoxRF_Inv.ImageFromIconPack = null;
            this.vCheckBoxRF_Inv.Location = new System.Drawing.Point(36, 43);
            this.vCheckBoxRF_Inv.Name = "vCheckBoxRF_Inv";
            this.vCheckBoxRF_Inv.Size = new System.Drawing.Size(82, 17);
            this.vCheckBoxRF_Inv.TabIndex = 0;
            this.vCheckBoxRF_Inv.Text = "Inventaires";
            this.vCheckBoxRF_Inv.UseVisualStyleBackColor = true;
            // 
            // vGroupBox5
            // 
            this.vGroupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox5.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox5.Controls.Add(this.vLabel22);
            this.vGroupBox5.Controls.Add(this.vLabel3);
            this.vGroupBox5.Controls.Add(this.avRechFileGroupeMagasinsCli);
            this.vGroupBox5.Controls.Add(this.vCheckPartielle);
            this.vGroupBox5.Controls.Add(this.avRechFileGroupeMagasins);
            this.vGroupBox5.Location = new System.Drawing.Point(11, 45);
            this.vGroupBox5.Name = "vGroupBox5";
            this.vGroupBox5.Size = new System.Drawing.Size(0, 76);
            this.vGroupBox5.TabIndex = 20;
            this.vGroupBox5.TabStop = false;
            this.vGroupBox5.Text = "Filtrage par magasins (obsolète)";
            // 
            // vLabel22
            // 
            this.vLabel22.AutoSize = true;
            this.vLabel22.Location = new System.Drawing.Point(26, 50);
            this.vLabel22.Name = "vLabel22";
            this.vLabel22.Size = new System.Drawing.Size(90, 13);
            this.vLabel22.TabIndex = 1;
            this.vLabel22.Text = "Stock && Gestion";
            // 
            // vLabel3
            // 
            this.vLabel3.AutoSize = true;
            this.vLabel3.Location = new System.Drawing.Point(304, 50);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(72, 13);
            this.vLabel3.TabIndex = 3;
            this.vLabel3.Text = "Fichier client";
            // 
            // avRechFileGroupeMagasinsCli
            // 
            this.avRechFileGroupeMagasinsCli.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFileGroupeMagasinsCli.Enabled = false;
            this.avRechFileGroupeMagasinsCli.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFileGroupeMagasinsCli.IgnoreRef = "";
            this.avRechFileGroupeMagasinsCli.Location = new System.Drawing.Point(382, 47);
            this.avRechFileGroupeMagasinsCli.MaxLength = 0;
            this.avRechFileGroupeMagasinsCli.Name = "avRechFileGroupeMagasinsCli";
            this.avRechFileGroupeMagasinsCli.Size = new System.Drawing.Size(163, 23);
            this.avRechFileGroupeMagasinsCli.TabIndex = 4;
            this.avRechFileGroupeMagasinsCli.TableToUse = AvTextBox.AvRechFile.table.TYP_PVENTE_MAG;
            // 
            // vCheckPartielle
            // 
            this.vCheckPartielle.AutoSize = true;
            this.vCheckPartielle.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckPartielle.Enabled = false;
            this.vCheckPartielle.ImageFromIconPack = null;
            this.vCheckPartielle.Location = new System.Drawing.Point(11, 22);
            this.vCheckPartielle.Name = "vCheckPartielle";
            this.vCheckPartielle.Size = new System.Drawing.Size(311, 17);
            this.vCheckPartielle.TabIndex = 0;
            this.vCheckPartielle.Text = "Filtrer la réplication sur le groupe de magasins suivant :";
            this.vToolTip.SetToolTip(this.vCheckPartielle, "Reduit le champ de réplication au magasin seul pour certaines opérations");
            this.vCheckPartielle.UseVisualStyleBackColor = true;
            this.vCheckPartielle.CheckStateChanged += new System.EventHandler(this.vCheckPartielle_CheckStateChanged);
            // 
            // avRechFileGroupeMagasins
            // 
            this.avRechFileGroupeMagasins.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFileGroupeMagasins.Enabled = false;
            this.avRechFileGroupeMagasins.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFileGroupeMagasins.IgnoreRef = "";
            this.avRechFileGroupeMagasins.Location = new System.Drawing.Point(122, 47);
            this.avRechFileGroupeMagasins.MaxLength = 0;
            this.avRechFileGroupeMagasins.Name = "avRechFileGroupeMagasins";
            this.avRechFileGroupeMagasins.Size = new System.Drawing.Size(165, 23);
            this.avRechFileGroupeMagasins.TabIndex = 2;
            this.avRechFileGroupeMagasins.TableToUse = AvTextBox.AvRechFile.table.TYP_PVENTE_MAG;
            // 
            // tabPage2
            // 
            this.tabPage2.AutoScroll = true;
            this.tabPage2.Controls.Add(this.vRetractGroup24);
            this.tabPage2.Controls.Add(this.vRetractGroup23);
            this.tabPage2.Controls.Add(this.vRetractGroup22);
            this.tabPage2.Controls.Add(this.vRetractGroup21);
            this.tabPage2.Location = new System.Drawing.Point(4, 23);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(599, 430);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Options";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // vRetractGroup24
            // 
            this.vRetractGroup24.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.vRetractGroup24.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup24.Dock = System.Windows.Forms.DockStyle.Top;
            this.vRetractGroup24.Location = new System.Drawing.Point(3, 501);
            this.vRetractGroup24.Margin = new System.Windows.Forms.Padding(4);
            this.vRetractGroup24.MinimumSize = new System.Drawing.Size(1, 1);
            this.vRetractGroup24.Name = "vRetractGroup24";
            this.vRetractGroup24.Size = new System.Drawing.Size(576, 153);
            this.vRetractGroup24.TabIndex = 3;
            this.vRetractGroup24.Title = "(obsolète) Configuration de la messagerie Internet";
            // 
            // vRetractGroup24.vPanelContainer
            // 
            this.vRetractGroup24.vPanelContainer.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vLabel17);
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vTextBoxSmtpPassword);
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vLabel11);
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vTextBoxSmtpUser);
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vCheckBoxSmtpSSL);
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vLabel15);
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vLabel16);
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vTextBoxSmtpHost);
            this.vRetractGroup24.vPanelContainer.Controls.Add(this.vTextBoxSmtpPort);
            this.vRetractGroup24.vPanelContainer.Location = new System.Drawing.Point(18, 21);
            this.vRetractGroup24.vPanelContainer.Margin = new System.Windows.Forms.Padding(4);
            this.vRetractGroup24.vPanelContainer.Name = "_vPanelContainer";
            this.vRetractGroup24.vPanelContainer.Size = new System.Drawing.Size(558, 132);
            this.vRetractGroup24.vPanelContainer.TabIndex = 2;
            // 
            // vLabel17
            // 
            this.vLabel17.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel17.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel17.Location = new System.Drawing.Point(117, 95);
            this.vLabel17.Name = "vLabel17";
            this.vLabel17.Size = new System.Drawing.Size(145, 13);
            this.vLabel17.TabIndex = 14;
            this.vLabel17.Text = "Mot de passe (si requis) :";
            this.vLabel17.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // vTextBoxSmtpPassword
            // 
            this.vTextBoxSmtpPassword.ForceColor = false;
            this.vTextBoxSmtpPassword.Location = new System.Drawing.Point(286, 92);
            this.vTextBoxSmtpPassword.Name = "vTextBoxSmtpPassword";
            this.vTextBoxSmtpPassword.PasswordChar = '*';
            this.vTextBoxSmtpPassword.Size = new System.Drawing.Size(114, 22);
            this.vTextBoxSmtpPassword.SupportTransparency = false;
            this.vTextBoxSmtpPassword.TabIndex = 15;
            this.vTextBoxSmtpPassword.TextInterieur = "";
            // 
            // vLabel11
            // 
            this.vLabel11.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel11.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel11.Location = new System.Drawing.Point(117, 69);
            this.vLabel11.Name = "vLabel11";
            this.vLabel11.Size = new System.Drawing.Size(148, 13);
            this.vLabel11.TabIndex = 12;
            this.vLabel11.Text = "Nom d\'utilisateur (si requis) :";
            this.vLabel11.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // vTextBoxSmtpUser
            // 
            this.vTextBoxSmtpUser.ForceColor = false;
            this.vTextBoxSmtpUser.Location = new System.Drawing.Point(286, 66);
            this.vTextBoxSmtpUser.Name = "vTextBoxSmtpUser";
            this.vTextBoxSmtpUser.Size = new System.Drawing.Size(114, 22);
            this.vTextBoxSmtpUser.SupportTransparency = false;
            this.vTextBoxSmtpUser.TabIndex = 13;
            this.vTextBoxSmtpUser.TextInterieur = "";
            // 
            // vCheckBoxSmtpSSL
            // 
            this.vCheckBoxSmtpSSL.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBoxSmtpSSL.ImageFromIconPack = null;
            this.vCheckBoxSmtpSSL.Location = new System.Drawing.Point(53, 42);
            this.vCheckBoxSmtpSSL.Name = "vCheckBoxSmtpSSL";
            this.vCheckBoxSmtpSSL.Size = new System.Drawing.Size(105, 16);
            this.vCheckBoxSmtpSSL.TabIndex = 11;
            this.vCheckBoxSmtpSSL.Text = "Utiliser SSL";
            this.vCheckBoxSmtpSSL.UseVisualStyleBackColor = true;
            // 
            // vLabel15
            // 
            this.vLabel15.AutoSize = true;
            this.vLabel15.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel15.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel15.Location = new System.Drawing.Point(154, 43);
            this.vLabel15.Name = "vLabel15";
            this.vLabel15.Size = new System.Drawing.Size(188, 13);
            this.vLabel15.TabIndex = 2;
            this.vLabel15.Text = "Port du &service d\'envoi de courrier :";
            // 
            // vLabel16
            // 
            this.vLabel16.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel16.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel16.Location = new System.Drawing.Point(1, 15);
            this.vLabel16.Name = "vLabel16";
            this.vLabel16.Size = new System.Drawing.Size(189, 13);
            this.vLabel16.TabIndex = 0;
            this.vLabel16.Text = "&Hôte utilisé pour envoyer du courrier :";
            // 
            // vTextBoxSmtpHost
            // 
            this.vTextBoxSmtpHost.ForceColor = false;
            this.vTextBoxSmtpHost.Location = new System.Drawing.Point(196, 12);
            this.vTextBoxSmtpHost.Name = "vTextBoxSmtpHost";
            this.vTextBoxSmtpHost.Size = new System.Drawing.Size(204, 22);
            this.vTextBoxSmtpHost.SupportTransparency = false;
            this.vTextBoxSmtpHost.TabIndex = 1;
            this.vTextBoxSmtpHost.TextInterieur = "";
            // 
            // vTextBoxSmtpPort
            // 
            this.vTextBoxSmtpPort.ForceColor = false;
            this.vTextBoxSmtpPort.Location = new System.Drawing.Point(348, 40);
            this.vTextBoxSmtpPort.Name = "vTextBoxSmtpPort";
            this.vTextBoxSmtpPort.Size = new System.Drawing.Size(52, 22);
            this.vTextBoxSmtpPort.SupportTransparency = false;
            this.vTextBoxSmtpPort.TabIndex = 3;
            this.vTextBoxSmtpPort.Text = "25";
            this.vTextBoxSmtpPort.TextInterieur = "";
            // 
            // vRetractGroup23
            // 
            this.vRetractGroup23.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.vRetractGroup23.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup23.Dock = System.Windows.Forms.DockStyle.Top;
            this.vRetractGroup23.Location = new System.Drawing.Point(3, 359);
            this.vRetractGroup23.Margin = new System.Windows.Forms.Padding(4);
            this.vRetractGroup23.MinimumSize = new System.Drawing.Size(1, 1);
            this.vRetractGroup23.Name = "vRetractGroup23";
            this.vRetractGroup23.Size = new System.Drawing.Size(576, 142);
            this.vRetractGroup23.TabIndex = 2;
            this.vRetractGroup23.Title = "Options de sécurité";
            // 
            // vRetractGroup23.vPanelContainer
            // 
            this.vRetractGroup23.vPanelContainer.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup23.vPanelContainer.Controls.Add(this.vTextBox11);
            this.vRetractGroup23.vPanelContainer.Controls.Add(this.vLabel12);
            this.vRetractGroup23.vPanelContainer.Controls.Add(this.vLabel7);
            this.vRetractGroup23.vPanelContainer.Controls.Add(this.vTextBox10);
            this.vRetractGroup23.vPanelContainer.Controls.Add(this.vLabel13);
            this.vRetractGroup23.vPanelContainer.Controls.Add(this.vLabel8);
            this.vRetractGroup23.vPanelContainer.Controls.Add(this.vTextBox8);
            this.vRetractGroup23.vPanelContainer.Controls.Add(this.vTextBox9);
            this.vRetractGroup23.vPanelContainer.Location = new System.Drawing.Point(18, 21);
            this.vRetractGroup23.vPanelContainer.Margin = new System.Windows.Forms.Padding(4);
            this.vRetractGroup23.vPanelContainer.Name = "_vPanelContainer";
            this.vRetractGroup23.vPanelContainer.Size = new System.Drawing.Size(558, 120);
            this.vRetractGroup23.vPanelContainer.TabIndex = 2;
            // 
            // vTextBox11
            // 
            this.vTextBox11.ForceColor = false;
            this.vTextBox11.Location = new System.Drawing.Point(365, 89);
            this.vTextBox11.Name = "vTextBox11";
            this.vTextBox11.Size = new System.Drawing.Size(52, 22);
            this.vTextBox11.SupportTransparency = false;
            this.vTextBox11.TabIndex = 10;
            this.vTextBox11.Text = "30";
            this.vTextBox11.TextInterieur = "";
            // 
            // vLabel12
            // 
            this.vLabel12.AutoSize = true;
            this.vLabel12.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel12.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel12.Location = new System.Drawing.Point(18, 40);
            this.vLabel12.Name = "vLabel12";
            this.vLabel12.Size = new System.Drawing.Size(343, 13);
            this.vLabel12.TabIndex = 5;
            this.vLabel12.Text = "Attente (en ms.) pour chq mot de passe e&rroné (anti-BruteForce) : ";
            // 
            // vLabel7
            // 
            this.vLabel7.AutoSize = true;
            this.vLabel7.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel7.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel7.Location = new System.Drawing.Point(18, 92);
            this.vLabel7.Name = "vLabel7";
            this.vLabel7.Size = new System.Drawing.Size(319, 13);
            this.vLabel7.TabIndex = 9;
            this.vLabel7.Text = "Déla&i (en minutes) d\'inactivité maximum avant déconnexion : ";
            // 
            // vTextBox10
            // 
            this.vTextBox10.ForceColor = false;
            this.vTextBox10.Location = new System.Drawing.Point(365, 63);
            this.vTextBox10.Name = "vTextBox10";
            this.vTextBox10.Size = new System.Drawing.Size(52, 22);
            this.vTextBox10.SupportTransparency = false;
            this.vTextBox10.TabIndex = 8;
            this.vTextBox10.Text = "3";
            this.vTextBox10.TextInterieur = "";
            // 
            // vLabel13
            // 
            this.vLabel13.AutoSize = true;
            this.vLabel13.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel13.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel13.Location = new System.Drawing.Point(18, 66);
            this.vLabel13.Name = "vLabel13";
            this.vLabel13.Size = new System.Drawing.Size(343, 13);
            this.vLabel13.TabIndex = 7;
            this.vLabel13.Text = "Nb de tentatives maximales de mot de pa&sse avant déconnexion : ";
            // 
            // vLabel8
            // 
            this.vLabel8.AutoSize = true;
            this.vLabel8.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel8.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel8.Location = new System.Drawing.Point(18, 14);
            this.vLabel8.Name = "vLabel8";
            this.vLabel8.Size = new System.Drawing.Size(331, 13);
            this.vLabel8.TabIndex = 3;
            this.vLabel8.Text = "Temps ma&x. (en secondes) de la procédure de login (anti-DoS) : ";
            // 
            // vTextBox8
            // 
            this.vTextBox8.ForceColor = false;
            this.vTextBox8.Location = new System.Drawing.Point(365, 11);
            this.vTextBox8.Name = "vTextBox8";
            this.vTextBox8.Size = new System.Drawing.Size(52, 22);
            this.vTextBox8.SupportTransparency = false;
            this.vTextBox8.TabIndex = 4;
            this.vTextBox8.Text = "30";
            this.vTextBox8.TextInterieur = "";
            // 
            // vTextBox9
            // 
            this.vTextBox9.ForceColor = false;
            this.vTextBox9.Location = new System.Drawing.Point(365, 37);
            this.vTextBox9.Name = "vTextBox9";
            this.vTextBox9.Size = new System.Drawing.Size(52, 22);
            this.vTextBox9.SupportTransparency = false;
            this.vTextBox9.TabIndex = 6;
            this.vTextBox9.Text = "1000";
            this.vTextBox9.TextInterieur = "";
            // 
            // vRetractGroup22
            // 
            this.vRetractGroup22.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.vRetractGroup22.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup22.Dock = System.Windows.Forms.DockStyle.Top;
            this.vRetractGroup22.Location = new System.Drawing.Point(3, 86);
            this.vRetractGroup22.Margin = new System.Windows.Forms.Padding(4);
            this.vRetractGroup22.MinimumSize = new System.Drawing.Size(1, 1);
            this.vRetractGroup22.Name = "vRetractGroup22";
            this.vRetractGroup22.Size = new System.Drawing.Size(576, 273);
            this.vRetractGroup22.TabIndex = 1;
            this.vRetractGroup22.Title = "Options du support réseau";
            // 
            // vRetractGroup22.vPanelContainer
            // 
            this.vRetractGroup22.vPanelContainer.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vLabel21);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vTextBoxOPCCD);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vLabel20);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vTextBoxRepCharge);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vLabel19);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vTextBoxNbSQL);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vCheckBoxProxySyncLan);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vCheckBoxProxySync);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vCheckBox3);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vCheckBox4);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vLabel6);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vTextBox6);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vLabel9);
            this.vRetractGroup22.vPanelContainer.Controls.Add(this.vTextBox4);
            this.vRetractGroup22.vPanelContainer.Location = new System.Drawing.Point(18, 21);
            this.vRetractGroup22.vPanelContainer.Margin = new System.Windows.Forms.Padding(4);
            this.vRetractGroup22.vPanelContainer.Name = "_vPanelContainer";
            this.vRetractGroup22.vPanelContainer.Size = new System.Drawing.Size(558, 251);
            this.vRetractGroup22.vPanelContainer.TabIndex = 2;
            // 
            // vLabel21
            // 
            this.vLabel21.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel21.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel21.Location = new System.Drawing.Point(16, 223);
            this.vLabel21.Name = "vLabel21";
            this.vLabel21.Size = new System.Drawing.Size(332, 17);
            this.vLabel21.TabIndex = 19;
            this.vLabel21.Text = "Nombre maximum de distributions concurrentes aux enfants :";
            // 
            // vTextBoxOPCCD
            // 
            this.vTextBoxOPCCD.ForceColor = false;
            this.vTextBoxOPCCD.Location = new System.Drawing.Point(365, 220);
            this.vTextBoxOPCCD.Name = "vTextBoxOPCCD";
            this.vTextBoxOPCCD.Size = new System.Drawing.Size(52, 22);
            this.vTextBoxOPCCD.SupportTransparency = false;
            this.vTextBoxOPCCD.TabIndex = 18;
            this.vTextBoxOPCCD.Text = "4";
            this.vTextBoxOPCCD.TextInterieur = "";
            // 
            // vLabel20
            // 
            this.vLabel20.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel20.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel20.Location = new System.Drawing.Point(16, 197);
            this.vLabel20.Name = "vLabel20";
            this.vLabel20.Size = new System.Drawing.Size(332, 17);
            this.vLabel20.TabIndex = 17;
            this.vLabel20.Text = "Ressources allouées à la réplication (obsolète) :";
            // 
            // vTextBoxRepCharge
            // 
            this.vTextBoxRepCharge.Enabled = false;
            this.vTextBoxRepCharge.ForceColor = false;
            this.vTextBoxRepCharge.Location = new System.Drawing.Point(365, 194);
            this.vTextBoxRepCharge.Name = "vTextBoxRepCharge";
            this.vTextBoxRepCharge.Size = new System.Drawing.Size(52, 22);
            this.vTextBoxRepCharge.SupportTransparency = false;
            this.vTextBoxRepCharge.TabIndex = 16;
            this.vTextBoxRepCharge.Text = "100";
            this.vTextBoxRepCharge.TextInterieur = "";
            // 
            // vLabel19
            // 
            this.vLabel19.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel19.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel19.Location = new System.Drawing.Point(16, 171);
            this.vLabel19.Name = "vLabel19";
            this.vLabel19.Size = new System.Drawing.Size(332, 17);
            this.vLabel19.TabIndex = 15;
            this.vLabel19.Text = "Nombre de connexions SQL simultannées : ";
            // 
            // vTextBoxNbSQL
            // 
            this.vTextBoxNbSQL.ForceColor = false;
            this.vTextBoxNbSQL.Location = new System.Drawing.Point(365, 168);
            this.vTextBoxNbSQL.Name = "vTextBoxNbSQL";
            this.vTextBoxNbSQL.Size = new System.Drawing.Size(52, 22);
            this.vTextBoxNbSQL.SupportTransparency = false;
            this.vTextBoxNbSQL.TabIndex = 14;
            this.vTextBoxNbSQL.Text = "4";
            this.vTextBoxNbSQL.TextInterieur = "";
            // 
            // vCheckBoxProxySyncLan
            // 
            this.vCheckBoxProxySyncLan.AutoSize = true;
            this.vCheckBoxProxySyncLan.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBoxProxySyncLan.ImageFromIconPack = null;
            this.vCheckBoxProxySyncLan.Location = new System.Drawing.Point(22, 76);
            this.vCheckBoxProxySyncLan.Name = "vCheckBoxProxySyncLan";
            this.vCheckBoxProxySyncLan.Size = new System.Drawing.Size(405, 17);
            this.vCheckBoxProxySyncLan.TabIndex = 13;
            this.vCheckBoxProxySyncLan.Text = "Utiliser le proxy même pour les connexions locales quand il est disponible";
            this.vCheckBoxProxySyncLan.UseVisualStyleBackColor = true;
            // 
            // vCheckBoxProxySync
            // 
            this.vCheckBoxProxySync.AutoSize = true;
            this.vCheckBoxProxySync.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBoxProxySync.ImageFromIconPack = null;
            this.vCheckBoxProxySync.Location = new System.Drawing.Point(22, 53);
            this.vCheckBoxProxySync.Name = "vCheckBoxProxySync";
            this.vCheckBoxProxySync.Size = new System.Drawing.Size(229, 17);
            this.vCheckBoxProxySync.TabIndex = 10;
            this.vCheckBoxProxySync.Text = "Synchronisation par proxy si disponible";
            this.vCheckBoxProxySync.UseVisualStyleBackColor = true;
            // 
            // vCheckBox3
            // 
            this.vCheckBox3.AutoSize = true;
            this.vCheckBox3.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBox3.Checked = true;
            this.vCheckBox3.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vCheckBox3.ImageFromIconPack = null;
            this.vCheckBox3.Location = new System.Drawing.Point(21, 7);
            this.vCheckBox3.Name = "vCheckBox3";
            this.vCheckBox3.Size = new System.Drawing.Size(359, 17);
            this.vCheckBox3.TabIndex = 0;
            this.vCheckBox3.Text = "&Mise à jour automatique depuis le serveur de ZALVAREN Informatique";
            this.vCheckBox3.UseVisualStyleBackColor = true;
            // 
            // vCheckBox4
            // 
            this.vCheckBox4.AutoSize = true;
            this.vCheckBox4.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBox4.Checked = true;
            this.vCheckBox4.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vCheckBox4.ImageFromIconPack = null;
            this.vCheckBox4.Location = new System.Drawing.Point(22, 30);
            this.vCheckBox4.Name = "vCheckBox4";
            this.vCheckBox4.Size = new System.Drawing.Size(213, 17);
            this.vCheckBox4.TabIndex = 5;
            this.vCheckBox4.Text = "Ac&tiver le support de décompression";
            this.vCheckBox4.UseVisualStyleBackColor = true;
            // 
            // vLabel6
            // 
            this.vLabel6.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel6.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel6.Location = new System.Drawing.Point(16, 117);
            this.vLabel6.Name = "vLabel6";
            this.vLabel6.Size = new System.Drawing.Size(339, 17);
            this.vLabel6.TabIndex = 3;
            this.vLabel6.Text = "&Attente (en seconde) de reconnexion de réplication :";
            // 
            // vTextBox6
            // 
            this.vTextBox6.ForceColor = false;
            this.vTextBox6.Location = new System.Drawing.Point(365, 140);
            this.vTextBox6.Name = "vTextBox6";
            this.vTextBox6.Size = new System.Drawing.Size(52, 22);
            this.vTextBox6.SupportTransparency = false;
            this.vTextBox6.TabIndex = 7;
            this.vTextBox6.Text = "120";
            this.vTextBox6.TextInterieur = "";
            // 
            // vLabel9
            // 
            this.vLabel9.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel9.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel9.Location = new System.Drawing.Point(16, 143);
            this.vLabel9.Name = "vLabel9";
            this.vLabel9.Size = new System.Drawing.Size(339, 17);
            this.vLabel9.TabIndex = 6;
            this.vLabel9.Text = "Délai d\'att&ente des réponses du réplicateur parent (en secondes) :";
            // 
            // vTextBox4
            // 
            this.vTextBox4.ForceColor = false;
            this.vTextBox4.Location = new System.Drawing.Point(365, 114);
            this.vTextBox4.Name = "vTextBox4";
            this.vTextBox4.Size = new System.Drawing.Size(52, 22);
            this.vTextBox4.SupportTransparency = false;
            this.vTextBox4.TabIndex = 4;
            this.vTextBox4.Text = "300";
            this.vTextBox4.TextInterieur = "";
            this.vToolTip.SetToolTip(this.vTextBox4, "IMPORTANT : Ne jamais prévoir un délai de reconnexion inférieur à 120secondes !");
            // 
            // vRetractGroup21
            // 
            this.vRetractGroup21.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.vRetractGroup21.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup21.Dock = System.Windows.Forms.DockStyle.Top;
            this.vRetractGroup21.Location = new System.Drawing.Point(3, 3);
            this.vRetractGroup21.Margin = new System.Windows.Forms.Padding(4);
            this.vRetractGroup21.MinimumSize = new System.Drawing.Size(1, 1);
            this.vRetractGroup21.Name = "vRetractGroup21";
            this.vRetractGroup21.Size = new System.Drawing.Size(576, 83);
            this.vRetractGroup21.TabIndex = 0;
            this.vRetractGroup21.Title = "Options du journal";
            // 
            // vRetractGroup21.vPanelContainer
            // 
            this.vRetractGroup21.vPanelContainer.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup21.vPanelContainer.Controls.Add(this.vTextBox3);
            this.vRetractGroup21.vPanelContainer.Controls.Add(this.vLabel4);
            this.vRetractGroup21.vPanelContainer.Location = new System.Drawing.Point(18, 21);
            this.vRetractGroup21.vPanelContainer.Margin = new System.Windows.Forms.Padding(4);
            this.vRetractGroup21.vPanelContainer.Name = "_vPanelContainer";
            this.vRetractGroup21.vPanelContainer.Size = new System.Drawing.Size(558, 54);
            this.vRetractGroup21.vPanelContainer.TabIndex = 2;
            // 
            // vTextBox3
            // 
            this.vTextBox3.ForceColor = false;
            this.vTextBox3.Location = new System.Drawing.Point(365, 6);
            this.vTextBox3.Name = "vTextBox3";
            this.vTextBox3.Size = new System.Drawing.Size(52, 22);
            this.vTextBox3.SupportTransparency = false;
            this.vTextBox3.TabIndex = 2;
            this.vTextBox3.Text = "7";
            this.vTextBox3.TextInterieur = "";
            this.vTextBox3.Validated += new System.EventHandler(this.vTextBox3_Validated);
            // 
            // vLabel4
            // 
            this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel4.Location = new System.Drawing.Point(16, 9);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new System.Drawing.Size(335, 32);
            this.vLabel4.TabIndex = 1;
            this.vLabel4.Text = "Nombre de jours de journaux système que le service doit conserver :";
            // 
            // fileSchemaGroupeMagasins
            // 
            this.fileSchemaGroupeMagasins.Table = "groupe_magasins";
            // 
            // vContextMenu1
            // 
            this.vContextMenu1.ColorBar = System.Drawing.SystemColors.Highlight;
            this.vContextMenu1.IconMenu = null;
            this.vContextMenu1.MenuItems.AddRange(new ZalvarenControl.VMenuItem[] {
            this.vMenuItem1,
            this.vMenuItem2,
            this.menuItem1,
            this.menuItemDepuisStore});
            // 
            // vMenuItem1
            // 
            this.vMenuItem1.Image = null;
            this.vMenuItem1.ImageFromIconPack = null;
            this.vMenuItem1.Index = 0;
            this.vMenuItem1.OwnerDraw = true;
            this.vMenuItem1.Text = "Importer depuis un fichier...";
            this.vMenuItem1.Click += new System.EventHandler(this.vMenuItem1_Click);
            // 
            // vMenuItem2
            // 
            this.vMenuItem2.Image = null;
            this.vMenuItem2.ImageFromIconPack = null;
            this.vMenuItem2.Index = 1;
            this.vMenuItem2.OwnerDraw = true;
            this.vMenuItem2.Text = "Importer directement depuis le service...";
            this.vMenuItem2.Click += new System.EventHandler(this.vMenuItem2_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Image = null;
            this.menuItem1.ImageFromIconPack = null;
            this.menuItem1.Index = 2;
            this.menuItem1.OwnerDraw = true;
            this.menuItem1.Text = "-";
            // 
            // menuItemDepuisStore
            // 
            this.menuItemDepuisStore.Image = null;
            this.menuItemDepuisStore.ImageFromIconPack = null;
            this.menuItemDepuisStore.Index = 3;
            this.menuItemDepuisStore.OwnerDraw = true;
            this.menuItemDepuisStore.Text = "Depuis le magasin de certificats publiques de ZALVAREN Informatique ...";
            this.menuItemDepuisStore.Click += new System.EventHandler(this.menuItemDepuisStore_Click);
            // 
            // VisualRepRecord
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.conteneurTabForm);
            this.IdTable = "r.no_rep_replicateur";
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "VisualRepRecord";
            this.Size = new System.Drawing.Size(607, 457);
            this.SqlSelect = resources.GetString("$this.SqlSelect");
            this.conteneurTabForm.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.vGroupBox4.ResumeLayout(false);
            this.vGroupBox4.PerformLayout();
            this.vGroupBox3.ResumeLayout(false);
            this.vGroupBox2.ResumeLayout(false);
            this.vGroupBox2.PerformLayout();
            this.vGroupBox1.ResumeLayout(false);
            this.vTabPageFRep.ResumeLayout(false);
            this.vGroupBox6.ResumeLayout(false);
            this.vGroupBox6.PerformLayout();
            this.vGroupBox5.ResumeLayout(false);
            this.vGroupBox5.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.vRetractGroup24.vPanelContainer.ResumeLayout(false);
            this.vRetractGroup24.vPanelContainer.PerformLayout();
            this.vRetractGroup24.ResumeLayout(false);
            this.vRetractGroup24.PerformLayout();
            this.vRetractGroup23.vPanelContainer.ResumeLayout(false);
            this.vRetractGroup23.vPanelContainer.PerformLayout();
            this.vRetractGroup23.ResumeLayout(false);
            this.vRetractGroup23.PerformLayout();
            this.vRetractGroup22.vPanelContainer.ResumeLayout(false);
            this.vRetractGroup22.vPanelContainer.PerformLayout();
            this.vRetractGroup22.ResumeLayout(false);
            this.vRetractGroup22.PerformLayout();
            this.vRetractGroup21.vPanelContainer.ResumeLayout(false);
            this.vRetractGroup21.vPanelContainer.PerformLayout();
            this.vRetractGroup21.ResumeLayout(false);
            this.vRetractGroup21.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
