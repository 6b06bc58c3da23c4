using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LoadResources;
using NetworkLayer.Utilitaires;
using TemplateObjet;
using Xunit;

namespace Tests.NetworkLayer
{
    /// <summary>
    /// FtpClient contre le vsftpd que lance la commande de test (FTP_TEST_URL).
    /// </summary>
    public class FtpClientTests
    {
        [Theory]
        [InlineData("pftp")]
        [InlineData("ftp")]
        public void TransfereLesFichiersEnModePassifEtActif(string protocole)
        {
            VNWURL url = VNWURL.FromString(Environment.GetEnvironmentVariable("FTP_TEST_URL"));
            Assert.False(url.Host == "", "FTP_TEST_URL n'est pas défini : lancer les tests par la commande du README");
            url.Protocol = protocole;
            string racine = url.Path.Trim('/');
            string dossier = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string local = Path.Combine(Path.GetTempPath(), dossier);
            Directory.CreateDirectory(Path.Combine(local, "lot"));
            byte[] contenu = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(local, "a.csv"), contenu);
            File.WriteAllText(Path.Combine(local, "lot", "x.txt"), "x");
            File.WriteAllText(Path.Combine(local, "lot", "y.txt"), "yy");

            FtpClient client = new FtpClient(new VNWURL()) { URL = url };
            List<int> envois = new List<int>(), receptions = new List<int>();
            client.UploadProgress += (c, a) => envois.Add(a.PercentProgress);
            client.DownloadProgress += (c, a) => receptions.Add(a.PercentProgress);
            using (ProgressTraitment tt = new ProgressTraitment(LString.From("test ftp"), null, null))
            {
                client.Login(tt);
                client.MakeDirectory(tt, dossier);
                client.RemotePath = racine + "/" + dossier;
                client.Upload(tt, Path.Combine(local, "a.csv"));
                client.Upload(tt, new MemoryStream(new byte[] { 1, 2, 3 }), "b.txt");
                Assert.Contains(100, envois);

                Assert.Equal(new[] { "a.csv" }, client.GetFileList(tt, "*.csv"));
                Assert.Equal(contenu.Length, client.GetFilesWithSize(tt)["a.csv"]);
                Assert.Equal(new[] { "a.csv", "b.txt" }, client.GetFileListAll(tt).Select(f => f.Name).OrderBy(n => n));
                Assert.Equal(3, client.GetFileSize(tt, "b.txt"));
                Assert.Throws<WebException>(() => client.GetFileSize(tt, "absent.txt"));

                // reprise d'un téléchargement partiel
                string partiel = Path.Combine(local, "partiel");
                File.WriteAllBytes(partiel, contenu.Take(30000).ToArray());
                client.ResumePoint = new ResumeTransfertCapability();
                client.ResumePoint.RegisterJob("a.csv", partiel);
                client.Download(tt, "a.csv", Path.Combine(local, "retour.csv"));
                Assert.Equal(contenu, File.ReadAllBytes(Path.Combine(local, "retour.csv")));
                Assert.Equal("", client.ResumePoint.GetCurrentJob("a.csv"));
                Assert.Contains(100, receptions);

                client.MoveFile(racine + "/" + dossier + "/b.txt", "/" + racine + "/" + dossier + "/c.txt");
                Assert.Equal(new[] { "c.txt" }, client.GetFileList(tt, "?.txt"));
                client.DeleteRemoteFile(tt, "c.txt");
                client.DeleteRemoteFile(tt, "a.csv");

                client.UploadFolder(tt, Path.Combine(local, "lot"));
                Assert.Equal(new[] { "x.txt", "y.txt" }, client.GetFileList(tt, "*").OrderBy(n => n));
                client.DeleteRemoteFile(tt, "x.txt");
                client.DeleteRemoteFile(tt, "y.txt");
                client.RemotePath = racine + "/" + dossier;
                Assert.Equal(new[] { "lot" }, client.ListDirectories(tt));
                client.DeleteRemoteDir(tt, "lot");
                client.RemotePath = racine;
                client.DeleteRemoteDir(tt, dossier);
                Assert.DoesNotContain(dossier, client.ListDirectories(tt));
                client.Close();
            }
            Directory.Delete(local, true);
        }

