/*
 * Serves one accepted client on its own thread. It attaches to the daemon, then reads lines,
 * checks and strips the optional sequence number, parses each line into a packet, hands queries to
 * the daemon's handlers and writes back a reply whenever one is produced. Writes from the main
 * loop and from a delayed-send thread started on demand are serialized by a lock on the network
 * stream. Too many bad messages, a send failure or a detected packet loss the daemon answers all
 * close the link, and however the loop ends, the slot detaches from the daemon and closes.
 */
using logger;
using NetworkLayer.Stats;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TemplateObjet;

namespace NetworkLayer.Comm
{
    public sealed class TALDABEXSlot : TALDABEXEndPoint
    {
        /// <summary>
        /// Expected number of the next numbered line; it counts from 0 to 255 and wraps.
        /// </summary>
        private int _PacketsNoCtrlReceived;

        public readonly TALDABEXDaemon ParentDaemon;

        /// <summary>
        /// True while the slot still holds a socket; the main loop runs only as long as it does.
        /// </summary>
        public bool Online { get { return _Socket != null; } }

        /// <summary>
        /// True while a received line is being handled; IdleSince reads zero meanwhile.
        /// </summary>
        private bool _InCmdProgress;

        private TALDABEXNetworkReader clientNetReader;

        private Thread _SlotThread;

#region [ Numérotation automatique des slots ]

        /// <summary>
        /// Static counter shared by all slots; each slot takes the next value, starting at 0, in
        /// its constructor.
        /// </summary>
        private static int _NbId;
        private readonly int _Id;

        public int Id { get { return _Id; } }

        internal int _ListenerId;

#endregion

        /// <summary>
        /// UTC creation time; its ticks make UniqueID differ between connections from the same IP
        /// and port.
        /// </summary>
        public readonly DateTime CreatedAt = DateTime.UtcNow;

        private string _SlotName = "";

        public string RemoteHostIP { get { return TALDABEXDaemon.GetRemoteHostIP(_Socket); } }
        public IPAddress RemoteHostAddr { get { return ((((_Socket.RemoteEndPoint as IPEndPoint)).Address)); } }
        public int RemoteHostPort { get { return TALDABEXDaemon.GetRemoteHostPort(_Socket); } }
        public string RemoteName { get { return TALDABEXNetworks.FormatIP(_Socket); } }
        public bool IsIPv6 {
            get {
                Socket sk = _Socket;
                if (sk == null)
                    return false;
                return sk.AddressFamily == AddressFamily.InterNetworkV6; } }
        public string UniqueID { get { return RemoteHostIP + " " + RemoteHostPort + " " + CreatedAt.Ticks; } }

        private DateTime _LastUsed = DateTime.UtcNow;
        private object _contextData;

        public readonly ULog Logs;

        public DateTime LastUsed { get { return _LastUsed; } }
        public int QueriesNb { get; private set; }
        public TimeSpan IdleSince { get { return (_InCmdProgress ? new TimeSpan(0, 0, 0, 0) : DateTime.UtcNow - _LastUsed); } }

        
        public TimeSpan StalledTime
        {
            get
            {
                // Zero until the main thread has built the reader.
                if (clientNetReader != null)
                    return clientNetReader.StalledTime;
                else
                    return new TimeSpan(0);
            }
        }

        public bool LogDisconnect { get; set; }

        public object ContextData { get { return _contextData; } }
        /// <summary>
        /// Setting an empty name clears it; any other value V becomes Slot V/ followed by the
        /// cached remote name, which ToString then shows.
        /// </summary>
        public string SlotName { get { return _SlotName; } set { if (value == "") _SlotName = ""; else _SlotName = "Slot " + value + "/" + _CacheIPName; } }
        #region [ RemoteDNSName ]
        private string _CacheIPName = "";
        private string _CacheDNSname = null;
        public string RemoteDNSName {
            get {
                // Looked up once and cached in lower case; without a daemon the IP text is used,
                // and Close clears the cache.
                if (_CacheDNSname == null) {
                    if (ParentDaemon != null)
                        _CacheDNSname = ParentDaemon.GetRemoteDNSName(_Socket).ToLower();
                    else
                        _CacheDNSname = TALDABEXDaemon.GetRemoteHostIP(_Socket); }
                return _CacheDNSname; } }
        #endregion
        /// <summary>
        /// Checks in order: loopback; then IPv6 link-local or site-local as LAN; then any local
        /// IPv4 network reachable without a gateway as LAN; otherwise WAN.
        /// </summary>
        public static TALDABEXTypeNetPath GetTypeNetPath(TALDABEXNetworks[] Netmasks, IPEndPoint endPoint)
        {
            IPAddress address = endPoint.Address;
            if (IPAddress.IsLoopback(address))
                return TALDABEXTypeNetPath.LoopBack;
            if (endPoint.Address.AddressFamily == AddressFamily.InterNetworkV6 && (endPoint.Address.IsIPv6LinkLocal || endPoint.Address.IsIPv6SiteLocal))
                return TALDABEXTypeNetPath.LAN;
            foreach (TALDABEXNetworks n in Netmasks)
                if (n.AccessibleWithoutGateway(address))
                    return TALDABEXTypeNetPath.LAN;
            return TALDABEXTypeNetPath.WAN;
        }

