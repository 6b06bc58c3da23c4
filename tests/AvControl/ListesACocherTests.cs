using System;
using System.Linq;
using System.Windows.Forms;
using AvControl;
using IOLicence;
using Listes;
using PlugIns;
using Tests.PosteClient;
using Xunit;
using ZalvarenControl;

namespace Tests.Controles
{
    /// <summary>
    /// Les listes à cocher ouvertes depuis le menu du poste : ordonnée (ControlList2), d'un
    /// énuméré (ControlListSansOrdre) et des entrées des greffons (ControlList).
    /// </summary>
    [Collection("Base")]
    public class ListesACocherTests
    {
        [Fact]
        public void LesListesSeCochentSeLisentEtSOrdonnent()
        {
            PluginManager.DefaultManager.Charger(typeof(PluginEssai).Assembly);
            using (PosteOuvert poste = new PosteOuvert())
            {
                poste.AjouterMagasins();

                ControlList2 priorite = PosteOuvert.Controle<ControlList2>(poste.Ouvrir<Form>("Outils", "Priorité des magasins"));
                Assert.Equal("-LYO|Lyon\n-PAR|Paris\n", priorite.Value);
                int changements = 0;
                priorite.CheckChanged += (s, e) => changements++;
                BListView lignes = PosteOuvert.Controle<BListView>(priorite, "bListView1");
                lignes.Selected = 1;
                PosteOuvert.Cliquer(PosteOuvert.Controle<BoutonSansFocus>(priorite, "vButtonPrioMagE_Up"));
                Assert.Equal("-PAR|Paris\n-LYO|Lyon\n", priorite.Value);
                Assert.Equal(1, changements);
                priorite.Value = "+A|b\n-C|%%Cle\n";
                Assert.Equal(new object[] { "A|b" }, priorite.RawValue.Cast<object>());
                Assert.Equal("", lignes.Items[1].data[0].donnee);

                ControlListSansOrdre droits = PosteOuvert.Controle<ControlListSansOrdre>(poste.Ouvrir<Form>("Outils", "Choix de droits"));
                droits.Value = "RC_ESPECES\nMODIF_REMISE\n";
                Assert.Equal("MODIF_REMISE\nRC_ESPECES\n", droits.Value);
                Assert.Equal(new object[] { CSTRights.MODIF_REMISE, CSTRights.RC_ESPECES }, droits.RawValue.Cast<object>());

                ControlList menu = PosteOuvert.Controle<ControlList>(poste.Ouvrir<Form>("Outils", "Composition du menu des greffons"));
                int coches = 0;
                menu.CheckChanged += (s, e) => coches++;
                menu.Value = "Essai|AvForm.VForm\n";
                Assert.Equal("Essai|AvForm.VForm\n", menu.Value);
                BListView entrees = PosteOuvert.Controle<BListView>(menu);
                Assert.Equal(new[] { "Fenêtre B", "Fenêtre A" }, entrees.Items.Cast<BListViewItem>().Select(l => (string)l.data[0].donnee));
                entrees.Selected = 1;
                PosteOuvert.Cliquer(PosteOuvert.Controle<BoutonSansFocus>(menu));
                Assert.Equal(new[] { "Fenêtre A", "Fenêtre B" }, entrees.Items.Cast<BListViewItem>().Select(l => (string)l.data[0].donnee));
                Assert.Equal(1, coches);
            }
        }
    }
}
