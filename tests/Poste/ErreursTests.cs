using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AvControl;
using Tests.Controles;
using Xunit;
using ZalvarenControl;

namespace Tests.PosteClient
{
    /// <summary>
    /// Le poste dit les erreurs sans gravité de l'utilisateur au lieu de se fermer (sous Xvfb, service lancé).
    /// </summary>
    [Collection("Base")]
    public class ErreursTests
    {
        private static object Champ(object Objet, string Nom)
        {
            return Objet.GetType().BaseType.GetField(Nom, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Objet);
        }

        [Fact]
        public void UnFichierQuiNEstPasUnThemeEtVerifierSansTypeDeServeurSontDits()
        {
            string fichier = Path.GetTempFileName();
            File.WriteAllText(fichier, "<autre/>");
            // La boîte de Mono s'ouvre sur le dernier dossier, le Bureau par défaut : il doit exister.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            using (PosteOuvert poste = new PosteOuvert())
            using (Timer choix = new Timer { Interval = 100 })
            {
                // La boîte d'ouverture de fichier (celle de Mono) reçoit le nom du fichier, puis « Ouvrir », tant qu'elle
                // est montrée (un clic avant sa boucle modale est perdu).
                choix.Tick += (s, e) =>
                {
                    Form boite = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible);
                    if (boite == null)
                        return;
                    object dialogue = boite.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(boite);
                    ((ComboBox)Champ(dialogue, "fileNameComboBox")).Text = fichier;
                    ((Button)Champ(dialogue, "openSaveButton")).PerformClick();
                };
                choix.Start();
                poste.Ouvrir<Form>("Paramétrage", "Appliquer un thème...");
                PosteOuvert.Attendre(() => poste.Messages.Count == 1);
                Assert.Equal("Le fichier n'est pas un fichier de thème !", poste.Messages[0]);

                Form hote = poste.Ouvrir<Form>("Outils", "Connexion à un serveur de fichiers");
                FTPConfigurator configurateur = PosteOuvert.Controle<FTPConfigurator>(hote);
                PosteOuvert.Controle<VButton>(configurateur, "vButtonCheck").PerformClick();
                PosteOuvert.Attendre(() => poste.Messages.Count == 2);
                Assert.True(poste.Fenetre.Visible && hote.Visible);
            }
            File.Delete(fichier);
        }
    }
}
