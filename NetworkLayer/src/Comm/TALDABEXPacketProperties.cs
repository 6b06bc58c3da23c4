/*
 * Turns packets into single text lines and back. Export builds the line from the packet and the
 * link's capabilities, compressing and encrypting the body when asked and otherwise escaping it,
 * and prefixes a two-digit hex sequence number when the NP option is on. BuildFromNetworkMsg
 * reverses this for a line whose number the slot has already removed. The capabilities object is
 * shared state: Export advances its send counter, and an options packet or a session key notice
 * (given a server key) updates it in place and yields no packet. A session key must be in the
 * capabilities before any encrypted body is sent or read.
 */
using System;
using logger;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;
using System.Text;
using NetworkLayer.Utilitaires;

namespace NetworkLayer.Comm {
    [Flags]
    public enum TALDABEXPacketProperties {
        /// <summary>
        /// The bits combine, so 3 means gzipped and encrypted; the value is written as one hex
        /// digit after the type letter.
        /// </summary>
        Regular = 0,
        Crypted = 1,
        GZipped = 2,
        Raw = 4, }

    /// <summary>
    /// Un paquet TALDABEX : une requête (commande et données), une notification (entête et message),
    /// une réponse (code et données) ou un changement d'options de protocole.
    /// Sur le réseau, un paquet est une ligne : [compteur NP] type, propriétés, entête, espace, corps.
    /// Le corps est en clair (CR et LF protégés), ou compressé et/ou crypté puis en base 64.
    /// </summary>
    public class TALDABEXPacket {
        /// <summary>
        /// Notice headers of the welcome announcement and of the client's encrypted session key.
        /// </summary>
        internal const string EnteteBienvenue = "HELLO";
        internal const string EnteteCleSession = "SESSIONKEY";
        /// <summary>
        /// Escape character given to CRLFProtectedStreamEncoder for bodies sent in clear.
        /// </summary>
        private const string EchappementLigne = "\u001b";
        private const string Types = "QNRIP";

        public TALDABEXTypePacket Type { get; private set; }

        /// <summary>Commande, entête de notification, code de réponse ou options.</summary>
        public string Query { get; private set; }

        public string Data { get; private set; }

        private TALDABEXPacket(TALDABEXTypePacket Type, string Query, string Data) {
            this.Type = Type;
            this.Query = Query ?? "";
            this.Data = Data ?? ""; }

        /// <summary>Code d'une réponse (0 : succès).</summary>
        public int AnswerCode { get { return Type == TALDABEXTypePacket.Response ? int.Parse(Query) : 0; } }

        public static TALDABEXPacket BuildQuery(string Cmd, string Data) {
            return new TALDABEXPacket(TALDABEXTypePacket.Query, Cmd, Data); }

        public static TALDABEXPacket BuildNotice(string Head, string Msg) {
            return new TALDABEXPacket(TALDABEXTypePacket.Notice, Head, Msg); }

        public static TALDABEXPacket BuildResponse(int Code, string Data) {
            return new TALDABEXPacket(TALDABEXTypePacket.Response, Code.ToString(), Data); }

        public static TALDABEXPacket BuildProtocolChangeOptionsNotification(TALDABEXCapabilities.PacketOptions Options) {
            // The header carries the name of the options enum value and the body is empty; reading
            // it back relies on Enum.Parse of that name.
            return new TALDABEXPacket(TALDABEXTypePacket.ProtocolOptionsChanged, Options.ToString(), ""); }

