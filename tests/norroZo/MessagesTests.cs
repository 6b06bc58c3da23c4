using System;
using System.IO;
using System.Linq;
using System.Threading;
using LienSGBDM;
using LoadResources;
using NetworkLayer.Utilitaires;
using norroZo.IMail;
using RepGestionBase;
using RepGestionBase.Utilitaire.IMessage;
using TemplateObjet;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.norroZo
{
    /// <summary>
    /// Les messages unifiés envoyés par le service : dossier, mail (au puits SMTP de la commande de test), messagerie interne.
    /// </summary>
    [Collection("Base")]
    public class MessagesTests : IDisposable
    {
        private readonly RepDaemon.ServiceReplication _Service = Base.ServiceDemarre();
        private readonly string _Boite = Environment.GetEnvironmentVariable("SMTP_TEST_DOSSIER");

        public MessagesTests()
        {
            string smtp = Environment.GetEnvironmentVariable("SMTP_TEST_HOTE");
            Assert.False(string.IsNullOrEmpty(smtp) || string.IsNullOrEmpty(_Boite), "SMTP_TEST_HOTE n'est pas défini : lancer les tests par la commande du README");
            _Service.Config.RemoteConfiguration.SmtpHost = smtp.Split(':')[0];
            _Service.Config.RemoteConfiguration.SmtpPort = int.Parse(smtp.Split(':')[1]);
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM messagerie; DELETE FROM magasin WHERE no_magasin = 0");
                ctx.SqlExecute("INSERT INTO magasin (no_magasin, nom, mail1) VALUES (0, 'boutique', 'boutique@exemple.fr')");
                ctx.SqlExecute("UPDATE profil SET infosyst = 1 WHERE no_profil = 16384");
            }
        }

        public void Dispose()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin = 0");
            _Service.Arreter();
        }

        private string _Courrier(string Sujet)
        {
            for (int i = 0; i < 50; i++)
            {
                string mail = Directory.GetFiles(Path.Combine(_Boite, "new")).Select(File.ReadAllText).FirstOrDefault(m => m.Contains(Sujet));
                if (mail != null)
                    return mail;
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void UnMessagePartEnDossierEnMailEtEnMessagerieInterne()
        {
            string dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string piece = Path.GetTempFileName();
            File.WriteAllText(piece, "le rapport");
            string sujet = "Rapport " + Guid.NewGuid().ToString("N");
            using (ContexteReplicateur ctx = _Service.Contexte())
                _Service.SendUMessage(ctx, sujet + " {y}", "<p>Bonjour</p>", new[] { "file://" + dossier, "client@exemple.fr", "admin" }, null, new[] { UMessageAttachment.CreateFromFile(piece, "rapport.txt") }, "Robot");

            Assert.Equal("le rapport", File.ReadAllText(Path.Combine(dossier, "rapport.txt")));
            string mail = _Courrier(sujet);
            Assert.NotNull(mail);
            Assert.Contains("boutique@exemple.fr", mail);
            Assert.Contains("rapport.txt", mail);
            using (ContexteReplicateur ctx = _Service.Contexte())
                Assert.Equal(sujet + " " + DateTime.Now.Year, ctx.SqlGet<string>("SELECT sujet FROM messagerie WHERE no_profil = 16384"));
            Directory.Delete(dossier, true);

            // un message en iso-8859-1 envoyé tout de suite part dans cet encodage, une adresse mal formée n'arrête pas les autres
            string latin = "Latin " + Guid.NewGuid().ToString("N");
            UMessage message = new UMessage { Subject = latin, BigBody = "<p>Bonjour</p>", Encoding = System.Text.Encoding.GetEncoding("iso-8859-1") };
            message.AddRecipients("mail://dupont;dupont@@exemple.fr");
            message.AddRecipient("client@exemple.fr");
            using (ContexteReplicateur ctx = _Service.Contexte())
                message.SendNow(ctx, "Robot");
            Assert.Contains("charset=iso-8859-1", _Courrier(latin));
        }

        [Fact]
        public void UnMessageDeposeSesPiecesSurUnServeurFtp()
        {
            VNWURL url = VNWURL.FromString(Environment.GetEnvironmentVariable("FTP_TEST_URL"));
            Assert.False(url.Host == "", "FTP_TEST_URL n'est pas défini : lancer les tests par la commande du README");
            string piece = Path.GetTempFileName();
            File.WriteAllText(piece, "inventaire");
            string nom = "inv" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".csv";
            using (ContexteReplicateur ctx = _Service.Contexte())
                _Service.SendUMessage(ctx, "Inventaire", "", new[] { url.ToString() }, null, new[] { UMessageAttachment.CreateFromFile(piece, nom) }, "Robot");

            FtpClient client = new FtpClient(new VNWURL()) { URL = url };
            using (ProgressTraitment tt = new ProgressTraitment(LString.From("test ftp"), null, null))
            {
                client.Login(tt);
                Assert.Equal(10, client.GetFileSize(tt, nom));
                client.Close();
            }
        }

        [Fact]
        public void UnMessageMisEnFileEstEnvoyeParLeService()
        {
            string sujet = "File " + Guid.NewGuid().ToString("N");
            UMessage message = new UMessage { Subject = sujet, BigBody = "<p>Bonjour</p>", SystemName = "Robot" };
            message.AddRecipients("client@exemple.fr;admin");
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                ctx.EnqueueWork(message);
                // La messagerie interne est servie à la mise en file, le mail par la file.
                Assert.Equal(sujet, ctx.SqlGet<string>("SELECT sujet FROM messagerie WHERE no_profil = 16384"));
            }
            Assert.NotNull(_Courrier(sujet));
        }

        [Fact]
        public void UnMessageDUnPosteEstMisDansLaFileDuService()
        {
            string sujet = "Poste " + Guid.NewGuid().ToString("N");
            string dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            SGBDM.Connecter(new ProgressTraitment(LString.From("poste"), null, null), "127.0.0.1", _Service.ListeningPort, "admin", "secret", Base.Reglages().Base);
            try
            {
                UMessage message = new UMessage { Subject = sujet, BigBody = "<p>Bonjour</p>" };
                message.AddRecipients("admin;client@exemple.fr;file://" + dossier);
                // Les pièces jointes partent au service (SENDFILE) avant le message.
                foreach (string nom in new[] { "un.txt", "deux.txt" })
                {
                    string piece = Path.GetTempFileName();
                    File.WriteAllText(piece, nom);
                    message.AddAttachment(UMessageAttachment.CreateFromFile(piece, nom));
                }
                using (ContexteFrontEnd poste = new ContexteFrontEnd(new ProgressTraitment(LString.From("poste"), null, null)))
                    message.Send(poste);
            }
            finally
            {
                SGBDM.Deconnecter();
            }
            using (ContexteReplicateur ctx = _Service.Contexte())
                Assert.Equal("admin", ctx.SqlGet<string>("SELECT expediteur FROM messagerie WHERE no_profil = 16384 AND boite = 'recu' AND sujet = {0}", sujet));
            string mail = _Courrier(sujet);
            Assert.Contains("un.txt", mail);
            Assert.Contains("deux.txt", mail);
            for (int i = 0; i < 50 && Directory.GetFiles(dossier).Length < 2; i++)
                Thread.Sleep(100);
            Assert.Equal("un.txt", File.ReadAllText(Path.Combine(dossier, "un.txt")));
            Assert.Equal("deux.txt", File.ReadAllText(Path.Combine(dossier, "deux.txt")));
            Directory.Delete(dossier, true);
        }

        [Fact]
        public void UnContexteDuServicePourUnProfilEnvoieASonNom()
        {
            string sujet = "Profil " + Guid.NewGuid().ToString("N");
            using (ContexteReplicateur ctx = _Service.CreateContext(_Service.CreateTraitment(LString.From("test"), "test"), "16384"))
            {
                Assert.Equal("admin", ctx.UserParams.Username);
                Assert.Equal(new IOLicence.Rights(true).Count, ctx.Rights.Count);
                ctx.SqlExecute("UPDATE profil SET email = 'admin@exemple.fr' WHERE no_profil = 16384");
                _Service.SendUMessage(ctx, sujet, "<p>Bonjour</p>", new[] { "client@exemple.fr" });
                ctx.SqlExecute("UPDATE profil SET email = '' WHERE no_profil = 16384");
                Assert.Equal(sujet, ctx.SqlGet<string>("SELECT sujet FROM messagerie WHERE no_profil = 16384 AND boite = 'envoye'"));
            }
            Assert.Contains("Admin via BOUTIQUE", _Courrier(sujet));
        }

        [Fact]
        public void UnMailRefuseEstReessayeApresSonDelai()
        {
            _Service.Config.RemoteConfiguration.SmtpPort = 1;
            UMessage message = new UMessage { Subject = "Relance", BigBody = "<p>Bonjour</p>", SystemName = "Robot" };
            message.AddRecipient("client@exemple.fr");

            message.Run(_Service.CreateTraitment(LString.From("test"), "test"), _Service, DateTime.Now);

            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                string avis = ctx.SqlGet<string>("SELECT corps FROM messagerie WHERE no_profil = 16384 AND sujet = 'Problème temporaire d''envoi'");
                Assert.Contains("client@exemple.fr", avis);
                Assert.Contains(LoadPack.FormatDuration(TimeSpan.FromMinutes(10)), avis);
            }
        }
    }
}
