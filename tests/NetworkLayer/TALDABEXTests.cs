using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LoadResources;
using NetworkLayer.Comm;
using RepClient;
using TemplateObjet;
using Xunit;

namespace Tests.NetworkLayer
{
    /// <summary>
    /// Liaisons TALDABEX entre un démon sur 127.0.0.1 et le client RepStream.
    /// </summary>
    public class TALDABEXTests : IDisposable
    {
        /// <summary>Gestionnaire de requête de test.</summary>
        private class Requete : IVNWQuery
        {
            private readonly string _Cmd;
            private readonly Func<TALDABEXSlot, ProgressTraitment, TALDABEXPacket, TALDABEXPacket> _Execute;
            public Requete(string Cmd, Func<TALDABEXSlot, ProgressTraitment, TALDABEXPacket, TALDABEXPacket> Execute) { _Cmd = Cmd; _Execute = Execute; }
            public string GetQueryCmd() { return _Cmd; }
            public TALDABEXPacket ValidateQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket p, out object[] args)
            {
                if (_Cmd == "CHECK" && p.Data == "") throw new ArgumentException("vide");
                args = new object[] { p.Data };
                return null;
            }
            public TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket p, object[] args) { return _Execute(slot, tt, p); }
        }

        private readonly TALDABEXDaemon _Daemon;
        private readonly ProgressTraitment _tt = new ProgressTraitment(LString.From("test"), null, null);
        private readonly List<RepStream> _Clients = new List<RepStream>();

        public TALDABEXTests()
        {
            _Daemon = new TALDABEXDaemon(new IVNWQuery[] {
                new Requete("ECHO", (s, tt, p) => TALDABEXPacket.BuildResponse(0, "echo:" + p.Data)),
                new Requete("CHECK", (s, tt, p) => TALDABEXPacket.BuildResponse(0, "ok")),
                new Requete("LENT", (s, tt, p) => { Thread.Sleep(2000); return TALDABEXPacket.BuildResponse(0, "lent"); }),
                new Requete("BOOM", (s, tt, p) => { throw new InvalidOperationException("boom"); }),
                new Requete("PUSH", (s, tt, p) => {
                    s.SendPacket(tt, TALDABEXPacket.BuildNotice("TOP", "direct"));
                    s.PlanPacket(tt, TALDABEXPacket.BuildNotice("TOP", "planifié"));
                    return TALDABEXPacket.BuildResponse(0, ""); }),
                new Requete("NP", (s, tt, p) => {
                    s.ChangeSlotProtocolOptions(tt, TALDABEXCapabilities.PacketOptions.NP);
                    return TALDABEXPacket.BuildResponse(0, ""); }),
            }) { ListenAddress = IPAddress.Loopback, ListenPort = 0, MaxBadMessageNb = 2 };
        }

        public void Dispose()
        {
            foreach (RepStream c in _Clients) c.Close();
            _Daemon.Stop();
        }

        private RepStream Ouvrir()
        {
            RepStream client = new RepStream();
            _Clients.Add(client);
            client.Open(_tt, "127.0.0.1", "", "", new OpenConfig { LogInEmergencyMode = true }, _Daemon.ListeningPort);
            return client;
        }

        /// <summary>Un client brut : il lit l'annonce du démon et échange des lignes.</summary>
        private StreamReader Brut(out Stream flux)
        {
            TcpClient tcp = new TcpClient("127.0.0.1", _Daemon.ListeningPort);
            flux = tcp.GetStream();
            StreamReader lecteur = new StreamReader(flux, Encoding.UTF8);
            Assert.Contains("HELLO ", lecteur.ReadLine());
            return lecteur;
        }

        private static void Ecrire(Stream flux, string ligne)
        {
            byte[] b = Encoding.UTF8.GetBytes(ligne + "\n");
            flux.Write(b, 0, b.Length);
        }

        [Fact]
        public void LeDemonRepondAuxRequetesEtFermeApresTropDErreurs()
        {
            _Daemon.Start();
            RepStream client = Ouvrir();
            RepMessage m = client.Send(_tt, "ECHO bonjour\nle monde");
            Assert.Equal(ErrorCodes.Ok, m.AnswerCode);
            Assert.Equal("echo:bonjour\nle monde", m.StrErr);
            Assert.Equal(ErrorCodes.BadArgs, client.Send(_tt, "CHECK").AnswerCode);
            Assert.Equal(ErrorCodes.UnknowedErr, client.Send(_tt, "BOOM").AnswerCode);

            Assert.Equal(ErrorCodes.UnknowedCmd, client.Send(_tt, "INCONNUE 1").AnswerCode);
            Assert.Equal(ErrorCodes.UnknowedCmd, client.Send(_tt, "INCONNUE 2").AnswerCode);
            Assert.Equal(ErrorCodes.TooBadMsgNumber, client.Send(_tt, "INCONNUE 3").AnswerCode);
            Assert.Throws<IOException>(() => client.Send(_tt, "ECHO encore"));
        }

        [Fact]
        public void UneRequeteAnnuleeNeDonnePasSaReponseALaSuivante()
        {
            _Daemon.Start();
            RepStream client = Ouvrir();
            ProgressTraitment annule = new ProgressTraitment("annulé");
            new Thread(() => { Thread.Sleep(200); annule.Cancel(); }).Start();
            Assert.ThrowsAny<OperationCanceledException>(() => client.Send(annule, "LENT"));
            Assert.Equal("echo:suite", client.Send(_tt, "ECHO suite").StrErr);
        }

        [Fact]
        public void LesNotificationsPousseesArriventAuClientQuiLesIntercepte()
        {
            _Daemon.Start();
            RepStream client = Ouvrir();
            List<string> recues = new List<string>();
            SemaphoreSlim deux = new SemaphoreSlim(0);
            NetworkNoticeHandler gestionnaire = (c, entete, message) => { lock (recues) recues.Add(entete + "=" + message); deux.Release(); return false; };
            client.InterceptNotice("TOP", gestionnaire);
            Assert.Equal(ErrorCodes.Ok, client.Send(_tt, "PUSH").AnswerCode);
            Assert.True(deux.Wait(5000) && deux.Wait(5000));
            Assert.Equal(new[] { "TOP=direct", "TOP=planifié" }, recues);

            client.StopInterceptNotice("TOP", gestionnaire);
            client.Send(_tt, "PUSH");
            Assert.False(deux.Wait(500));
        }

        [Fact]
        public void LaNumerotationDesPaquetsEstAppliqueeDesDeuxCotes()
        {
            _Daemon.Start();
            RepStream client = Ouvrir();
            Assert.Equal(ErrorCodes.Ok, client.Send(_tt, "NP").AnswerCode);
            for (int i = 0; i < 3; i++)
                Assert.Equal("echo:" + i, client.Send(_tt, "ECHO " + i).StrErr);

            // un compteur faux est refusé et la liaison fermée
            Stream flux;
            StreamReader lecteur = Brut(out flux);
            Ecrire(flux, "P0NP");
            Ecrire(flux, "00Q0ECHO a");
            Assert.Equal("00R00 echo:a", lecteur.ReadLine());
            Ecrire(flux, "05Q0ECHO b");
            Assert.StartsWith("01R06", lecteur.ReadLine());
            Assert.Null(lecteur.ReadLine());
        }

        [Fact]
        public void AuDelaDuNombreDeLiaisonsLeClientEstRefuse()
        {
            _Daemon.MaxSlots = 1;
            _Daemon.Start();
            Ouvrir();
            IOException refus = Assert.Throws<IOException>(() => Ouvrir());
            Assert.Contains("ServerFull", refus.Message);
        }

        [Fact]
        public void UneLiaisonCrypteeEtCompresseeEstLueDesDeuxCotes()
        {
            _Daemon.Crypting = TALDABEXCrypting.Always;
            _Daemon.CryptingMethod = TALDABEXCryptingMethod.DES3;
            _Daemon.Zipping = TALDABEXZipping.Always;
            _Daemon.Start();
            RepStream client = Ouvrir();
            string texte = "<xml>\r\n" + new string('é', 5000) + "</xml>";
            Assert.Equal("echo:" + texte, client.Send(_tt, TALDABEXPacket.BuildQuery("ECHO", texte)).StrErr);

            // une requête en clair est refusée
            Stream flux;
            StreamReader lecteur = Brut(out flux);
            Ecrire(flux, "Q0ECHO a");
            Assert.Matches("^R.3 ", lecteur.ReadLine());
        }
    }
}
