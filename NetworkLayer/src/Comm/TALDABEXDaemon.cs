/*
 * Runs a TCP server. Start opens the listener and an accept thread that wraps each accepted socket
 * in a TALDABEXSlot and starts it; each slot then registers itself through AttachSlot and
 * unregisters through DetachSlot. The accept thread, slot threads and callers all share the slot
 * list, so every access takes its lock and readers get copies. Attaching copies the daemon's
 * crypting, method and zipping settings into the slot's capabilities and sends a welcome notice
 * that states them, with an RSA public key when encryption is required. Errors and refusals become
 * reply packets through AskActionMsg, which an AskPacket handler can replace. Start must run
 * before ListeningPort is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using LoadResources;
using logger;
using NetworkLayer.Stats;
using TemplateObjet;

namespace NetworkLayer.Comm {
    /// <summary>
    /// A handler gives the packet to send for an action, and a null packet means nothing is sent;
    /// when a handler is attached, AskActionMsg returns its result and builds no default.
    /// </summary>
    public delegate void AskPacketEventHandler(TALDABEXDaemon Daemon, TALDABEXSlot Slot, TALDABEXPacket SourcePacket, TALDABEXDaemonAction Action, out TALDABEXPacket PacketToReturn);
    public delegate void CreateContextEventHandler(TALDABEXDaemon Daemon, out object Context);
    public delegate void DaemonStdEventHandler(TALDABEXDaemon Daemon);
    public delegate void AttachmentSlotEventHandler(ProgressTraitment tt, TALDABEXDaemon Daemon, TALDABEXSlot Slot);

    /// <summary>
    /// Without an AskPacket handler the numeric value becomes the reply code, so UnknowedCmd goes
    /// out as code 1 and ServerFull as code 7; NoError yields no reply.
    /// </summary>
    public enum TALDABEXDaemonAction {
        NoError = 0,
        UnknowedCmd,
        UnknowedErr,
        BadFormattedCmd,
        BadArgs,
        TooBadMsgNumber,
        PacketLoose,
        ServerFull }

    /// <summary>
    /// Démon TALDABEX : écoute un port TCP, sert chaque client par un slot, envoie chaque requête au
    /// gestionnaire (IVNWQuery) de sa commande et répond. À l'attache, il annonce au client sa règle de
    /// cryptage et de compression et la clé publique qui chiffre la clé de session.
    /// </summary>
    public class TALDABEXDaemon {
        /// <summary>
        /// Les gestionnaires de requêtes, par commande ; une commande inconnue donne null.
        /// </summary>
        public class QueriesCollection {
            /// <summary>
            /// Keys compare without case, so FOO and foo reach the same handler.
            /// </summary>
            private readonly Dictionary<string, IVNWQuery> _Queries = new Dictionary<string, IVNWQuery>(StringComparer.OrdinalIgnoreCase);

            internal QueriesCollection(IVNWQuery[] Queries) {
                // A null array gives an empty table; when two handlers share a command, the later
                // one stays registered.
                foreach (IVNWQuery q in Queries ?? new IVNWQuery[0])
                    _Queries[q.GetQueryCmd()] = q; }

            public IVNWQuery this[string Cmd] {
                get {
                    IVNWQuery q;
                    // A null command is looked up as the empty string; a miss returns null, which
                    // the slot answers with UnknowedCmd.
                    return _Queries.TryGetValue(Cmd ?? "", out q) ? q : null; } } }

        public readonly QueriesCollection Queries;

        public ULog Logs { get; protected set; } = new ULog("daemon");

        public ProgressTraitment CoreTraitment { get; private set; }

        /// <summary>
        /// Parent of every slot traitment and delayed-send traitment, and itself a child of
        /// CoreTraitment.
        /// </summary>
        internal ProgressTraitment _RPC_Traitment;

        public IPAddress ListenAddress = IPAddress.Any;

        /// <summary>
        /// Zero lets the system pick a free port, which ListeningPort then reports.
        /// </summary>
        public int ListenPort;

        public int MaxSlots = 500;

        /// <summary>
        /// A slot closes when its count of bad messages without a known command in between exceeds
        /// this, so with 10 the eleventh in a row ends the link.
        /// </summary>
        public int MaxBadMessageNb = 10;

        /// <summary>
        /// When set, every received line is logged before it is parsed.
        /// </summary>
        public bool UltraDebugLog;

        /// <summary>
        /// These three settings are copied into a slot's capabilities when it attaches, so a change
        /// reaches only connections attached afterwards.
        /// </summary>
        public TALDABEXCrypting Crypting = TALDABEXCrypting.IfNetworkUnsure;

        public TALDABEXCryptingMethod CryptingMethod = TALDABEXCryptingMethod.AES;

        public TALDABEXZipping Zipping = TALDABEXZipping.Auto;

        /// <summary>
        /// Certificat du service, présenté aux clients ; sa clé privée déchiffre les clés de session.
        /// </summary>
        public X509Certificate2 ServiceCertificate;

        /// <summary>
        /// IPv4 networks of the local interfaces, read once in the constructor; slots use them to
        /// class a client as LAN.
        /// </summary>
        public TALDABEXNetworks[] NetworkMasks { get; private set; }

        public event AskPacketEventHandler AskPacket;
        public event CreateContextEventHandler SlotContextCreation;
        public event AttachmentSlotEventHandler SlotAttached;
        public event AttachmentSlotEventHandler SlotDetached;
        public event DaemonStdEventHandler Started;
        public event DaemonStdEventHandler Stopped;

        /// <summary>
        /// One statistics collector per network path type, filled for every enum value in the
        /// constructor, so a lookup by a defined value always finds one.
        /// </summary>
        private readonly Dictionary<TALDABEXTypeNetPath, TALDABEXDaemonStats> _Stats = new Dictionary<TALDABEXTypeNetPath, TALDABEXDaemonStats>();
        private readonly List<TALDABEXSlot> _Slots = new List<TALDABEXSlot>();
        private TcpListener _Listener;
        /// <summary>
        /// RSA key made on first need when the certificate has no private key, then shared by all
        /// slots.
        /// </summary>
        private RSA _CleEphemere;

        public TALDABEXDaemon(IVNWQuery[] Queries) {
            this.Queries = new QueriesCollection(Queries);
            CoreTraitment = new ProgressTraitment(LString.From("Démon"), null, Logs);
            _RPC_Traitment = new ProgressTraitment(LString.From("Liaisons"), CoreTraitment, null);
            foreach (TALDABEXTypeNetPath t in Enum.GetValues(typeof(TALDABEXTypeNetPath)))
                _Stats[t] = new TALDABEXDaemonStats();
            List<TALDABEXNetworks> reseaux = new List<TALDABEXNetworks>();
            // A failure to read the interfaces is only logged and leaves NetworkMasks empty, so
            // every non-loopback IPv4 client then counts as WAN.
            try {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                        if (ua.IPv4Mask != null && ua.Address.AddressFamily == AddressFamily.InterNetwork)
                            reseaux.Add(new TALDABEXNetworks(ua.Address, ua.IPv4Mask)); }
            catch (Exception e) {
                Logs.Warning(e, "Lecture des réseaux locaux impossible"); }
            NetworkMasks = reseaux.ToArray(); }

        /// <summary>Les liaisons attachées.</summary>
        public TALDABEXSlot[] Slots {
            // Returns a copy taken under the lock, so callers can iterate while slots attach and
            // detach.
            get {
                lock (_Slots)
                    return _Slots.ToArray(); } }

        /// <summary>Le port réellement écouté (utile quand ListenPort vaut 0).</summary>
        public int ListeningPort { get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Binds before starting the accept thread, so a port conflict throws here with no thread
        /// left running; Started fires only once listening has begun.
        /// </summary>
        public void Start() {
            _Listener = new TcpListener(ListenAddress, ListenPort);
            _Listener.Start();
            Thread accept = new Thread(_AcceptThreadProc) { Name = "accept", IsBackground = true };
            accept.Start();
            Logs.Info(LoadPack.StringFormat("Écoute sur {0}", _Listener.LocalEndpoint));
            Started?.Invoke(this); }

        /// <summary>
        /// Stopping the listener makes the pending AcceptSocket throw, which ends the accept
        /// thread; slots are closed from a copy because their threads edit the list as they detach.
        /// </summary>
        public void Stop() {
            _Listener?.Stop();
            TALDABEXSlot[] slots;
            lock (_Slots)
                slots = _Slots.ToArray();
            foreach (TALDABEXSlot slot in slots)
                slot.Close();
            CoreTraitment.Cancel();
            Stopped?.Invoke(this); }

        private void _AcceptThreadProc() {
            while (true) {
                Socket client;
                try {
                    // Any failure here, including the one Stop causes, ends the loop and the
                    // thread.
                    client = _Listener.AcceptSocket(); }
                catch (Exception) {
                    return; }
                try {
                    // The slot constructor works out the network path and statistics; if it or
                    // Start throws, the connection is refused by closing the socket, and the loop
                    // keeps accepting.
                    TALDABEXSlot slot = new TALDABEXSlot(this, client, null);
                    slot._ListenerId = 0;
                    slot.Start(); }
                catch (Exception e) {
                    Logs.Warning(e, "Refus d'une connexion entrante");
                    try { client.Close(); } catch { } } } }

        /// <summary>
        /// Called once per slot from its constructor; without a SlotContextCreation handler the
        /// context is null.
        /// </summary>
        public object CreateSlotContext() {
            object context = null;
            SlotContextCreation?.Invoke(this, out context);
            return context; }

        public TALDABEXDaemonStats GetStatAppropriateCollector(TALDABEXTypeNetPath TypeNetwork) {
            return _Stats[TypeNetwork]; }

        /// <summary>
        /// Attache un slot qui démarre : refusé au-delà de MaxSlots, sinon ses capacités sont posées et le client reçoit l'annonce du démon.
        /// </summary>
        public void AttachSlot(ProgressTraitment tt, TALDABEXSlot Slot) {
            // The count check and the add share one lock, so attaches that run at the same time
            // cannot exceed MaxSlots.
            bool plein;
            lock (_Slots) {
                plein = _Slots.Count >= MaxSlots;
                if (!plein)
                    _Slots.Add(Slot); }
            // A refused slot gets the ServerFull reply, best effort, when one is produced; the
            // exception ends the slot's thread, and its later detach finds nothing to remove.
            if (plein) {
                TALDABEXPacket refus = AskActionMsg(Slot, TALDABEXDaemonAction.ServerFull);
                if (refus != null)
                    Slot.TrySendPacket(tt, refus);
                throw new TALDABEXServerFullException(); }
            TALDABEXCapabilities caps = Slot.Capabilities;
            // Loopback and LAN clients count as sure; only WAN clients do not.
            caps.IsNetworkSure = caps.TypeNetwork != TALDABEXTypeNetPath.WAN;
            caps.Crypting = Crypting;
            caps.CryptingMethod = CryptingMethod;
            caps.Zipping = Zipping;
            // Example with the defaults, no certificate and a LAN client: the lines begin
            // crypting=IfNetworkUnsure, method=AES, zipping=Auto, sure=True and an empty cert=.
            string annonce = "crypting=" + Crypting + "\nmethod=" + CryptingMethod + "\nzipping=" + Zipping + "\nsure=" + caps.IsNetworkSure
                + "\ncert=" + (ServiceCertificate == null ? "" : Convert.ToBase64String(ServiceCertificate.RawData));
            // When encryption is required, the server RSA key is stored in the capabilities so
            // that the client's SESSIONKEY notice can be decrypted, and only its public part is
            // announced.
            if (caps.MustCrypt) {
                caps.CleServeur = _CleServeur();
                annonce += "\nrsa=" + caps.CleServeur.ToXmlString(false); }
            // SlotAttached runs before the welcome notice is sent.
            SlotAttached?.Invoke(tt, this, Slot);
            Slot.SendPacket(tt, TALDABEXPacket.BuildNotice(TALDABEXPacket.EnteteBienvenue, annonce)); }

        private RSA _CleServeur() {
            if (ServiceCertificate != null && ServiceCertificate.HasPrivateKey)
                return (RSA)ServiceCertificate.PrivateKey;
            // The shared lock makes slot threads that attach at the same moment create a single
            // ephemeral key.
            lock (_Stats) {
                if (_CleEphemere == null)
                    _CleEphemere = new RSACryptoServiceProvider(2048);
                return _CleEphemere; } }

        public void DetachSlot(ProgressTraitment tt, TALDABEXSlot Slot) {
            bool retire;
            lock (_Slots)
                retire = _Slots.Remove(Slot);
            // SlotDetached fires only for a slot that was actually removed, so repeated detaches
            // raise it once.
            if (retire)
                SlotDetached?.Invoke(tt, this, Slot); }

        /// <summary>
        /// Le paquet à renvoyer au client pour une action (erreur, refus) ; sans gestionnaire, une réponse portant le code de l'action.
        /// </summary>
        public TALDABEXPacket AskActionMsg(TALDABEXSlot Slot, TALDABEXDaemonAction Action, TALDABEXPacket SourcePacket = null) {
            if (AskPacket != null) {
                TALDABEXPacket packet;
                AskPacket(this, Slot, SourcePacket, Action, out packet);
                return packet; }
            if (Action == TALDABEXDaemonAction.NoError)
                return null;
            // Example: UnknowedCmd for a source query FOO gives a response with code 1 and the
            // data UnknowedCmd FOO.
            return TALDABEXPacket.BuildResponse((int)Action, SourcePacket == null ? Action.ToString() : Action + " " + SourcePacket.Query); }

        public static string GetRemoteHostIP(Socket Socket) {
            IPEndPoint distant = Socket?.RemoteEndPoint as IPEndPoint;
            return distant == null ? "" : distant.Address.ToString(); }

        public static int GetRemoteHostPort(Socket Socket) {
            IPEndPoint distant = Socket?.RemoteEndPoint as IPEndPoint;
            return distant == null ? 0 : distant.Port; }

        /// <summary>
        /// Reverse DNS lookup of the remote IP; any failure falls back to the IP text.
        /// </summary>
        public string GetRemoteDNSName(Socket Socket) {
            string ip = GetRemoteHostIP(Socket);
            try {
                return Dns.GetHostEntry(ip).HostName; }
            catch {
                return ip; } }

        /// <summary>
        /// Lance un travail en tâche de fond sous le traitement du démon ; ses erreurs sont journalisées.
        /// </summary>
        public ProgressTraitment BackgroundTaskRun(Func<ProgressTraitment, Task> Action, string log = null) {
            // The traitment is returned at once, sits under CoreTraitment and is disposed when the
            // work ends; it gets its own log operation only when a log name is given.
            ProgressTraitment tt = new ProgressTraitment(LString.From("Tâche de fond"), CoreTraitment, string.IsNullOrEmpty(log) ? null : Logs.CreateLogOperation(log));
            Task.Run(async () => {
                try {
                    await Action(tt).ConfigureAwait(false); }
                catch (Exception e) {
                    tt.Logs.Error(e); }
                finally {
                    tt.Dispose(); } });
            return tt; }

        /// <summary>Un nom de fichier temporaire nouveau.</summary>
        public string GetNewTmpFilename() {
            // A GUID in N form keeps names unique without touching the disk.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp"); }
    }
}
