/*
 * Client TALDABEX : ouvre une liaison vers un démon, lit son annonce (règle de cryptage,
 * certificat du service), lui envoie la clé de session quand la liaison doit être cryptée,
 * envoie les requêtes une à une en attendant leur réponse, et passe les notifications reçues
 * aux gestionnaires qui les interceptent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using LoadResources;
using NetworkLayer.Stats;
using TemplateObjet;

namespace NetworkLayer.Comm
{
    public class TALDABEXClient : TALDABEXEndPoint
    {
        private readonly object _SendSyncObj = new object();

        private readonly Dictionary<string, List<NetworkNoticeHandler>> _Intercepts = new Dictionary<string, List<NetworkNoticeHandler>>();

        private BlockingCollection<TALDABEXPacket> _Responses;

        // Réponses encore dues à des requêtes annulées : elles arrivent avant celle de la requête suivante.
        private int _ReponsesAnnulees;

        /// <summary>
        /// Le certificat que le service a présenté, ou null.
        /// </summary>
        public X509Certificate2 ServiceCertificate { get; private set; }

        public bool Connected
        {
            get { return _Socket != null; }
        }

        /// <summary>
        /// Ouvre la liaison et attend l'annonce du démon ; un refus du démon (liaisons pleines) lève une exception.
        /// </summary>
        protected void Connect(ProgressTraitment tt, string Host, int Port, bool IgnoreCertificate)
        {
            Close();
            Socket sk = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            sk.Connect(Host, Port);
            _EndPointCaps = new TALDABEXCapabilities();
            _StatsCollector = new TALDABEXLinkDuplexStats(null, Host + ":" + Port);
            _Responses = new BlockingCollection<TALDABEXPacket>();
            _Socket = sk;
            NetStream = new TALDABEXNetStream(this);
            Thread lecture = new Thread(() => _ReadThreadProc(sk, _Responses)) { Name = "TALDABEX " + Host, IsBackground = true };
            lecture.Start();

            TALDABEXPacket annonce = _Attendre(tt);
            if (annonce.Type != TALDABEXTypePacket.Notice || annonce.Query != TALDABEXPacket.EnteteBienvenue)
            {
                Close();
                throw new IOException(LoadPack.StringFormat("Liaison refusée par le service : {0}", annonce.Data));
            }
            Dictionary<string, string> valeurs = new Dictionary<string, string>();
            foreach (string ligne in annonce.Data.Split('\n'))
            {
                int egal = ligne.IndexOf('=');
                if (egal > 0)
                    valeurs[ligne.Substring(0, egal)] = ligne.Substring(egal + 1);
            }
            _EndPointCaps.Crypting = (TALDABEXCrypting)Enum.Parse(typeof(TALDABEXCrypting), valeurs["crypting"]);
            _EndPointCaps.CryptingMethod = (TALDABEXCryptingMethod)Enum.Parse(typeof(TALDABEXCryptingMethod), valeurs["method"]);
            _EndPointCaps.Zipping = (TALDABEXZipping)Enum.Parse(typeof(TALDABEXZipping), valeurs["zipping"]);
            _EndPointCaps.IsNetworkSure = bool.Parse(valeurs["sure"]);
            ServiceCertificate = valeurs["cert"] == "" ? null : new X509Certificate2(Convert.FromBase64String(valeurs["cert"]));
            if (ServiceCertificate != null && !IgnoreCertificate && !ServiceCertificate.Verify())
            {
                Close();
                throw new CryptographicException(LoadPack.StringFormat("Le certificat du service «{0}» n'est pas valide", ServiceCertificate.Subject));
            }
            if (_EndPointCaps.MustCrypt)
            {
                byte[] cle = new byte[TALDABEXPacket.TailleCle(_EndPointCaps.CryptingMethod)];
                using (RandomNumberGenerator hasard = RandomNumberGenerator.Create())
                    hasard.GetBytes(cle);
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(valeurs["rsa"]);
                    _Envoyer(tt, TALDABEXPacket.BuildNotice(TALDABEXPacket.EnteteCleSession, Convert.ToBase64String(rsa.Encrypt(cle, RSAEncryptionPadding.OaepSHA1))));
                }
                _EndPointCaps.SessionKey = cle;
            }
        }

        private TALDABEXPacket _Attendre(ProgressTraitment tt)
        {
            BlockingCollection<TALDABEXPacket> reponses = _Responses;
            TALDABEXPacket packet;
            while (!reponses.TryTake(out packet, 200))
            {
                if (reponses.IsCompleted)
                    throw new IOException(LoadPack.Translate("La liaison avec le service est interrompue"));
                tt.CancelCheck();
            }
            return packet;
        }

        private void _Envoyer(ProgressTraitment tt, TALDABEXPacket Packet)
        {
            TALDABEXNetStream flux = NetStream;
            if (flux == null || _Socket == null)
                throw new IOException(LoadPack.Translate("La liaison avec le service est fermée"));
            lock (flux.WriteSocketAccessSyncObj)
            {
                Packet.Export(flux, _EndPointCaps);
                flux.Flush();
            }
        }

        /// <summary>
        /// Envoie une requête et attend sa réponse.
        /// </summary>
        protected TALDABEXPacket SendQuery(ProgressTraitment tt, TALDABEXPacket Query)
        {
            lock (_SendSyncObj)
            {
                _Envoyer(tt, Query);
                try
                {
                    for (; _ReponsesAnnulees > 0; _ReponsesAnnulees--)
                        _Attendre(tt);
                    return _Attendre(tt);
                }
                catch (OperationCanceledException)
                {
                    _ReponsesAnnulees++;
                    throw;
                }
            }
        }

        public void InterceptNotice(string NoticeHead, NetworkNoticeHandler Handler)
        {
            lock (_Intercepts)
            {
                List<NetworkNoticeHandler> liste;
                if (!_Intercepts.TryGetValue(NoticeHead, out liste))
                    _Intercepts[NoticeHead] = liste = new List<NetworkNoticeHandler>();
                liste.Add(Handler);
            }
        }

        public void StopInterceptNotice(string NoticeHead, NetworkNoticeHandler Handler)
        {
            lock (_Intercepts)
            {
                List<NetworkNoticeHandler> liste;
                if (_Intercepts.TryGetValue(NoticeHead, out liste))
                    liste.Remove(Handler);
            }
        }

        private void _ReadThreadProc(Socket sk, BlockingCollection<TALDABEXPacket> Reponses)
        {
            try
            {
                TALDABEXNetworkReader lecteur = new TALDABEXNetworkReader(sk, _StatsCollector.Receive, null);
                while (true)
                {
                    string message = lecteur.ReadNetwork();
                    if ((_EndPointCaps.ProtocolFlags & TALDABEXCapabilities.PacketOptions.NP) == TALDABEXCapabilities.PacketOptions.NP)
                    {
                        if (int.Parse(message.Substring(0, 2), NumberStyles.HexNumber) != _EndPointCaps.PacketsNoCtrlReceived)
                            throw new IOException(LoadPack.Translate("La liaison est instable : détection de perte de paquets"));
                        _EndPointCaps.PacketsNoCtrlReceived = (_EndPointCaps.PacketsNoCtrlReceived + 1) % 256;
                        message = message.Substring(2);
                    }
                    TALDABEXPacket packet = TALDABEXPacket.BuildFromNetworkMsg(_EndPointCaps, message);
                    if (packet == null)
                        continue;
                    if (packet.Type == TALDABEXTypePacket.Notice && packet.Query != TALDABEXPacket.EnteteBienvenue)
                    {
                        NetworkNoticeHandler[] gestionnaires;
                        lock (_Intercepts)
                        {
                            List<NetworkNoticeHandler> liste;
                            gestionnaires = _Intercepts.TryGetValue(packet.Query, out liste) ? liste.ToArray() : new NetworkNoticeHandler[0];
                        }
                        foreach (NetworkNoticeHandler gestionnaire in gestionnaires)
                        {
                            try
                            {
                                if (gestionnaire(this, packet.Query, packet.Data))
                                    break;
                            }
                            catch (Exception e)
                            {
                                logger.ULog.AppLog.Warning(e, "Notification {0}", packet.Query);
                            }
                        }
                    }
                    else
                        Reponses.Add(packet);
                }
            }
            catch (Exception e)
            {
                if (_Socket == sk)
                    logger.ULog.AppLog.Debug("Fin de liaison : {0}", e.Message);
            }
            finally
            {
                Reponses.CompleteAdding();
                if (_Socket == sk)
                    Close();
            }
        }
    }
}
