using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AvControl;
using Listes;
using Poste;
using RepGestionBase;
using RepGestionBase.Utilitaires;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Controles
{
    /// <summary>
    /// Une liste chargée par une requête en direct au service, depuis le menu du poste ; et
    /// l'annulation d'un chargement en cours.
    /// </summary>
    [Collection("Base")]
    public class RequeteEnDirectTests
    {
        [Fact]
        public void LeStockArriveDuServiceDansLaListe()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                using (var ctx = poste.Service.Contexte())
                    ctx.SqlExecute("DELETE FROM article WHERE no_magasin = 11; INSERT INTO article (no_article, no_magasin, stock) VALUES (11, 11, 3), (12, 11, 4)");
                try
                {
                    FenetreStockEnDirect fenetre = poste.Ouvrir<FenetreStockEnDirect>("Outils", "Stock en direct");
                    fenetre.Magasin.Text = "11";
                    fenetre.Article.Text = "12";
                    fenetre.Controls.OfType<Panel>().Single().Controls.OfType<Button>().First().PerformClick();
                    PosteOuvert.Attendre(() => fenetre.Liste.Liste != null);
                    Assert.Single(fenetre.Liste.Liste);
                    Assert.Equal("12", fenetre.Liste.Liste[0].Valeurs[0]);
                    Assert.StartsWith("12 | ", (string)fenetre.Liste.Items[0].data[0].donnee);
                }
                finally
                {
                    using (var ctx = poste.Service.Contexte())
                        ctx.SqlExecute("DELETE FROM article WHERE no_magasin = 11");
                }
            }
        }

        /// <summary>Une liste dont la requête attend d'être annulée.</summary>
        private class ListeLente : BrowseMemLiveQuery<FenetreStockEnDirect.LigneStock, string>
        {
            public volatile bool Commencee, Finie;

            protected override void FormatQuery(ContexteMetier ContexteMetier, LiveQuery Query, string Args)
            {
                Commencee = true;
                try
                {
                    ContexteMetier.ProgressTraitment.CancelableSleep(20000);
                }
                finally
                {
                    Finie = true;
                }
            }

            protected override void FillData(List<string[]> Results, ref FenetreStockEnDirect.LigneStock[] DataRow)
            {
            }
        }

        [Fact]
        public void CancelReloadArreteLeChargementEnCours()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                ListeLente liste = new ListeLente { Dock = DockStyle.Fill };
                poste.Fenetre.Controls.Add(liste);
                liste.Reload("x");
                PosteOuvert.Attendre(() => liste.Commencee);
                Stopwatch montre = Stopwatch.StartNew();
                liste.CancelReload();
                PosteOuvert.Attendre(() => liste.Finie && liste.Liste != null);
                Assert.True(montre.ElapsedMilliseconds < 5000);
                Assert.Empty(liste.Liste);
                Thread.Sleep(300);
                Application.DoEvents();
                Assert.Empty(poste.Messages);
            }
        }
    }
}