        public CultureInfo SlotCulture = LoadResources.LoadPack.CurrentCulture;

        /// <summary>
        /// Runs the two-argument constructor first, then sets Logs, which only this constructor
        /// assigns, and keeps the optional buffer that the network reader receives once the slot
        /// starts.
        /// </summary>
        public TALDABEXSlot(TALDABEXDaemon parent, Socket clientSocket, NetworkStream netStreamAssociated, byte[] injectBuffer = null
            ) : this(parent, clientSocket) {
            Logs = parent.Logs.CreateLogOperation("ofclient");
            if (clientSocket != null)
                Logs.SetInformation(null, 0, null, 0, clientSocket.RemoteEndPoint as IPEndPoint);
            _NetStreamRef = netStreamAssociated;
            _InjectBuffer = injectBuffer; }
        public TALDABEXSlot(TALDABEXDaemon parent, Socket clientSocket
            ) {
            // The socket must be connected: its remote endpoint drives the name, the network type
            // and the statistics.
            _Socket = clientSocket;
            _Id = _NbId++;
            ParentDaemon = parent;
            _contextData = ParentDaemon.CreateSlotContext();
            // The cached name is set before ToString is called below, so the link statistics are
            // labelled Client plus that name rather than by Id.
            _CacheIPName = RemoteName;

            // Provisional value; AttachSlot sets the real one from the network type.
            _EndPointCaps.IsNetworkSure = true;
            IPEndPoint endPoint = _Socket.RemoteEndPoint as IPEndPoint;
            _EndPointCaps.TypeNetwork = GetTypeNetPath(parent.NetworkMasks, endPoint);
            TALDABEXDaemonStats endpointStatCollector = ParentDaemon.GetStatAppropriateCollector(_EndPointCaps.TypeNetwork);
            _StatsCollector = new TALDABEXLinkDuplexStats(endpointStatCollector, ToString());
            endpointStatCollector.Connects.Collect(1);
#region [ Optimisation pour le réseau ]
            // Disables Nagle's algorithm so that short packet lines go out without delay.
            _Socket.NoDelay = true;
#endregion
        }

        public override string ToString() {
            if (_SlotName != "")
                return _SlotName;
            else if (_CacheIPName != "")
                return "Client " + _CacheIPName;
            else
                return "Slot. " + _Id; }

        #region [ Fonctions génériques de gestion ]

        public void Start()
        {
            // The main loop runs on a foreground thread, unlike the accept thread.
            _SlotThread = new Thread(new ThreadStart(_MainThreadProc));
            _SlotThread.Name = "ofep";
            _SlotThread.Start();
        }

        /// <summary>
        /// Requires Start first; returns whether the thread ended within TimeOut milliseconds.
        /// </summary>
        public bool WaitForTermination(int TimeOut)
        {
            if (_SlotThread.Join(TimeOut))
                return true;
            return false;
        }

        public override void Close() {
            base.Close();
            // Queued delayed packets are dropped, so the sender thread finds the queue empty on
            // its next check and ends.
            lock (_DelayedPackets)
                _DelayedPackets.Clear();
            _CacheDNSname = null;
        }

        #endregion

        #region [ Delayed packet management ]

        /// <summary>
        /// FIFO of packets waiting for the delayed-send thread; its lock also guards
        /// _DelayedSendThread.
        /// </summary>
        private Queue<TALDABEXSlot.PlannedMsg> _DelayedPackets = new Queue<TALDABEXSlot.PlannedMsg>();
        private Thread _DelayedSendThread;
        private System.IO.Stream _NetStreamRef;
        private byte[] _InjectBuffer;

        private class PlannedMsg
        {
            public TALDABEXPacket Msg;
            public bool Canceled;
        }