        /// <summary>
        /// Lit un message reçu. Les paquets de protocole (options, clé de session) sont appliqués aux capacités
        /// et donnent null : rien à exécuter.
        /// </summary>
        public static TALDABEXPacket BuildFromNetworkMsg(TALDABEXCapabilities Caps, string Msg) {
            int type = Msg.Length < 2 ? -1 : Types.IndexOf(Msg[0]);
            if (type < 0 || type == (int)TALDABEXTypePacket.Invalid)
                throw new FormatException(LoadResources.LoadPack.StringFormat("Paquet réseau mal formé : {0}", Msg));
            TALDABEXPacketProperties props = (TALDABEXPacketProperties)Convert.ToInt32(Msg.Substring(1, 1), 16);
            int espace = Msg.IndexOf(' ', 2);
            // The header runs up to the first space after the property digit and is URL-unescaped;
            // with no space the body is empty. Example: R00 ok reads as a response with code 0 and
            // the data ok.
            string head = Uri.UnescapeDataString(espace < 0 ? Msg.Substring(2) : Msg.Substring(2, espace - 2));
            string corps = espace < 0 ? "" : Msg.Substring(espace + 1);
            // Only queries are refused in clear on a link that must encrypt; notices and responses
            // pass, which lets the session key notice arrive before any key exists.
            if ((TALDABEXTypePacket)type == TALDABEXTypePacket.Query && Caps.MustCrypt && (props & TALDABEXPacketProperties.Crypted) == 0)
                throw new FormatException(LoadResources.LoadPack.Translate("Requête en clair refusée : la liaison doit être cryptée"));
            TALDABEXPacket packet = new TALDABEXPacket((TALDABEXTypePacket)type, head, _Decode(Caps, props, corps));
            if (packet.Type == TALDABEXTypePacket.ProtocolOptionsChanged) {
                // An options packet is applied here: the new flags take effect and both counters
                // restart at zero.
                Caps.ProtocolFlags = (TALDABEXCapabilities.PacketOptions)Enum.Parse(typeof(TALDABEXCapabilities.PacketOptions), packet.Query);
                Caps.PacketsNoCtrlSent = 0;
                Caps.PacketsNoCtrlReceived = 0;
                return null; }
            if (packet.Type == TALDABEXTypePacket.Notice && packet.Query == EnteteCleSession && Caps.CleServeur != null) {
                // The body, encrypted with RSA-OAEP SHA-1, is decrypted with the server key into
                // the symmetric session key; without a server key such a notice is returned as an
                // ordinary notice.
                Caps.SessionKey = Caps.CleServeur.Decrypt(Convert.FromBase64String(packet.Data), RSAEncryptionPadding.OaepSHA1);
                return null; }
            return packet; }

        /// <summary>
        /// Écrit le paquet sur le flux, numéroté, compressé et crypté selon les capacités de la liaison.
        /// </summary>
        public void Export(Stream Output, TALDABEXCapabilities Caps) {
            TALDABEXPacketProperties props = TALDABEXPacketProperties.Regular;
            string corps;
            // Encryption depends only on whether a session key is present, not on the crypting
            // mode.
            bool crypt = Caps.SessionKey != null;
            // Auto compresses when the text is longer than 1024 characters, so 1025 characters are
            // zipped and 1024 are not.
            bool zip = Caps.Zipping == TALDABEXZipping.Always || (Caps.Zipping == TALDABEXZipping.Auto && Data.Length > 1024);
            if (crypt || zip) {
                byte[] octets = Encoding.UTF8.GetBytes(Data);
                // The order matters: compress first, then encrypt; _Decode undoes the two steps in
                // reverse.
                if (zip) {
                    props |= TALDABEXPacketProperties.GZipped;
                    MemoryStream ms = new MemoryStream();
                    using (GZipOutputStream gz = new GZipOutputStream(ms))
                        gz.Write(octets, 0, octets.Length);
                    octets = ms.ToArray(); }
                if (crypt) {
                    props |= TALDABEXPacketProperties.Crypted;
                    using (SymmetricAlgorithm algo = _Algorithme(Caps)) {
                        // Each packet gets a fresh IV, written ahead of the ciphertext, where
                        // _Decode reads it back.
                        algo.GenerateIV();
                        MemoryStream ms = new MemoryStream();
                        ms.Write(algo.IV, 0, algo.IV.Length);
                        using (CryptoStream cs = new CryptoStream(ms, algo.CreateEncryptor(), CryptoStreamMode.Write))
                            cs.Write(octets, 0, octets.Length);
                        octets = ms.ToArray(); } }
                corps = Convert.ToBase64String(octets); }
            else {
                MemoryStream ms = new MemoryStream();
                byte[] octets = Encoding.UTF8.GetBytes(Data);
                new CRLFProtectedStreamEncoder(ms, EchappementLigne).Write(octets, 0, octets.Length);
                corps = Encoding.UTF8.GetString(ms.ToArray()); }
            // Example: a response with code 0, data ok and no flags gives R00 ok and a newline; an
            // empty body drops the space.
            string ligne = Types[(int)Type] + ((int)props).ToString("X") + Uri.EscapeDataString(Query) + (corps == "" ? "" : " " + corps) + "\n";
            // With NP the line gets a two-digit hex number that wraps from FF back to 00.
            if ((Caps.ProtocolFlags & TALDABEXCapabilities.PacketOptions.NP) == TALDABEXCapabilities.PacketOptions.NP) {
                ligne = Caps.PacketsNoCtrlSent.ToString("X2") + ligne;
                Caps.PacketsNoCtrlSent = (Caps.PacketsNoCtrlSent + 1) % 256; }
            // An options packet resets the send count after being numbered, so the next packet
            // carries 00.
            if (Type == TALDABEXTypePacket.ProtocolOptionsChanged)
                Caps.PacketsNoCtrlSent = 0;
            byte[] sortie = Encoding.UTF8.GetBytes(ligne);
            Output.Write(sortie, 0, sortie.Length); }

