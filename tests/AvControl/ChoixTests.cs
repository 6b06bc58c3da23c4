using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AvControl;
using AvTextBox;
using NetworkLayer.Utilitaires;
using TemplateObjet.Interfaces;
using Xunit;
using ZalvarenControl;

namespace Tests.Controles
{
    /// <summary>
    /// Les fenêtres de choix ouvertes depuis le menu du poste (boutons d'un énuméré, magasins d'un
    /// transfert) et l'arbre de catégories.
    /// </summary>
    [Collection("Base")]
    public class ChoixTests
    {
        [Fact]
        public void LesBoutonsRendentLeChoixEtLeTransfertDeuxMagasinsExistants()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                poste.AjouterMagasins();
                VMultiButton choix = poste.Ouvrir<VMultiButton>("Outils", "Type de serveur de fichiers");
                int fermetures = 0;
                choix.FormClosed += (s, e) => fermetures++;
                Assert.Equal(new[] { "FTP Passif", "FTP Actif", "SFTP", "IMAP", "Google sheets" }, choix.Controls.OfType<VButton>().Select(b => b.Text));
                choix.Controls.OfType<VButton>().Single(b => b.Text == "SFTP").PerformClick();
                Assert.Equal(FtpClient.TypeServeur.SFTP, choix.Selected);
                Assert.Equal(DialogResult.OK, choix.DialogResult);
                Assert.Equal(1, fermetures);
                // Le poste dit le choix.
                PosteOuvert.Attendre(() => poste.Messages.Contains("Type de serveur choisi : SFTP"));

                VMagTransfertChooser transfert = poste.Ouvrir<VMagTransfertChooser>("Outils", "Magasins d'un transfert");
                PosteOuvert.Controle<AvRechFile>(transfert, "avRechFileMagE").Text = "par";
                PosteOuvert.Controle<AvRechFile>(transfert, "avRechFileMagR").Text = "NCY";
                ((Button)transfert.AcceptButton).PerformClick();
                Assert.True(transfert.Visible);
                Assert.Equal(DialogResult.Cancel, transfert.DialogResult);
                PosteOuvert.Controle<AvRechFile>(transfert, "avRechFileMagR").Text = "LYO";
                ((Button)transfert.AcceptButton).PerformClick();
                Assert.Equal(DialogResult.OK, transfert.DialogResult);
                Assert.Equal(16385, transfert.SelectedEmetteur);
                Assert.Equal(32769, transfert.SelectedRecepteur);
                PosteOuvert.Attendre(() => poste.Messages.Contains("Transfert du magasin n°16385 vers le magasin n°32769"));
            }
        }

        private class Element : ICategorizableItem
        {
            public string Titre { get; set; }
            public bool IsEditable => true;
            public string Image => "";
            public string Id { get; set; }
            public string CategoryPath { get; set; }
        }

        [Fact]
        public void LArbreDeCategoriesSeConstruitSeCherchePuisEnregistreLesChemins()
        {
            CategoryPath racine = CategoryPath.CreateDirectory("Stock", "");
            CategoryPath outils = CategoryPath.CreateDirectory("Outils", "");
            Element pince = new Element { Titre = "Pince", Id = "12" }, cle = new Element { Titre = "Clé", Id = "7" }, aiguille = new Element { Titre = "Aiguille", Id = "3" };
            racine.AddChild(CategoryPath.CreateItem(aiguille, true));
            racine.AddChild(outils);
            outils.AddChild(CategoryPath.CreateItem(pince, true));
            outils.AddChild(CategoryPath.CreateItem(cle, false));

            Assert.Equal(new ICategorizableItem[] { cle, pince, aiguille }, racine.GetAllItems());
            Assert.Same(outils, racine.SearchDirectory("Outils"));
            Assert.Null(racine.SearchEntry("Outils"));
            Assert.Equal("Stock/Outils/12", racine.SearchRecursiveEntryById("12").CompleteId);
            Assert.False(racine.SearchRecursiveEntryById("7").IsEnabled);

            racine.SaveChanges();
            Assert.Equal("Stock/Outils/", pince.CategoryPath);
            Assert.Equal("Stock/", aiguille.CategoryPath);
        }
    }
}
