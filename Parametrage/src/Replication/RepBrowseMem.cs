/*
 * Shows replication services in a multi-column list that refreshes itself. A one-second timer
 * waits until _RefreshTime seconds have passed and the owning form is visible, then sends a status
 * request to the current replicator service in the background and regenerates the list. Status
 * notices tagged GREPSTAT arrive through InterceptRepStatNotice and are cached per host:port in
 * _LiveStates under a lock. After each generation the services are reloaded from rep_replicateur
 * and merged by id into Liste, and items no longer returned are removed. Each row then gets action
 * icons, an online state taken from a recent cached notice, and lag values rendered by
 * FormatageRetard. OnStart hooks the notices and starts the timer; OnClose undoes both.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using TemplateObjet;
using LienSGBDM;
using Listes;
using DesignProgress;
using RepCommon;
using RepGestionSQL;
using RepClient.RepMessaging;
using LoadResources;
using NetworkLayer.Comm;


namespace Parametrage.Replication
{
    /// <summary>
    /// List of replication services whose items are RepBrowseMemData; the constructor sets up all
    /// of its columns, image styles and event hooks.
    /// </summary>
    public class RepBrowseMem : BrowseMem<RepBrowseMemData>
    {
        /// <summary>
        /// The five icon columns hold action and online-state indicators;
        /// RepBrowseMem_EventResizeColonne keeps their widths fixed.
        /// </summary>
        BColumnHeader bColumnHeaderIconSync;
        BColumnHeader bColumnHeaderIconRepair;
        BColumnHeader bColumnHeaderIconBlocked;
        BColumnHeader bColumnHeaderIconRestore;
        BColumnHeader bColumnHeaderIconOnLive;
        BColumnHeader bColumnHeaderRepName;
        BColumnHeader bColumnHeaderHost;
        BColumnHeader bColumnHeaderPort;
        BColumnHeader bColumnHeaderParent;
        BColumnHeader bColumnHeaderMag;
        BColumnHeader bColumnHeaderLatingAll;
        BColumnHeader bColumnHeaderLatingPR;
        BColumnHeader bColumnHeaderLastSynchro;
        /// <summary>
        /// Ticks every second; vTimer_Tick decides whether enough time has passed to refresh.
        /// </summary>
        Timer vTimer;

        /// <summary>
        /// Seconds between refreshes. Each SQL load sets it to 15, 30 or 60 from the row count, and
        /// GetLiveState also uses it to widen how long a cached state counts as fresh.
        /// </summary>
        private int _RefreshTime = 15;
        /// <summary>
        /// Set far in the past so the first tick refreshes at once.
        /// </summary>
        private DateTime _LastRefresh = new DateTime(2000, 1, 1);

        /// <summary>
        /// Latest status notice per service, keyed "host:port" with the host trimmed and
        /// lowercased. InterceptRepStatNotice writes it and GetLiveState reads it, both under a
        /// lock on this dictionary.
        /// </summary>
        private Dictionary<string, LiveState> _LiveStates = new Dictionary<string, LiveState>();
        /// <summary>
        /// Pairs a received state with the local time it arrived, so stale states can be ignored.
        /// </summary>
        private class LiveState
        {
            public RepState State;
            public DateTime UpdateDate = DateTime.Now;

            /// <summary>
            /// Replaces the state and restamps the arrival time, so a repeated notice for the same
            /// key keeps the entry fresh.
            /// </summary>
            public void Update(RepState State)
            {
                this.UpdateDate = DateTime.Now;
                this.State = State;
            }
        }

        /// <summary>
        /// Builds the timer, the 13 columns and the 9 image styles, then hooks the list events. The
        /// timer is not started here; only OnStart starts it.
        /// </summary>
        public RepBrowseMem()
        {
            this.vTimer = new Timer();
            this.vTimer.Interval = 1000;
            this.vTimer.Tick += new EventHandler(vTimer_Tick);

            bColumnHeaderRepName = new BColumnHeader();
            bColumnHeaderHost = new BColumnHeader();
            bColumnHeaderPort = new BColumnHeader();
            bColumnHeaderParent = new BColumnHeader();
            bColumnHeaderMag = new BColumnHeader();
            bColumnHeaderLatingPR = new BColumnHeader();
            bColumnHeaderLatingAll = new BColumnHeader();
            bColumnHeaderLastSynchro = new BColumnHeader();

            // Image styles for cells; all nine are registered in StyleCase further down.
            bStyleRetardSnd = new BStyle(this);
            bStyleRetardRec = new BStyle(this);
            bStyleRepBlock = new BStyle(this);
            bStyleRepRestore = new BStyle(this);
            bStyleRepRepair = new BStyle(this);
            bStyleRepSync = new BStyle(this);

            bStyleOffLine = new BStyle(this);
            bStyleOnline = new BStyle(this);
            bStyleSemiOnline = new BStyle(this);

            bStyleRetardSnd.Image = LoadPack.GetImage("RepLateOut");
            bStyleRetardRec.Image = LoadPack.GetImage("RepLateIn");
            bStyleRepBlock.Image = LoadPack.GetImage("RepBlocked");
            bStyleRepRestore.Image = LoadPack.GetImage("RepRestore");
            bStyleRepRepair.Image = LoadPack.GetImage("RepReview");
            bStyleRepSync.Image = LoadPack.GetImage("RepSync");

            bStyleOffLine.Image = LoadPack.GetImage("drpl_off");
            bStyleOnline.Image = LoadPack.GetImage("drpl_onc");
            bStyleSemiOnline.Image = LoadPack.GetImage("drpl_on");

            bColumnHeaderIconSync = new BColumnHeader();
            bColumnHeaderIconRepair = new BColumnHeader();
            bColumnHeaderIconBlocked = new BColumnHeader();
            bColumnHeaderIconRestore = new BColumnHeader();
            bColumnHeaderIconOnLive = new BColumnHeader();
            //Declaration des colonnes de la liste (3e methode)    
            RepBrowseMem_EventResizeColonne(this, EventArgs.Empty);
            // The resize handler has just set the icon widths. It is bound again to
            // EventResizeColonne at the end of the constructor, so those widths are reapplied
            // after each resize.
            bColumnHeaderIconSync.Control.Controls[0].Enabled = false;
            bColumnHeaderIconRepair.Control.Controls[0].Enabled = false;
            bColumnHeaderIconBlocked.Control.Controls[0].Enabled = false;
            bColumnHeaderIconRestore.Control.Controls[0].Enabled = false;
            bColumnHeaderIconOnLive.Control.Controls[0].Enabled = false;
            //Personnalisation de la premiere colonne
            bColumnHeaderIconSync.Text = "Synchronisation demandée";
            bColumnHeaderIconRepair.Text = "En réparation de réplication";
            bColumnHeaderIconBlocked.Text = "Suspendu";
            bColumnHeaderIconRestore.Text = "Restauration de la base";
            bColumnHeaderIconOnLive.Text = "Etat général";
            //Personnalisation de la colonne ELEMENT
            bColumnHeaderRepName.ColForeColor = Color.Black;
            bColumnHeaderRepName.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderRepName.ForeColor = SystemColors.ControlText;
            bColumnHeaderRepName.FormatChamp = ColumnCasing.CaracteresPremierMajuscule;
            bColumnHeaderRepName.IconPackImg = null;
            bColumnHeaderRepName.ListView = this;
            bColumnHeaderRepName.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderRepName.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderRepName.Text = "Nom du service de réplication";
            bColumnHeaderRepName.Width = 200;
            bColumnHeaderRepName.ImageIndex = 0;
            bColumnHeaderRepName.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderRepName.ColForeColor = Color.Black;
            bColumnHeaderRepName.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderRepName.ForeColor = SystemColors.ControlText;
            bColumnHeaderRepName.FormatChamp = ColumnCasing.CaracteresPremierMajuscule;
            bColumnHeaderRepName.IconPackImg = null;
            bColumnHeaderRepName.ListView = this;
            bColumnHeaderRepName.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderRepName.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderRepName.Text = "Nom du service de réplication";
            bColumnHeaderRepName.Width = 200;
            bColumnHeaderRepName.ImageIndex = 0;
            //Personnalisation de la colonne HOST
            bColumnHeaderHost.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderHost.ColForeColor = Color.Black;
            bColumnHeaderHost.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderHost.ForeColor = SystemColors.ControlText;
            bColumnHeaderHost.FormatChamp = ColumnCasing.CaracteresMajuscules;
            bColumnHeaderHost.IconPackImg = null;
            bColumnHeaderHost.ListView = this;
            bColumnHeaderHost.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderHost.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderHost.Text = "Hôte";
            bColumnHeaderHost.Width = 110;
            //Personnalisation de la colonne PORT
            bColumnHeaderPort.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderPort.ColForeColor = Color.Black;
            bColumnHeaderPort.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderPort.ForeColor = SystemColors.ControlText;
            bColumnHeaderPort.IconPackImg = null;
            bColumnHeaderPort.ListView = this;
            bColumnHeaderPort.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderPort.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderPort.Text = "Port";
            bColumnHeaderPort.Width = 50;
            bColumnHeaderPort.ColAlign = ContentAlignment.MiddleRight;
            //Personnalisation de la colonne PARENT
            bColumnHeaderParent.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderParent.ColForeColor = Color.Black;
            bColumnHeaderParent.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderParent.ForeColor = SystemColors.ControlText;
            bColumnHeaderParent.FormatChamp = ColumnCasing.CaracteresMajuscules;
            bColumnHeaderParent.IconPackImg = null;
            bColumnHeaderParent.ListView = this;
            bColumnHeaderParent.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderParent.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderParent.Text = "Service de réplication superviseur";
            bColumnHeaderParent.Width = 200;
            //Personnalisation de la colonne Magasin
            bColumnHeaderMag.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderMag.ColForeColor = Color.Black;
            bColumnHeaderMag.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderMag.ForeColor = SystemColors.ControlText;
            bColumnHeaderMag.IconPackImg = null;
            bColumnHeaderMag.ListView = this;
            bColumnHeaderMag.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderMag.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderMag.Text = "Magasin géré";
            bColumnHeaderMag.Width = 90;
            //Personnalisation de la colonne DUREE
            bColumnHeaderLatingPR.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLatingPR.ColForeColor = Color.Black;
            bColumnHeaderLatingPR.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLatingPR.ForeColor = SystemColors.ControlText;
            bColumnHeaderLatingPR.IconPackImg = null;
            bColumnHeaderLatingPR.ListView = this;
            bColumnHeaderLatingPR.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderLatingPR.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLatingPR.Text = "Retard (pr)";
            bColumnHeaderLatingPR.Width = 70;
            bColumnHeaderLatingPR.FormatChamp = ColumnCasing.Duree;
            // procStyle passes each cell's values to FormatageRetard, so the cells of this column
            // must carry an object array whose first item is an int count of seconds.
            bColumnHeaderLatingPR.procStyle = new ProcedureFormatage.PTransform(FormatageRetard);
            //Personnalisation de la colonne DUREE
            bColumnHeaderLatingAll.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLatingAll.ColForeColor = Color.Black;
            bColumnHeaderLatingAll.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLatingAll.ForeColor = SystemColors.ControlText;
            bColumnHeaderLatingAll.IconPackImg = null;
            bColumnHeaderLatingAll.ListView = this;
            bColumnHeaderLatingAll.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderLatingAll.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLatingAll.Text = "Retard (ts)";
            bColumnHeaderLatingAll.Width = 70;
            bColumnHeaderLatingAll.FormatChamp = ColumnCasing.Duree;
            // Same formatter and the same cell-value rule as the medium-lag column above.
            bColumnHeaderLatingAll.procStyle = new ProcedureFormatage.PTransform(FormatageRetard);
            //Personnalisation de la colonne DUREE
            bColumnHeaderLastSynchro.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLastSynchro.ColForeColor = Color.Black;
            bColumnHeaderLastSynchro.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLastSynchro.ForeColor = SystemColors.ControlText;
            bColumnHeaderLastSynchro.IconPackImg = null;
            bColumnHeaderLastSynchro.ListView = this;
            bColumnHeaderLastSynchro.MargeColumn = new Rectangle(0, 0, 0, 0);
            bColumnHeaderLastSynchro.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            bColumnHeaderLastSynchro.Text = "Dernière synchro.";
            bColumnHeaderLastSynchro.Width = 70;
            bColumnHeaderLastSynchro.FormatChamp = ColumnCasing.Duree;
            // The row callback fills this column with the seconds since LastSynchro, or -1 for a
            // service with no parent, which shows as "-".
            bColumnHeaderLastSynchro.procStyle = new ProcedureFormatage.PTransform(FormatageRetard);
            //Ajout des colonnes a la liste
            this.Columns.AddRange(new BColumnHeader[] { bColumnHeaderIconBlocked, bColumnHeaderIconRepair, bColumnHeaderIconSync, bColumnHeaderIconRestore, bColumnHeaderIconOnLive, bColumnHeaderRepName, bColumnHeaderHost, bColumnHeaderPort, bColumnHeaderParent, bColumnHeaderMag, bColumnHeaderLatingPR, bColumnHeaderLatingAll, bColumnHeaderLastSynchro });
            // Styles
            this.StyleCase.Add(bStyleRetardSnd);
            this.StyleCase.Add(bStyleRetardRec);
            this.StyleCase.Add(bStyleRepBlock);
            this.StyleCase.Add(bStyleRepRestore);
            this.StyleCase.Add(bStyleRepRepair);
            this.StyleCase.Add(bStyleRepSync);
            this.StyleCase.Add(bStyleOffLine);
            this.StyleCase.Add(bStyleOnline);
            this.StyleCase.Add(bStyleSemiOnline);
            //Forcage de l'entete de colonne
            Browse.AutoFormat.ForceFormat(bColumnHeaderMag, Browse.FormatHeaderType.ColonnePersonalisee, "mag");
            this.MultiSelect = true;
            //On cache
            bColumnHeaderHost.Cacher();
            bColumnHeaderPort.Cacher();
            bColumnHeaderLastSynchro.Cacher();

            // AppelLigneParLigne builds each row's cells; ApresGenerationList reloads Liste from
            // the database.
            AppelLigneParLigne += new TAppelLigneParLigne(RepBrowseMem_AppelLigneParLigne);
            ApresGenerationList += new EventHandler(RepBrowseMem_ApresGenerationList);

            EventResizeColonne += new EventHandler(RepBrowseMem_EventResizeColonne);
        }

        /// <summary>
        /// Fixed widths are 24 for the four action icons and 16 for the online-state icon. This
        /// runs from the constructor and on every EventResizeColonne, so a user resize does not
        /// keep other widths.
        /// </summary>
        void RepBrowseMem_EventResizeColonne(object sender, EventArgs e)
        {
            this.bColumnHeaderIconSync.Width = 24;
            this.bColumnHeaderIconRepair.Width = 24;
            this.bColumnHeaderIconBlocked.Width = 24;
            this.bColumnHeaderIconRestore.Width = 24;
            this.bColumnHeaderIconOnLive.Width = 16;
        }

        /// <summary>
        /// Acts only once _RefreshTime seconds have passed since the last refresh. For example,
        /// with _RefreshTime 30 and a last refresh 29.5 s ago the tick does nothing, and the tick
        /// at about 30.5 s starts a refresh.
        /// </summary>
        void vTimer_Tick(object sender, EventArgs e)
        {
            if ((DateTime.Now - _LastRefresh).TotalSeconds >= _RefreshTime)
            {
                Form TopForm = this.FindForm();
                // When the control is on no form, or the form is hidden, _LastRefresh is left
                // unchanged, so the refresh runs on the first tick after the form shows again.
                if (TopForm != null && TopForm.Visible)
                {
                    // Stamped before the background work starts, so later ticks don't launch a
                    // second refresh while this one runs.
                    _LastRefresh = DateTime.Now;
                    Traitment vTraitment = new Traitment();
                    vTraitment.QuietTime = 30000;
                    vTraitment.DeactiveLesSaisie = false;
                    // The request goes out only when a replicator service is current. Nothing is
                    // read back here; live states reach _LiveStates only through
                    // InterceptRepStatNotice.
                    vTraitment.TraitmentProc += delegate(Traitment Source, ProgressStats Stats)
                    {
                        if (SGBDM.Replicateur.CurrentService != null)
                        {
                            SGBDM.Replicateur.Send(Source, "CTRLREP GETREPSSTATUS");
                        }
                    };
                    // bd ignores the completion's error argument and always regenerates the list.
                    vTraitment.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(bd);
                    vTraitment.BeginExecute(TopForm, new object[0]);
                }
            }
        }

        /// <summary>
        /// Hooks GREPSTAT notices before starting the timer, then ticks once by hand so the first
        /// refresh doesn't wait a second. Pair each call with OnClose.
        /// </summary>
        public void OnStart()
        {
            SGBDM.Replicateur.InterceptNotice("GREPSTAT", InterceptRepStatNotice);
            vTimer.Start();
            vTimer_Tick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the timer first so no new status request goes out, then unhooks the notice handler
        /// registered by OnStart.
        /// </summary>
        public void OnClose()
        {
            vTimer.Stop();
            SGBDM.Replicateur.StopInterceptNotice("GREPSTAT", InterceptRepStatNotice);
        }

        /// <summary>
        /// Parses the notice body as an XML RepState and stores it under "host:port". For example,
        /// host " Rep1 " and port 5000 give "rep1:5000", the same key the row callback builds from
        /// the database host and port. Any exception during parsing or storing is swallowed and the
        /// notice dropped. The method returns false on every path.
        /// </summary>
        private bool InterceptRepStatNotice(TALDABEXClient Client, string NoticeHead, string NoticeData)
        {
            try
            {
                RepClient.RepMessaging.RepState RepState = SerializableXml<RepClient.RepMessaging.RepState>.LoadFromXML(NoticeData.Trim());
                if (RepState != null)
                {
                    string Key = RepState.ServiceID.Host.Trim().ToLower() + ":" + RepState.ServiceID.Port.ToString();

                    // Checking, adding and updating under one lock keeps them together, since
                    // GetLiveState reads the same dictionary.
                    lock (this._LiveStates)
                    {
                        if (this._LiveStates.ContainsKey(Key) == false)
                        {
                            this._LiveStates.Add(Key, new LiveState());
                        }
                        this._LiveStates[Key].Update(RepState);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Cell formatter for the lag and last-synchro columns; Values[0] must be a boxed int of
        /// seconds. Null Values or a negative count give "-", zero gives an empty string, and a
        /// positive count goes through FormatApproxDuration. For example, 90 becomes a TimeSpan of
        /// 1 min 30 s.
        /// </summary>
        string FormatageRetard(TemplateObjet.ParamsControl.IParamsValues ParamValues, RepCommon.IDonneeTransform IDonneeTransform, object[] Values)
        {
            int Second = -1;
            if (Values != null)
            {
                // A first value that is not a boxed int makes this unboxing cast throw.
                Second = (int)Values[0];
            }
            if (Second < 0)
            {
                return "-";
            }
            else if (Second == 0)
            {
                return ""; // pour regler les soucis de mises a jour de l'ecran
            }
            return LoadPack.FormatApproxDuration(new TimeSpan(0, 0, Second));
        }

        /// <summary>
        /// Reloads the services after each list generation. Existing items are indexed by Id and
        /// flagged not updated, and each database row updates or creates its item. Items still
        /// unflagged at the end are removed. Existing items are reused rather than recreated, so
        /// their object identity survives the reload.
        /// </summary>
        void RepBrowseMem_ApresGenerationList(object sender, EventArgs e)
        {
            // A null list is replaced by an empty one so the merge below can add to it.
            if (this.Liste == null)
            {
                this.Liste = new List<RepBrowseMemData>();
            }

            Dictionary<string, RepBrowseMemData> iData = new Dictionary<string, RepBrowseMemData>();
            foreach (RepBrowseMemData Data in this.Liste)
            {
                // Add throws on a duplicate Id, so Liste must hold unique Ids. The parent
                // placeholders below go through the same index to keep it that way.
                iData.Add(Data.Id, Data);
                // Cleared so that only items seen in this load survive the removal loop.
                Data.Updated = false;
            }

            // When not connected, no row is read and every item keeps Updated false, so the
            // removal loop below empties the list.
            if (SGBDM.ListeConnexions.Connected)
            {
                // Store fields come from ChampSqlMagasin with the alias "mag". Their count is
                // taken from the commas in the returned text: for example, "a, b, c" gives 3
                // fields, read from ordinal 12 on.
                string magFormat = ProcedureFormatage.ChampSqlMagasin(new string[] { "mag" });
                int nbFieldMagFormat = magFormat.Split(',').Length;

                Traitment vTrt = new Traitment();
                vTrt.TraitmentProc += delegate(Traitment Source, ProgressStats Stats)
                {
                    // Ordinals used below: 0 id, 1 host, 2 port, 3 parent id, 4 name, 5 action
                    // flags, 6 to 9 send/receive marks, 10 last synchro, 11 pending synchro text.
                    // After these come the store fields, the token count and the quarantine flag.
                    SQLDirectReader vDataReader = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT rep.no_rep_replicateur, rep.url, rep.port, rep.no_replicateur_maitre, rep.complete_name, rep.action, rep.snd_mark_medium, rep.rcv_mark_medium, rep.snd_mark_all, rep.rcv_mark_all, rep.last_synchro, rep.synchro_a_faire, " + magFormat + ", (SELECT COUNT(*) FROM rep_token WHERE no_rep_replicateur = rep.no_rep_replicateur) AS nbTokens, rep.quarantaine FROM rep_replicateur AS rep LEFT JOIN magasin AS mag ON (mag.no_magasin = rep.no_magasin)");
                    vDataReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        int nbRows = 0;
                        while (SqlDataResult.DataReader.Read())
                        {
                            nbRows++;
                            string id = SqlDataResult.DataReader.GetString(0);

                            RepBrowseMemData Data = null;
                            // A row matching an item already in the list, or a placeholder made
                            // for an earlier row's parent, reuses that item and overwrites its
                            // fields in place.
                            if (iData.ContainsKey(id))
                            {
                                Data = iData[id];
                            }
                            else
                            {
                                Data = new RepBrowseMemData();
                                Data.Id = id;
                                iData.Add(Data.Id, Data);
                                this.Liste.Add(Data);
                            }

                            Data.Updated = true;
                            Data.Hostname = SqlDataResult.DataReader.GetString(1);
                            // Convert.ToUInt16 throws for a port outside 0 to 65535.
                            Data.Port = Convert.ToUInt16(SqlDataResult.DataReader.GetValue(2));
                            Data.ServiceName = SqlDataResult.DataReader.GetString(4);
                            Data.Actions = (Constantes.RepActions)(SqlDataResult.DataReader.GetInt32(5));
                            // Marks are converted to local time to match the DateTime.Now
                            // comparisons in FormatRetard and in the row callback.
                            Data.MediumSndLT = SqlDataResult.DataReader.GetDateTime(6).ToLocalTime();
                            Data.MediumRcvLT = SqlDataResult.DataReader.GetDateTime(7).ToLocalTime();
                            Data.AllSndLT = SqlDataResult.DataReader.GetDateTime(8).ToLocalTime();
                            Data.AllRcvLT = SqlDataResult.DataReader.GetDateTime(9).ToLocalTime();
                            Data.LastSynchro = SqlDataResult.DataReader.GetDateTime(10).ToLocalTime();
                            // Stays MinValue when column 11 is null or empty.
                            Data.NextSynchro = DateTime.MinValue;
                            if (SqlDataResult.DataReader.GetString(11) != null && SqlDataResult.DataReader.GetString(11) != "")
                            {
                                Data.NextSynchro = StringSQL.FromSQLDateTime(SqlDataResult.DataReader.GetString(11)).ToLocalTime();
                            }
                            // Store values start right after the 12 fixed columns. fieldOffset
                            // then moves on to the token count and the quarantine flag, so their
                            // ordinals depend on nbFieldMagFormat: with 3 store fields they are 15
                            // and 16.
                            int fieldOffset = 12;
                            object[] magValues = new object[nbFieldMagFormat];
                            for (int i = 0; i < magValues.Length; i++)
                            {
                                magValues[i] = SqlDataResult.DataReader.GetValue(fieldOffset++);
                            }
                            Data.MagasinDetails = magValues;

                            Data.NbTokens = SqlDataResult.DataReader.GetInt32(fieldOffset++);
                            Data.Quarantaine = SqlDataResult.DataReader.GetBoolean(fieldOffset++);

                            // A null or empty parent id marks a top-level service, for which
                            // FormatRetard and the row callback show "-" as lag.
                            string parentId = SqlDataResult.DataReader.GetString(3);
                            if (string.IsNullOrEmpty(parentId))
                            {
                                Data.Parent = null;
                            }
                            else
                            {
                                if (iData.ContainsKey(parentId))
                                {
                                    Data.Parent = iData[parentId];
                                }
                                else
                                {
                                    // A parent not yet read gets a placeholder holding only its
                                    // Id, flagged updated so the removal loop keeps it. When its
                                    // own row comes later, it is found in iData and filled in.
                                    Data.Parent = new RepBrowseMemData();
                                    Data.Parent.Id = parentId;
                                    Data.Parent.Updated = true;
                                    iData.Add(Data.Parent.Id, Data.Parent);
                                    this.Liste.Add(Data.Parent);
                                }
                            }
                        }
                        // The interval follows the row count: up to 10 rows give 15 s, 11 to 50
                        // give 30 s, and more than 50 give 60 s. With 25 rows it becomes 30 s,
                        // which also moves the freshness limit in GetLiveState to 60 s.
                        int expectedRefreshTime = 15;
                        if (nbRows > 10)
                        {
                            expectedRefreshTime = 30;
                        }
                        if (nbRows > 50)
                        {
                            expectedRefreshTime = 60;
                        }
                        _RefreshTime = expectedRefreshTime;
                    };
                    vDataReader.Execute(Source);
                };
                vTrt.Execute(this.FindForm());
            }

            // Items to drop are gathered first because removing from Liste inside its own foreach
            // would throw.
            List<RepBrowseMemData> RepBrowseMemDataDel = null;
            foreach (RepBrowseMemData Data in this.Liste)
            {
                if (!Data.Updated)
                {
                    if (RepBrowseMemDataDel == null)
                    {
                        RepBrowseMemDataDel = new List<RepBrowseMemData>();
                    }
                    RepBrowseMemDataDel.Add(Data);
                }
            }
            if (RepBrowseMemDataDel != null)
            {
                foreach (RepBrowseMemData Data in RepBrowseMemDataDel)
                {
                    this.Liste.Remove(Data);
                }
            }
        }

        /// <summary>
        /// Returns the cached state for a "host:port" key only if it arrived less than _RefreshTime
        /// + 30 seconds ago, for example 45 s with the default 15 s. Older or missing entries give
        /// null, which the row callback shows as disconnected.
        /// </summary>
        RepState GetLiveState(string id)
        {
            lock (this._LiveStates)
            {
                if (this._LiveStates.ContainsKey(id))
                {
                    LiveState livestate = this._LiveStates[id];
                    if ((DateTime.Now - livestate.UpdateDate).TotalSeconds < (_RefreshTime + 30))
                        return livestate.State;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns how many seconds DT plus one hour lies in the past, or 0 if it does not. For
        /// example, a mark two hours old gives 3600, while a mark 30 minutes old gives 0, which
        /// FormatageRetard shows blank.
        /// </summary>
        private int FormatRetard(DateTime DT)
        {
            DateTime aDT = DT.AddSeconds(3600); // On decale de 1h a cause du passage a l'heure d'été
            if (aDT < DateTime.Now)
            {
                return (int)(DateTime.Now - aDT).TotalSeconds;
            }
            return 0;
        }

        /// <summary>
        /// Builds a lag cell from a send/receive mark pair. A top-level service gets -1, shown as
        /// "-". Otherwise a positive send lag is used with Apparence 2; failing that, the receive
        /// lag is used, with Apparence 3 if it is positive. When both lags are 0 the cell holds 0
        /// and no Apparence is set.
        /// </summary>
        private BListViewModule FormatRetard(RepBrowseMemData DonneeDansListe, DateTime DT_SND, DateTime DT_RCV)
        {
            BListViewModule Module = new BListViewModule();
            if (DonneeDansListe.Parent == null)
            {
                Module.donnee = new Object[] { -1 };
            }
            else
            {
                int Retard = FormatRetard(DT_SND);
                if (Retard > 0)
                {
                    Module.Apparence = 2;
                }
                else
                {
                    Retard = this.FormatRetard(DT_RCV);
                    if (Retard > 0)
                    {
                        Module.Apparence = 3;
                    }
                }
                Module.donnee = new Object[] { Retard };
            }
            return Module;
        }

        /// <summary>
        /// Builds an icon cell for the flags in Action. If any of them is set on the item, the cell
        /// takes Style as Apparence and its text lists each matching flag's description, joined by
        /// ", ". For a Disable cell, a quarantined item counts as disabled even without the flag,
        /// and every listed entry reads "Désactivé!". When dateState is given, the Suspend entry is
        /// followed by that date and time. With no matching flag the cell stays empty.
        /// </summary>
        private BListViewModule Iconize(RepBrowseMemData Data, int Style, Constantes.RepActions Action, DateTime? dateState = null)
        {
            Constantes.RepActions DataAction = Data.Actions;
            if ((Action & Constantes.RepActions.Disable) == Constantes.RepActions.Disable && Data.Quarantaine)
            {
                DataAction |= Constantes.RepActions.Disable;
            }
            BListViewModule Module = new BListViewModule("");
            if ((DataAction & Action) > 0)
            {
                Module.Apparence = Style;
                StringBuilder Text = new StringBuilder();
                // Enum values are walked in declaration order, so the text lists flags in that
                // order. Values sharing no bit with both Action and the item's flags are skipped.
                foreach (Constantes.RepActions iAction in Enum.GetValues(typeof(Constantes.RepActions)))
                {
                    if ((iAction & Action) > 0 && (DataAction & iAction) > 0)
                    {
                        if (Text.Length > 0)
                        {
                            Text.Append(", ");
                        }
                        if ((Action & Constantes.RepActions.Disable) == Constantes.RepActions.Disable
                            && Data.Quarantaine)
                        {
                            Text.Append("Désactivé!");
                        }
                        else
                        {
                            Text.Append(iAction.ReturnDescription());
                        }
                        if (dateState.HasValue && iAction == Constantes.RepActions.Suspend)
                        {
                            Text.AppendFormat(" le {0} à {1}",dateState.Value.ToString("D"),dateState.Value.ToShortTimeString());
                        }
                    }
                }
                Module.Donnee = Text.ToString();
            }
            return Module;
        }

        /// <summary>
        /// Fills one row's cells by position in the array below. The last two cells, the Id and a
        /// constant "0", go beyond the 13 columns.
        /// </summary>
        void RepBrowseMem_AppelLigneParLigne(List<RepBrowseMemData> Liste, RepBrowseMemData DonneeDansListe, BListViewItem Ligne)
        {
            if (DonneeDansListe != null)
            {
                string parent = "";
                if (DonneeDansListe.Parent != null)
                {
                    parent = DonneeDansListe.Parent.CompleteName;
                }

                int retard = -1;
                if (DonneeDansListe.Parent != null)
                {
                    // Seconds since the last synchronisation, without the one-hour offset that
                    // FormatRetard applies. Top-level services keep -1 and show "-".
                    retard = (int)(DateTime.Now - DonneeDansListe.LastSynchro).TotalSeconds;
                }

                BListViewModule Module_OnLive = new BListViewModule("");
                RepState LiveState = null;
                // Built the same way as the key in InterceptRepStatNotice, so a notice matches a
                // database row only when the trimmed host, ignoring case, and the port both match.
                string liveStateKey = DonneeDansListe.Hostname.Trim().ToLower() + ":" + DonneeDansListe.Port.ToString();
                LiveState = GetLiveState(liveStateKey);
                // No fresh state means disconnected (Apparence 8). A state busy downloading the
                // database or updating binaries gets Apparence 10, and any other state gets
                // Apparence 9.
                if (LiveState == null)
                {
                    Module_OnLive.Apparence = 8;
                    Module_OnLive.Donnee = LoadPack.Translate("Déconnecté");
                }
                else if (LiveState.ActionInProgress == RepState.SpecialAction.DownLoadDB)
                {
                    Module_OnLive.Apparence = 10;
                    Module_OnLive.Donnee = LoadPack.Translate("Téléchargement de la base de données");
                }
                else if (LiveState.ActionInProgress == RepState.SpecialAction.BinaryUpdate)
                {
                    Module_OnLive.Apparence = 10;
                    Module_OnLive.Donnee = LoadPack.Translate("Mise à jour binaire en cours");
                }
                else
                {
                    Module_OnLive.Apparence = 9;
                    Module_OnLive.Donnee = LoadPack.Translate("En ligne");
                }

                // The third icon cell receives NextSynchro as the date appended to a Suspend
                // entry.
                Ligne.data = new BListViewModule[] {
                        Iconize(DonneeDansListe, 4, Constantes.RepActions.Disable),
                        Iconize(DonneeDansListe, 6, Constantes.RepActions.SynchroRequested | Constantes.RepActions.SndLog),
                        Iconize(DonneeDansListe, 7, Constantes.RepActions.Suspend | Constantes.RepActions.Restore, DonneeDansListe.NextSynchro),
                        Iconize(DonneeDansListe, 5, Constantes.RepActions.Repair1 | Constantes.RepActions.Repair2),
                        Module_OnLive,
                        new BListViewModule(DonneeDansListe.CompleteName),
                        new BListViewModule(DonneeDansListe.Hostname),
                        new BListViewModule(Convert.ToString(DonneeDansListe.Port)),
                        new BListViewModule(parent),
                        new BListViewModule(DonneeDansListe.MagasinDetails),
                        FormatRetard(DonneeDansListe, DonneeDansListe.MediumSndLT, DonneeDansListe.MediumRcvLT),
                        FormatRetard(DonneeDansListe, DonneeDansListe.AllSndLT, DonneeDansListe.AllRcvLT),
                        new BListViewModule(new Object[] {retard}),
                        new BListViewModule(DonneeDansListe.Id),
                        new BListViewModule("0")
                };
                // The row keeps its data item in Tag.
                Ligne.Tag = DonneeDansListe;
            }
        }

        /// <summary>
        /// Completion handler of the timer's background status request. It ignores the error and
        /// the handled flag and always calls GeneListe, so every refresh cycle ends with a rebuild
        /// even when the request failed or was not sent.
        /// </summary>
        private void bd(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            this.GeneListe();
        }

        /// <summary>
        /// Image styles created in the constructor and added to StyleCase in this order.
        /// </summary>
        private Listes.BStyle bStyleRetardSnd;
        private Listes.BStyle bStyleRetardRec;
        private Listes.BStyle bStyleRepBlock;
        private Listes.BStyle bStyleRepRestore;
        private Listes.BStyle bStyleRepRepair;
        private Listes.BStyle bStyleRepSync;

        private Listes.BStyle bStyleOffLine;
        private Listes.BStyle bStyleOnline;
        private Listes.BStyle bStyleSemiOnline;
    }
}
