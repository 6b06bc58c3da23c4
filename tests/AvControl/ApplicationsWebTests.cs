using System.Linq;
using System.Web;
using System.Windows.Forms;
using AvControl;
using BaseSetup;
using ExtractionWindow;
using Mouvements;
using RepClient.Utilitaires;
using RepDaemon.WebService2.ConnecteurWebFrom;
using SaisieCodeBarres.Communication;
using Tests.RepGestionBase;
using WebView;
using Xunit;

namespace Tests.Controles
{
    /// <summary>
    /// Une application web ouverte depuis le menu du poste : les messages et navigations de sa page
    /// (jouée par le remplaçant de WebView) ouvrent les fenêtres hôtes, dont la réponse revient à la page.
    /// </summary>
    [Collection("Base")]
    public class ApplicationsWebTests
    {
        [Fact]
        public void LaPageOuvreLesFenetresHotesEtRecoitLeurReponse()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                using (var ctx = poste.Service.Contexte())
                    ctx.SqlExecute("DELETE FROM societe WHERE no_societe = 900001; DELETE FROM entmvt WHERE no_entmvt = 900001; " +
                                   "INSERT INTO societe (no_societe, nom, ville) VALUES (900001, 'Rensaren', 'Paris'); INSERT INTO entmvt (no_entmvt) VALUES (900001)");
                try
                {
                    WebAppShowroom application = poste.Ouvrir<WebAppShowroom>("Outils", "Applications web", "Vitrine");
                    WebUser page = PosteOuvert.Controle<WebUser>(application);
                    Assert.Equal(WebUser.Serveur + "showroom/", page.Adresse);

                    page.PosterMessage("{\"Action\":\"filtre\",\"ActionRef\":[\"f\",\"ancien\"]}");
                    FiltersWindowWeb filtre = Application.OpenForms.OfType<FiltersWindowWeb>().Single();
                    Assert.Equal("ancien", filtre.Filtre.Text);
                    filtre.Filtre.Text = "nouveau";
                    ((Button)filtre.AcceptButton).PerformClick();
                    DataCommandeUI reponse = DataCommandeUI.LoadFromJSON(page.MessagesEnvoyes.Last());
                    Assert.Equal("filtre", reponse.Action);
                    Assert.Equal(new[] { "f", "nouveau" }, reponse.ActionRef);

                    // une commande illisible est annulée aussi : la page reste chargée
                    page.Naviguer("http://127.0.0.1/showroom/?ta=" + HttpUtility.UrlEncode("pas du json"));
                    Assert.Equal(WebUser.Serveur + "showroom/", page.Adresse);

                    page.Naviguer("http://127.0.0.1/showroom/?ta=" + HttpUtility.UrlEncode("{\"Action\":\"entmvt\",\"ActionRef\":[\"900001\"]}"));
                    Assert.Equal(WebUser.Serveur + "showroom/", page.Adresse);
                    ListeMouvements mouvements = Application.OpenForms.OfType<ListeMouvements>().Single();
                    Assert.Equal("900001", mouvements.Liste.Items[0].data[0].donnee);
                    ((Button)mouvements.Controls.OfType<Panel>().Single().Controls[0]).PerformClick();
                    Assert.Equal("datacommandeui null", page.MessagesEnvoyes.Last());
                    Assert.Equal(1, page.Rechargements);

                    page.PosterMessage("{\"Action\":\"opn\",\"ActionRef\":[\"3700123\"]}");
                    ReceptionDonnee reception = Application.OpenForms.OfType<ReceptionDonnee>().Single();
                    Assert.Equal(new object[] { "3700123" }, reception.Donnees.Items.Cast<object>());
                    reception.Controls.OfType<Panel>().Single().Controls.OfType<Button>().First().PerformClick();
                    Assert.Equal("refresh", DataCommandeUI.LoadFromJSON(page.MessagesEnvoyes.Last()).Action);

                    page.PosterMessage("{\"Action\":\"societe\",\"ActionRef\":[\"900001\"]}");
                    FicheParametres societe = Application.OpenForms.OfType<FicheParametres>().Single();
                    TextBox nom = PosteOuvert.Controle<TextBox>(societe, "nom");
                    Assert.Equal("Rensaren", nom.Text);
                    nom.Text = "Rensaren SA";
                    ((Button)societe.AcceptButton).PerformClick();
                    PosteOuvert.Attendre(() => page.Rechargements == 2);
                    using (var ctx = poste.Service.Contexte())
                        Assert.Equal("Rensaren SA", ctx.SqlGet<string>("SELECT nom FROM societe WHERE no_societe = 900001"));

                    page.PosterMessage("{\"Action\":\"mail\",\"ActionRef\":[]}");
                    FicheParametres courrier = Application.OpenForms.OfType<FicheParametres>().Single();
                    PosteOuvert.Controle<TextBox>(courrier, "hote").Text = "smtp.exemple.fr";
                    ((Button)courrier.AcceptButton).PerformClick();
                    PosteOuvert.Attendre(() => page.Rechargements == 3);
                    using (var ctx = poste.Service.Contexte())
                        Assert.Equal("smtp.exemple.fr", RepRemoteConfig.LoadFromXML(ctx.SqlGet<string>("SELECT repconf FROM rep_replicateur WHERE no_rep_replicateur = 1")).SmtpHost);
                }
                finally
                {
                    using (var ctx = poste.Service.Contexte())
                        ctx.SqlExecute("DELETE FROM societe WHERE no_societe = 900001; DELETE FROM entmvt WHERE no_entmvt = 900001; UPDATE rep_replicateur SET repconf = '<RepRemoteConfig/>' WHERE no_rep_replicateur = 1");
                }
            }
        }
    }
}