        /// <summary>
        /// Queues without blocking and starts a sender thread when none is running; errors are
        /// logged as warnings on the given traitment rather than thrown.
        /// </summary>
        public void PlanPacket(ProgressTraitment traitment, TALDABEXPacket Packet) {
            try
            {
                TALDABEXSlot.PlannedMsg tsm = new TALDABEXSlot.PlannedMsg();
                tsm.Msg = Packet;
                lock (_DelayedPackets) {
                    _DelayedPackets.Enqueue(tsm);
                    if (_DelayedSendThread == null) {
                        _DelayedSendThread = new Thread(new ThreadStart(_DelayedSendThreadProc));
                        try
                        {
                            _DelayedSendThread.Name = "DQM/" + _CacheIPName;
                            _DelayedSendThread.Start();
                        } catch (Exception e) {
                            _DelayedSendThread = null;
                            throw new Exception(LoadResources.LoadPack.Translate("Erreur au lancement d'un nouveau thread DQM !"), e);
                        }
                    }
                }
            }
            catch (Exception e) {
                traitment.Logs.Warning(e);
            }
        }

        void _DelayedSendThreadProc()
        {
            using (ProgressTraitment tt = new ProgressTraitment(LoadResources.LString.From("Envoi des paquets différés"), ParentDaemon._RPC_Traitment, this.Logs.CreateLogOperation("dstp")))
            {
                try
                {
                    TALDABEXSlot.PlannedMsg tsm;
                    do
                    {
                        lock (_DelayedPackets)
                        {
                            // The empty check and the clearing of the thread field take the same
                            // lock as the enqueue, so a packet queued at that moment starts a new
                            // thread instead of being left behind.
                            if (_DelayedPackets.Count < 1)
                            {
                                _DelayedSendThread = null;
                                return;
                            }
                            tsm = _DelayedPackets.Dequeue();
                        }
                        // Entries marked Canceled are skipped; a failed send is logged and the
                        // next entry is tried.
                        if (tsm != null && !tsm.Canceled)
                        {
                            try
                            {
                                SendPacket(tt, tsm.Msg);
                            }
                            catch(Exception e)
                            {
                                tt.Logs.Warning(e);
                            }
                        }
                    } while (tsm != null);
                }
                catch (Exception e)
                {
                    tt.Logs.Error(e);
                    _DelayedSendThread = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the exception instead of throwing it; by that point SendPacket has already
        /// closed the slot.
        /// </summary>
        public Exception TrySendPacket(ProgressTraitment traitment, TALDABEXPacket Packet) {
            try
            {
                SendPacket(traitment, Packet);
                return null;
            }
            catch (Exception e) {
                traitment.Logs.Warning(new UEG_Exception(e.InnerException, 33554502));
                return e;
            }
        }

        /// <summary>
        /// The notification is sent under the current options; SendPacket switches the local flags
        /// only after the line is written.
        /// </summary>
        public void ChangeSlotProtocolOptions(ProgressTraitment traitment, TALDABEXCapabilities.PacketOptions NewOptions) {
            this.SendPacket(traitment, TALDABEXPacket.BuildProtocolChangeOptionsNotification(NewOptions));
        }

        public void SendPacket(ProgressTraitment traitment, TALDABEXPacket Packet) {
            using (ProgressTraitment.DoLogToken doing = traitment.Doing("Envoi réseau sur {0}", _CacheIPName)) {
                doing.SetProgress("Attente dispo.");
                try {
                    // One lock per network stream serializes the main loop, the delayed sender and
                    // other callers, so their lines cannot interleave.
                    lock (NetStream.WriteSocketAccessSyncObj) {
                        doing.SetProgress("Envoi");
                        Packet.Export(NetStream, _EndPointCaps);
                        NetStream.Flush();
                        // Example with NP on and a send count of 5: the options packet goes out
                        // numbered 05, then Export resets the count and the next packet is
                        // numbered 00.
                        if (Packet.Type == TALDABEXTypePacket.ProtocolOptionsChanged)
                            this._EndPointCaps.ProtocolFlags = (TALDABEXCapabilities.PacketOptions)Enum.Parse(typeof(TALDABEXCapabilities.PacketOptions), Packet.Query);
                    }
                }
                catch (Exception e)
                {
                    // Any write failure closes the slot before the wrapped exception reaches the
                    // caller.
                    Close();
                    throw new UEG_Exception(e, 33554502);
                }
            }
        }

        public delegate void BeforeQueryExecutionEventHandler(BeforeQueryExecutionArgs args);
        /// <summary>
        /// Setting Cancel skips the handler and answers BadArgs with the packet's query.
        /// </summary>
        public class BeforeQueryExecutionArgs
        {
            public readonly TALDABEXSlot Slot;
            public readonly TALDABEXPacket Packet;
            public bool Cancel;
            internal BeforeQueryExecutionArgs(TALDABEXSlot slot, TALDABEXPacket receivedPacket)
            {
                Slot = slot;
                Packet = receivedPacket;
            }
        }
        /// <summary>
        /// Raised on the slot thread for every packet that BuildFromNetworkMsg returns, whatever
        /// its type.
        /// </summary>
        public event TALDABEXSlot.BeforeQueryExecutionEventHandler BeforeQueryExecution;

        private void _MainThreadProc() {
            if (_Socket == null) { return; }
            // All of the slot's work runs under this traitment, a child of the daemon's link
            // traitment.
            using (ProgressTraitment tt = new ProgressTraitment(LoadResources.LString.From("SLOT {0}", _Socket.RemoteEndPoint.ToString()), ParentDaemon._RPC_Traitment, Logs.CreateLogOperation("slot")))
                try {
                    this.NetStream = new TALDABEXNetStream(this);
                    clientNetReader = new TALDABEXNetworkReader(_Socket, _StatsCollector.Receive, this._InjectBuffer);
                    // Attaching sends the welcome notice and may throw
                    // TALDABEXServerFullException, which skips the loop.
                    ParentDaemon.AttachSlot(tt, this);
                    // Count of bad messages since the last known command.
                    int ErrCmdNb = 0;
                    while (_Socket != null) {
                        TALDABEXPacket PacketToSend = null;
                        string CmdString;
                        try {
                            tt.CancelCheck();
                            using (ProgressTraitment.DoLogToken doing = tt.Doing("Attente réception requête")) {
                                CmdString = clientNetReader.ReadNetwork();
                            }
                            tt.CancelCheck();
                        }
                        catch (Exception e) {
                            // Any read failure, including a cancellation at either check, becomes
                            // an IOException and ends the slot with a warning.
                            throw new IOException(LoadResources.LoadPack.Translate("Communication réseau interrompue !"), e); }
                        try {
                            _InCmdProgress = true;
                            try {
                                if (ParentDaemon.UltraDebugLog) {
                                    tt.Logs.Log(LogLevel.Internal, "{0}", CmdString); }
                                // Example: the expected number is 0x0A and the line starts with
                                // 0A, so it passes and the next expected is 0B, while FF wraps to
                                // 00; on a mismatch the daemon is asked for a PacketLoose reply.
                                if ((this._EndPointCaps.ProtocolFlags & TALDABEXCapabilities.PacketOptions.NP) == TALDABEXCapabilities.PacketOptions.NP) {
                                    int PacketNoRecv;
                                    try {
                                        PacketNoRecv = int.Parse(CmdString.Substring(0, 2), NumberStyles.HexNumber); } catch { throw new IOException(LoadResources.LoadPack.Translate("Le numéro de contrôle du paquet réseau n'a pas été renseigné correctement !")); }
                                    if (PacketNoRecv != _PacketsNoCtrlReceived) {
                                        TALDABEXPacket Msg = ParentDaemon.AskActionMsg(this, TALDABEXDaemonAction.PacketLoose);
                                        // When the daemon yields no reply, the mismatch is ignored
                                        // and counting goes on.
                                        if (Msg != null) {
                                            this.TrySendPacket(tt, Msg);
                                            Close();
                                            throw new IOException(LoadResources.LoadPack.Translate("La liaison est instable : détection de perte de paquets, réinitialisation de la connexion !"));
                                        }
                                    }
                                    ++_PacketsNoCtrlReceived;
                                    if (_PacketsNoCtrlReceived > 255)
                                        _PacketsNoCtrlReceived = 0;
                                    CmdString = CmdString.Substring(2);
                                }
                                // Null means a protocol packet already applied to the
                                // capabilities, so nothing is answered.
                                TALDABEXPacket Msg1 = TALDABEXPacket.BuildFromNetworkMsg(this._EndPointCaps, CmdString);
                                if (Msg1 != null) {
                                    using (ProgressTraitment.DoLogToken doing = tt.Doing("Traitement requête {0}", Msg1.Query)){
                                        bool exec = true;
                                        if (BeforeQueryExecution != null)
                                        {
                                            BeforeQueryExecutionArgs args = new BeforeQueryExecutionArgs(this, Msg1);
                                            BeforeQueryExecution(args);
                                            if (args.Cancel)
                                                exec = false;
                                        }
                                        if (exec)
                                        {
                                            IVNWQuery query = ParentDaemon.Queries[Msg1.Query];
                                            if (query != null) {
                                                // A known command clears the bad-message count, even
                                                // if it later fails.
                                                ErrCmdNb = 0;
                                                object[] queryArgs = null;
                                                try {
                                                    // A non-null packet from ValidateQuery is the answer
                                                    // and ExecuteQuery is skipped; a throw is answered
                                                    // BadArgs and does not count as a bad message.
                                                    PacketToSend = query.ValidateQuery(this, tt, Msg1, out queryArgs); } catch {
                                                    PacketToSend = ParentDaemon.AskActionMsg(this, TALDABEXDaemonAction.BadArgs); }
                                                if (PacketToSend == null) {
                                                    try {
                                                        // Each command gets a child traitment that is
                                                        // disposed as soon as it returns.
                                                        using (ProgressTraitment ott = new ProgressTraitment(LoadResources.LString.From("Commande {0}", Msg1.Query), tt, null)) {
                                                            PacketToSend = query.ExecuteQuery(this, ott, Msg1, queryArgs); } } catch (Exception e) {
                                                        tt.Logs.Error(new UEG_Exception(e, 33554503));
                                                        PacketToSend = ParentDaemon.AskActionMsg(this, TALDABEXDaemonAction.UnknowedErr); } } } else {
                                                tt.Logs.Warning(new UEG_Exception(33554504, (object)Msg1.Query));
                                                // An unknown command counts as bad and is answered
                                                // UnknowedCmd with its name.
                                                ++ErrCmdNb;
                                                PacketToSend = ParentDaemon.AskActionMsg(this, TALDABEXDaemonAction.UnknowedCmd, Msg1); } }
                                        else
                                        {
                                            PacketToSend = ParentDaemon.AskActionMsg(this, TALDABEXDaemonAction.BadArgs, Msg1);
                                        }
                                    }
                                }
                            } catch (Exception e) {
                                // Once the slot is offline, the error ends the loop; otherwise it
                                // counts as bad and is answered BadFormattedCmd.
                                if (!Online)
                                    throw;
                                tt.Logs.Error(new UEG_Exception(e, 33554503));
                                ++ErrCmdNb;
                                // When the count exceeds MaxBadMessageNb, the TooBadMsgNumber
                                // reply replaces any other answer and the slot is closed.
                                PacketToSend = ParentDaemon.AskActionMsg(this, TALDABEXDaemonAction.BadFormattedCmd); } if (ErrCmdNb > ParentDaemon.MaxBadMessageNb) {
                                Logs.Error(new UEG_Exception(33554505));
                                PacketToSend = ParentDaemon.AskActionMsg(this, TALDABEXDaemonAction.TooBadMsgNumber);
                                if (PacketToSend != null)
                                    this.SendPacket(tt, PacketToSend);
                                Close();
                            } else if (PacketToSend != null)
                                this.SendPacket(tt, PacketToSend);
                        }
                        finally {
                            // Runs for every received line, protocol packets included: it updates
                            // the last-use time, counts the line and clears the in-progress flag.
                            _LastUsed = DateTime.UtcNow; ++this.QueriesNb; _InCmdProgress = false; } } } catch (TALDABEXServerFullException) { Logs.Error(new UEG_Exception(33554506)); }
                catch (IOException) {
                    Logs.Warning(new UEG_Exception(33554507)); }
                catch (Exception e) {
                    Logs.Error(new UEG_Exception(e, 33554515)); } finally {
                    // Detaching gets a fresh traitment; a detach error is logged and Close still
                    // runs.
                    using(var tt2 = new ProgressTraitment(LoadResources.LString.From(tt.Title), ParentDaemon._RPC_Traitment, Logs.CreateLogOperation("slot")))
                    using (ProgressTraitment.DoLogToken doing = tt2.Doing("Détachement slot")){
                        try {
                            ParentDaemon.DetachSlot(tt2, this);
                        } catch(Exception e){
                            Logs.Error(new UEG_Exception(e, 33554516)); }
                        Close();
                        // LogDisconnect chooses Info over Debug for the disconnect message.
                        if (LogDisconnect)
                            Logs.Info(LoadResources.LoadPack.Translate("Client déconnecté"));
                        else
                            Logs.Debug(LoadResources.LoadPack.Translate("Client déconnecté")); } } }
    }
}