        /// <summary>
        /// En Google Sheets contre le remplaçant de Drive et Sheets que lance la commande de test (GESTION_API_GOOGLE,
        /// son dossier GOOGLE_TEST_DOSSIER) : un jeton rangé pour le « Tag Compte » tient lieu de connexion à Google.
        /// </summary>
        [Fact]
        public void LitLesClasseursGoogle()
        {
            string servi = Environment.GetEnvironmentVariable("GOOGLE_TEST_DOSSIER");
            Assert.False(string.IsNullOrEmpty(servi), "GOOGLE_TEST_DOSSIER n'est pas défini : lancer les tests par la commande du README");
            string classeurs = Path.Combine(servi, "Fournisseurs");
            Directory.CreateDirectory(Path.Combine(classeurs, "Tarifs.gsheet"));
            File.WriteAllText(Path.Combine(classeurs, "Tarifs.gsheet", "Articles.csv"), "non");
            File.WriteAllText(Path.Combine(classeurs, "Tarifs.gsheet", "Importation.csv"), "code;libellé\n001;\"Pull \"\"V\"\"\"\n");
            Directory.CreateDirectory(Path.Combine(classeurs, "Stock.gsheet"));
            File.WriteAllText(Path.Combine(classeurs, "Stock.gsheet", "A.csv"), "1;2\n3\n");
            File.WriteAllText(Path.Combine(classeurs, "Stock.gsheet", "B.csv"), "non");
            RangerJeton("essai", Environment.GetEnvironmentVariable("GOOGLE_TEST_JETON"));
            RangerJeton("refuse", "autre");
            string local = Path.Combine(Path.GetTempPath(), "g" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(local);

            FtpClient client = new FtpClient(new VNWURL()) { URL = VNWURL.FromString("sheets://essai@google/Fournisseurs") };
            using (ProgressTraitment tt = new ProgressTraitment(LString.From("test sheets"), null, null))
            {
                client.Login(tt);
                Assert.Equal(new[] { "Stock", "Tarifs" }, client.GetFileList(tt, "*").OrderBy(n => n));
                Assert.Equal(new[] { "Tarifs" }, client.GetFileList(tt, "T*"));
                Assert.Equal(0, client.GetFileSize(tt, "Tarifs"));
                // l'onglet « importation », sinon le premier
                client.Download(tt, "Tarifs", Path.Combine(local, "tarifs.csv"));
                Assert.Equal(new[] { "\"code\";\"libellé\"", "\"001\";\"Pull \"\"V\"\"\"" }, File.ReadAllLines(Path.Combine(local, "tarifs.csv")));
                client.Download(tt, "Stock", Path.Combine(local, "stock.csv"));
                Assert.Equal(new[] { "\"1\";\"2\"", "\"3\";\"\"" }, File.ReadAllLines(Path.Combine(local, "stock.csv")));

                client.URL = VNWURL.FromString("sheets://refuse@google/Fournisseurs");
                Assert.Throws<Google.GoogleApiException>(() => client.GetFileList(tt, "*"));
            }
            Directory.Delete(local, true);
        }

        // Le jeton que GoogleDrive relit pour un compte (dossier relatif sous Mono), valable pendant l'essai.
        private static void RangerJeton(string compte, string jeton)
        {
            string dossier = Path.Combine("c:/etc/Rensaren/Google", compte, "RensarenUser.TokenStore");
            Directory.CreateDirectory(dossier);
            File.WriteAllText(Path.Combine(dossier, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-RensarenUser"),
                "{\"access_token\":\"" + jeton + "\",\"token_type\":\"Bearer\",\"expires_in\":315360000,\"IssuedUtc\":\"" + DateTime.UtcNow.ToString("o") + "\"}");
        }

        /// <summary>
        /// En SFTP contre l'openssh que lance la commande de test (SFTP_TEST_URL, connexion par clé privée sur son port).
        /// </summary>
        [Fact]
        public void GereLesDossiersEnSftp()
        {
            VNWURL url = VNWURL.FromString(Environment.GetEnvironmentVariable("SFTP_TEST_URL"));
            Assert.False(url.Host == "", "SFTP_TEST_URL n'est pas défini : lancer les tests par la commande du README");
            string dossier = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string local = Path.Combine(Path.GetTempPath(), dossier);
            Directory.CreateDirectory(local);
            byte[] contenu = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(local, "a.csv"), contenu);
            File.WriteAllBytes(Path.Combine(local, "partiel"), contenu.Take(30000).ToArray());
            FtpClient client = new FtpClient(new VNWURL()) { URL = url };
            using (ProgressTraitment tt = new ProgressTraitment(LString.From("test sftp"), null, null))
            {
                client.Login(tt);
                client.MakeDirectory(tt, dossier);
                Assert.Contains(dossier, client.ListDirectories(tt));

                // reprise d'un envoi interrompu (son fichier temporaire partiel), puis d'un téléchargement partiel
                client.RemotePath = dossier;
                client.Upload(tt, new MemoryStream(contenu.Take(30000).ToArray()), "a.csv.uploading");
                client.Upload(tt, Path.Combine(local, "a.csv"));
                Assert.Equal(contenu.Length, client.GetFileSize(tt, "a.csv"));
                client.ResumePoint = new ResumeTransfertCapability();
                client.ResumePoint.RegisterJob("a.csv", Path.Combine(local, "partiel"));
                client.Download(tt, "a.csv", Path.Combine(local, "retour.csv"));
                Assert.Equal(contenu, File.ReadAllBytes(Path.Combine(local, "retour.csv")));
                client.Upload(tt, new MemoryStream(new byte[] { 1, 2, 3 }), "a.csv");
                Assert.Equal(3, client.GetFileSize(tt, "a.csv"));
                client.DeleteRemoteFile(tt, "a.csv");
                client.RemotePath = "";

                client.DeleteRemoteDir(tt, dossier);
                Assert.DoesNotContain(dossier, client.ListDirectories(tt));
                client.Close();
            }
            Directory.Delete(local, true);
        }
    }
}
