/*
 * Extrémité d'une liaison TALDABEX (le slot côté démon, le client de l'autre côté) :
 * sa socket, ses capacités négociées (options, cryptage, compression), le flux d'écriture
 * et le lecteur de messages, un message par ligne.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using NetworkLayer.Stats;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Capacités d'une liaison : sûreté du réseau, options de protocole, cryptage et compression des paquets.
    /// </summary>
    public class TALDABEXCapabilities
    {
        [Flags]
        public enum PacketOptions
        {
            None = 0,
            /// <summary>Numérotation des paquets (compteur hexadécimal 00 à FF en tête de chaque message)</summary>
            NP = 1,
        }

        public bool IsNetworkSure = true;

        public TALDABEXTypeNetPath TypeNetwork = TALDABEXTypeNetPath.LoopBack;

        public PacketOptions ProtocolFlags = PacketOptions.None;

        public TALDABEXCrypting Crypting = TALDABEXCrypting.Never;

        public TALDABEXCryptingMethod CryptingMethod = TALDABEXCryptingMethod.AES;

        public TALDABEXZipping Zipping = TALDABEXZipping.Never;

        /// <summary>Clé de session des paquets cryptés, posée par l'échange de clé.</summary>
        internal byte[] SessionKey;

        /// <summary>Clé privée du démon, qui déchiffre la clé de session envoyée par le client.</summary>
        internal RSA CleServeur;

        internal int PacketsNoCtrlSent;

        internal int PacketsNoCtrlReceived;

        /// <summary>
        /// Les paquets doivent-ils être cryptés, d'après la règle de cryptage et la sûreté du réseau ?
        /// </summary>
        public bool MustCrypt
        {
            get
            {
                return CryptingMethod != TALDABEXCryptingMethod.None
                    && (Crypting == TALDABEXCrypting.Always || (Crypting == TALDABEXCrypting.IfNetworkUnsure && !IsNetworkSure));
            }
        }
    }

    public abstract class TALDABEXEndPoint
    {
        protected Socket _Socket;

        protected TALDABEXCapabilities _EndPointCaps = new TALDABEXCapabilities();

        protected TALDABEXLinkDuplexStats _StatsCollector;

        public TALDABEXNetStream NetStream { get; set; }

        internal Socket LinkSocket
        {
            get { return _Socket; }
        }

        internal TALDABEXCapabilities Capabilities
        {
            get { return _EndPointCaps; }
        }

        internal TALDABEXLinkDuplexStats StatsCollector
        {
            get { return _StatsCollector; }
        }

        public virtual void Close()
        {
            Socket sk = System.Threading.Interlocked.Exchange(ref _Socket, null);
            if (sk != null)
            {
                try { sk.Shutdown(SocketShutdown.Both); } catch { }
                sk.Close();
            }
        }
    }

    /// <summary>
    /// Flux d'écriture sur la socket d'une extrémité ; les écritures concurrentes se synchronisent sur WriteSocketAccessSyncObj.
    /// </summary>
    public class TALDABEXNetStream : Stream
    {
        private readonly TALDABEXEndPoint _EndPoint;

        public readonly object WriteSocketAccessSyncObj = new object();

        public TALDABEXNetStream(TALDABEXEndPoint EndPoint)
        {
            _EndPoint = EndPoint;
        }

        public override bool CanRead { get { return false; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return true; } }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Socket sk = _EndPoint.LinkSocket;
            if (sk == null)
            {
                throw new IOException(LoadResources.LoadPack.Translate("La liaison est fermée"));
            }
            int envoye = 0;
            while (envoye < count)
            {
                envoye += sk.Send(buffer, offset + envoye, count - envoye, SocketFlags.None);
            }
            _EndPoint.StatsCollector?.Send.Collect(count);
        }
    }

    /// <summary>
    /// Lit les messages d'une socket, un par ligne, en commençant par les octets déjà lus qu'on lui injecte.
    /// </summary>
    public class TALDABEXNetworkReader
    {
        private readonly Socket _Socket;

        private readonly NWStats _Stats;

        private byte[] _Buffer = new byte[16384];

        private int _Debut;

        private int _Fin;

        private DateTime? _DebutMessage;

        public TALDABEXNetworkReader(Socket Socket, NWStats ReceiveStats, byte[] InjectBuffer)
        {
            _Socket = Socket;
            _Stats = ReceiveStats;
            if (InjectBuffer != null && InjectBuffer.Length > 0)
            {
                if (InjectBuffer.Length > _Buffer.Length)
                {
                    _Buffer = new byte[InjectBuffer.Length * 2];
                }
                Buffer.BlockCopy(InjectBuffer, 0, _Buffer, 0, InjectBuffer.Length);
                _Fin = InjectBuffer.Length;
                _DebutMessage = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Depuis combien de temps un message commencé attend sa fin.
        /// </summary>
        public TimeSpan StalledTime
        {
            get
            {
                DateTime? debut = _DebutMessage;
                return debut == null ? TimeSpan.Zero : DateTime.UtcNow - debut.Value;
            }
        }

        /// <summary>
        /// Attend et rend le message suivant ; lève IOException quand la liaison se ferme.
        /// </summary>
        public string ReadNetwork()
        {
            while (true)
            {
                int fin = Array.IndexOf(_Buffer, (byte)10, _Debut, _Fin - _Debut);
                if (fin >= 0)
                {
                    string message = Encoding.UTF8.GetString(_Buffer, _Debut, fin - _Debut).TrimEnd('\r');
                    _Debut = fin + 1;
                    _DebutMessage = _Debut < _Fin ? (DateTime?)DateTime.UtcNow : null;
                    return message;
                }
                if (_Debut > 0)
                {
                    Buffer.BlockCopy(_Buffer, _Debut, _Buffer, 0, _Fin - _Debut);
                    _Fin -= _Debut;
                    _Debut = 0;
                }
                if (_Fin == _Buffer.Length)
                {
                    Array.Resize(ref _Buffer, _Buffer.Length * 2);
                }
                int lu = _Socket.Receive(_Buffer, _Fin, _Buffer.Length - _Fin, SocketFlags.None);
                if (lu <= 0)
                {
                    throw new IOException(LoadResources.LoadPack.Translate("Liaison fermée par le correspondant"));
                }
                if (_Fin == 0)
                {
                    _DebutMessage = DateTime.UtcNow;
                }
                _Fin += lu;
                _Stats?.Collect(lu);
            }
        }
    }

    /// <summary>
    /// Un réseau local du démon (adresse et masque) : ses adresses se joignent sans passerelle.
    /// </summary>
    public class TALDABEXNetworks
    {
        public readonly IPAddress Address;

        public readonly IPAddress Mask;

        public TALDABEXNetworks(IPAddress Address, IPAddress Mask)
        {
            this.Address = Address;
            this.Mask = Mask;
        }

        public bool AccessibleWithoutGateway(IPAddress Other)
        {
            if (Mask == null || Other.AddressFamily != Address.AddressFamily)
            {
                return false;
            }
            byte[] a = Address.GetAddressBytes(), b = Other.GetAddressBytes(), m = Mask.GetAddressBytes();
            if (m.Length != a.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if ((a[i] & m[i]) != (b[i] & m[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// L'adresse distante d'une socket sous la forme adresse:port.
        /// </summary>
        public static string FormatIP(Socket Socket)
        {
            IPEndPoint distant = Socket?.RemoteEndPoint as IPEndPoint;
            if (distant == null)
            {
                return "";
            }
            return (distant.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + distant.Address + "]" : distant.Address.ToString()) + ":" + distant.Port;
        }
    }

    /// <summary>
    /// Le démon a atteint son nombre maximal de liaisons.
    /// </summary>
    public class TALDABEXServerFullException : Exception
    {
        public TALDABEXServerFullException()
            : base(LoadResources.LoadPack.Translate("Nombre maximal de liaisons atteint"))
        {
        }
    }
}