        private static SymmetricAlgorithm _Algorithme(TALDABEXCapabilities Caps) {
            SymmetricAlgorithm algo;
            switch (Caps.CryptingMethod) {
                case TALDABEXCryptingMethod.DES: algo = DES.Create(); break;
                case TALDABEXCryptingMethod.DES3: algo = TripleDES.Create(); break;
                // Any other method, None included, falls back to AES.
                default: algo = Aes.Create(); break; }
            // The session key length must suit the algorithm; TailleCle gives 8, 24 or 32 bytes.
            algo.Key = Caps.SessionKey;
            return algo; }

        /// <summary>Taille de clé de session de la méthode de cryptage, en octets.</summary>
        internal static int TailleCle(TALDABEXCryptingMethod Method) {
            return Method == TALDABEXCryptingMethod.DES ? 8 : Method == TALDABEXCryptingMethod.DES3 ? 24 : 32; }

        private static string _Decode(TALDABEXCapabilities Caps, TALDABEXPacketProperties Props, string Corps) {
            // With neither flag, the body is clear text, read back through the same CRLF encoder
            // type with the escape character.
            if ((Props & (TALDABEXPacketProperties.Crypted | TALDABEXPacketProperties.GZipped)) == 0) {
                MemoryStream ms = new MemoryStream();
                new CRLFProtectedStreamEncoder(new MemoryStream(Encoding.UTF8.GetBytes(Corps)), EchappementLigne).CopyTo(ms);
                return Encoding.UTF8.GetString(ms.ToArray()); }
            byte[] octets = Convert.FromBase64String(Corps);
            if ((Props & TALDABEXPacketProperties.Crypted) != 0) {
                if (Caps.SessionKey == null)
                    throw new CryptographicException(LoadResources.LoadPack.Translate("Paquet crypté reçu sans clé de session"));
                using (SymmetricAlgorithm algo = _Algorithme(Caps)) {
                    // The IV is one cipher block long: 16 bytes for AES, 8 for DES and 3DES.
                    byte[] iv = new byte[algo.BlockSize / 8];
                    Array.Copy(octets, iv, iv.Length);
                    algo.IV = iv;
                    octets = algo.CreateDecryptor().TransformFinalBlock(octets, iv.Length, octets.Length - iv.Length); } }
            if ((Props & TALDABEXPacketProperties.GZipped) != 0) {
                MemoryStream ms = new MemoryStream();
                using (GZipInputStream gz = new GZipInputStream(new MemoryStream(octets)))
                    gz.CopyTo(ms);
                octets = ms.ToArray(); }
            return Encoding.UTF8.GetString(octets); }
    }
}
