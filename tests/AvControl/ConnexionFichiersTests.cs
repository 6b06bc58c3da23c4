using System;
using System.Linq;
using System.Windows.Forms;
using AvControl;
using NetworkLayer.Utilitaires;
using Xunit;
using ZalvarenControl;

namespace Tests.Controles
{
    /// <summary>
    /// La connexion à un serveur de fichiers depuis le menu du poste : « Vérifier » se connecte au
    /// vsftpd de la commande de test (FTP_TEST_URL) et dit le succès ou l'erreur.
    /// </summary>
    [Collection("Base")]
    public class ConnexionFichiersTests
    {
        [Fact]
        public void VerifierSeConnecteAuServeurEtDitLErreur()
        {
            VNWURL url = VNWURL.FromString(Environment.GetEnvironmentVariable("FTP_TEST_URL"));
            Assert.False(url.Host == "", "FTP_TEST_URL n'est pas défini : lancer les tests par la commande du README");
            using (PosteOuvert poste = new PosteOuvert())
            {
                Form hote = poste.Ouvrir<Form>("Outils", "Connexion à un serveur de fichiers");
                FTPConfigurator configurateur = PosteOuvert.Controle<FTPConfigurator>(hote);
                configurateur.URL = url;
                Assert.Equal(FtpClient.TypeServeur.FTPPassif, PosteOuvert.Controle<AvComboBoxEnum>(configurateur).SelectedItem);
                Assert.Equal(url.Host + ":" + url.Port, PosteOuvert.Controle<VTextBox>(configurateur, "vTextBoxHost").Text);
                Assert.Equal(url.Port, configurateur.URL.Port);

                VButton verifier = PosteOuvert.Controle<VButton>(configurateur, "vButtonCheck");
                verifier.PerformClick();
                PosteOuvert.Attendre(() => poste.Messages.Count == 1);
                Assert.Equal("Félicitations, le serveur est correctement paramétré !", poste.Messages[0]);

                url.Port = 1;
                configurateur.URL = url;
                verifier.PerformClick();
                PosteOuvert.Attendre(() => poste.Messages.Count == 2);
                Assert.DoesNotContain("Félicitations", poste.Messages[1]);
            }
        }
    }
}
