using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using norroZo.Core;
using Parametrage.AppAccess;
using RepCommon;
using Tests.Controles;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Parametrage
{
    /// <summary>
    /// Les appareils et prestataires (applications externes) depuis le menu du poste : la liste des
    /// accès, le choix d'une application (limité par la licence : aucune n'en a ici), la configuration
    /// d'un accès et de ses applications, le jumelage par le service central (stubs/ApiRensaren,
    /// adresse et empreinte données par GESTION_API_CENTRALE et GESTION_API_CENTRALE_EMPREINTE).
    /// </summary>
    [Collection("Base")]
    public class AppAccessTests
    {
        private static void _Acces(PosteOuvert Poste, long No, string Titre, string Applications, string Options = "")
        {
            using (var ctx = Poste.Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM app_access");
                ctx.SqlExecute("INSERT INTO app_access (no_app_access, title, apps_id, guid, no_profil, no_rep_replicateur, options) VALUES ({0}, {1}, {2}, {3}, 16384, 1, {4})",
                    No, Titre, Applications, "g-" + No, Options);
            }
        }

        private static T _Valeur<T>(PosteOuvert Poste, string Sql)
        {
            using (var ctx = Poste.Service.Contexte())
                return ctx.SqlQueryScalar<T>(Sql);
        }

        private static Form _Fenetre(string Type)
        {
            PosteOuvert.Attendre(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == Type && f.Visible));
            return Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == Type && f.Visible);
        }

        private static IEnumerable<Control> _Tous(Control Parent)
        {
            foreach (Control c in Parent.Controls)
            {
                yield return c;
                foreach (Control d in _Tous(c))
                    yield return d;
            }
        }

        private static AppManager _Gestion(PosteOuvert Poste, out global::Browse.Browse Liste, int Lignes = 1)
        {
            AppManager gestion = Poste.Ouvrir<AppManager>("Outils", "Gestion des appareils");
            global::Browse.Browse liste = PosteOuvert.Controle<global::Browse.Browse>(gestion, "bBrowse");
            PosteOuvert.Attendre(() => liste.Items.Count == Lignes);
            Liste = liste;
            return gestion;
        }

        /// <summary>La configuration de l'accès de la liste, ouverte par Paramétrer.</summary>
        private static Form _Configurer(PosteOuvert Poste)
        {
            AppManager gestion = _Gestion(Poste, out global::Browse.Browse liste);
            liste.Selected = 0;
            PosteOuvert.Cliquer(PosteOuvert.Controle<Control>(gestion, "vButtonModify"));
            return _Fenetre("AppConfig");
        }

        private static JArray _Messages()
        {
            HttpWebRequest requete = WebRequest.CreateHttp(Environment.GetEnvironmentVariable("GESTION_API_CENTRALE") + "/Messages");
            requete.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            using (WebResponse reponse = requete.GetResponse())
            using (StreamReader lecteur = new StreamReader(reponse.GetResponseStream()))
                return JArray.Parse(lecteur.ReadToEnd());
        }

        [Fact]
        public void LaListeDesAccesCreeModifieEtMetEnQuarantaine()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                Poste.Program.ChargerParametres();
                _Acces(poste, 16385, "Caisse 1", "rayonnage");
                AppManager gestion = _Gestion(poste, out global::Browse.Browse liste);
                Assert.Equal("Caisse 1", liste.Items[0].data[0].donnee);

                // Nouvel appareil : sans licence, les applications que la licence limite ne sont pas offertes.
                PosteOuvert.Cliquer(PosteOuvert.Controle<Control>(gestion, "vButtonNew"));
                Form choix = _Fenetre("AppChoice");
                PosteOuvert.Attendre(() => choix.Enabled);
                List<Control> tuiles = choix.Controls.Find("vPanelContent", true)[0].Controls.Cast<Control>().ToList();
                Func<Control, AppInfo> application = t => (AppInfo)t.GetType().GetField("AppInfo").GetValue(t);
                Assert.Equal(new[] { "compagnon", "entreebar", "invbar", "rayonnage", "sortiebar" }, tuiles.Where(t => t.Enabled).Select(t => application(t).Id).OrderBy(i => i));
                Assert.Equal(new[] { "RensarenPlus", "WebCatalog" }, tuiles.Where(t => !t.Enabled).Select(t => application(t).Id).OrderBy(i => i));
                PosteOuvert.Cliquer(tuiles.Single(t => application(t).Id == "rayonnage"));
                Form nouvelle = _Fenetre("AppConfig");
                Assert.Equal("Configuration du nouvel appareil", nouvelle.Text);
                nouvelle.Close();

                liste.Selected = 0;
                PosteOuvert.Cliquer(PosteOuvert.Controle<Control>(gestion, "vButtonModify"));
                Assert.Equal("Configuration de l'appareil «g-16385»", _Fenetre("AppConfig").Text);
                _Fenetre("AppConfig").Close();

                // Supprimer met l'accès en quarantaine, et l'en sort la seconde fois.
                liste.Selected = 0;
                PosteOuvert.Cliquer(PosteOuvert.Controle<Control>(gestion, "vButtonQuarantaine"));
                PosteOuvert.Attendre(() => _Valeur<int>(poste, "SELECT quarantaine FROM app_access") == 1);
                PosteOuvert.Attendre(() => liste.Items.Count == 1 && (string)liste.Items[0].data[2].donnee == "Suspendue");
                liste.Selected = 0;
                PosteOuvert.Cliquer(PosteOuvert.Controle<Control>(gestion, "vButtonQuarantaine"));
                PosteOuvert.Attendre(() => _Valeur<int>(poste, "SELECT quarantaine FROM app_access") == 0);
                Assert.Empty(poste.Messages);
            }
        }

        [Fact]
        public void LaConfigurationEnregistreSesReglagesEtSuspendLAcces()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                Poste.Program.ChargerParametres();
                // WebCatalog porte aussi les réglages de WebConnect : les deux applications sur un accès
                // donnent une seule fois la clé « WebConnect.Cfg ».
                _Acces(poste, 16385, "Site", "WebConnect,WebCatalog");
                Form config = _Configurer(poste);
                Assert.Equal("Configuration de l'association «g-16385»", config.Text);
                Assert.False(PosteOuvert.Controle<Control>(config, "avRechFileService").Visible);

                Button pause = PosteOuvert.Controle<Button>(config, "vButtonPause");
                PosteOuvert.Cliquer(pause);
                PosteOuvert.Attendre(() => pause.Text == "Reprendre");
                Assert.Equal(1, _Valeur<int>(poste, "SELECT suspended FROM app_access"));
                PosteOuvert.Cliquer(pause);
                PosteOuvert.Attendre(() => pause.Text == "Suspendre");
                Assert.Equal(0, _Valeur<int>(poste, "SELECT suspended FROM app_access"));

                PosteOuvert.Controle<TextBox>(config, "textBoxAssociationNom").Text = "Boutique en ligne";
                PosteOuvert.Controle<CheckBox>(config, "vCheckBoxModeTest").Checked = true;
                PosteOuvert.Cliquer(PosteOuvert.Controle<Button>(config, "vButtonTemplateOk"));
                PosteOuvert.Attendre(() => config.IsDisposed || !config.Visible);
                Assert.Equal("Boutique en ligne", _Valeur<string>(poste, "SELECT title FROM app_access WHERE test_mode = 1"));
                Dictionary<string, IAppConfig> options = JsonConvert.DeserializeObject<Dictionary<string, IAppConfig>>(_Valeur<string>(poste, "SELECT options FROM app_access"), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
                Assert.Equal(new[] { "WebCatalog.Cfg", "WebConnect.Cfg" }, options.Keys.OrderBy(k => k));
                Assert.Empty(poste.Messages);
            }
        }

        [Fact]
        public void LesPanneauxDesApplicationsLisentEtEnregistrentLeurConfiguration()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                Poste.Program.ChargerParametres();
                Dictionary<string, IAppConfig> stockees = new Dictionary<string, IAppConfig>
                {
                    { "ApiRFID.Cfg", new ApiRFIDConfig { NoMagasins = new List<long> { 81921 } } },
                    { "RensarenPlus.Cfg", new ApiRensaren.RensarenPlus.Models.RensarenPlusCfg { ThemePrimaryColor = "#FF0000", NoMagasins = new List<long> { 98305 } } },
                    { "cfg.MetaComportement", new global::norroZo.MetaCentral.MetaComportement { Magasins = new List<int> { 11 }, Prefix = "*", NoCaisse = 1, NoClassification = 1 } }
                };
                JsonSerializerSettings typees = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
                _Acces(poste, 16385, "Borne", "ApiRFID,Meta,RensarenPlus,rayonnage", JsonConvert.SerializeObject(stockees, typees));
                using (var ctx = poste.Service.Contexte())
                    ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin IN (81921, 98305); INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (81921, '11', 'Nice'), (98305, '12', 'Lille');" +
                                   "DELETE FROM caissier; INSERT INTO caissier VALUES (1, 'C1', 0); DELETE FROM classification WHERE no_classification = 1; INSERT INTO classification (no_classification, t_coderef) VALUES (1, 'CL1')");
                try
                {
                    Form config = _Configurer(poste);
                    Listes.BListView applications = PosteOuvert.Controle<Listes.BListView>(config, "browseAppInfo1");
                    Assert.Equal(4, applications.Items.Count);
                    // Chaque panneau montre ce qui est enregistré quand on le choisit.
                    for (int i = 0; i < 4; i++)
                        applications.Selected = i;
                    Control rfid = config.Controls.Find("ApiRFID", true)[0], plus = config.Controls.Find("RensarenPlus", true)[0], meta = config.Controls.Find("MetaCentral", true)[0];
                    PosteOuvert.Attendre(() => PosteOuvert.Controle<AvControl.AvMultiMag>(rfid).GetNoMagains().SequenceEqual(new long[] { 81921 }));
                    PosteOuvert.Attendre(() => PosteOuvert.Controle<AvControl.AvMultiMag>(plus).GetNoMagains().SequenceEqual(new long[] { 98305 }));
                    PosteOuvert.Attendre(() => PosteOuvert.Controle<TextBox>(meta, "vPrefix").Text == "*");
                    Assert.Equal(System.Drawing.Color.Red.ToArgb(), PosteOuvert.Controle<AvTextBox.AvCouleurs>(plus).Color.ToArgb());
                    // Les droits et paramètres du profil pour les applications web : le profil 16384 n'est pas modifiable.
                    GenericDroit droits = PosteOuvert.Controle<GenericDroit>(config);
                    AvControl.UserRightsControl arbre = PosteOuvert.Controle<AvControl.UserRightsControl>(droits);
                    PosteOuvert.Attendre(() => !arbre.Enabled);
                    Assert.Equal("^apprayonnage.*$", arbre.DroitAutorise);

                    PosteOuvert.Cliquer(PosteOuvert.Controle<Button>(config, "vButtonTemplateOk"));
                    PosteOuvert.Attendre(() => config.IsDisposed || !config.Visible);
                    Dictionary<string, IAppConfig> options = JsonConvert.DeserializeObject<Dictionary<string, IAppConfig>>(_Valeur<string>(poste, "SELECT options FROM app_access"), typees);
                    Assert.Equal(new long[] { 81921 }, ((ApiRFIDConfig)options["ApiRFID.Cfg"]).NoMagasins);
                    Assert.Equal("#FF0000", ((ApiRensaren.RensarenPlus.Models.RensarenPlusCfg)options["RensarenPlus.Cfg"]).ThemePrimaryColor);
                    global::norroZo.MetaCentral.MetaComportement comportement = (global::norroZo.MetaCentral.MetaComportement)options["cfg.MetaComportement"];
                    Assert.Equal(new[] { 11 }, comportement.Magasins);
                    Assert.Equal(1L, comportement.NoCaisse);
                    Assert.Empty(poste.Messages);
                }
                finally
                {
                    using (var ctx = poste.Service.Contexte())
                        ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin IN (81921, 98305)");
                }
            }
        }

        [Fact]
        public void UnNouvelAppareilSeJumelleParLeServiceCentral()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                Poste.Program.ChargerParametres();
                using (var ctx = poste.Service.Contexte())
                    ctx.SqlExecute("DELETE FROM app_access");
                AppManager gestion = _Gestion(poste, out global::Browse.Browse liste, 0);
                PosteOuvert.Cliquer(PosteOuvert.Controle<Control>(gestion, "vButtonNew"));
                Form choix = _Fenetre("AppChoice");
                PosteOuvert.Attendre(() => choix.Enabled);
                PosteOuvert.Cliquer(choix.Controls.Find("vPanelContent", true)[0].Controls.Cast<Control>().Single(t => ((AppInfo)t.GetType().GetField("AppInfo").GetValue(t)).Id == "compagnon"));
                Form config = _Fenetre("AppConfig");
                PosteOuvert.Controle<TextBox>(config, "textBoxAssociationNom").Text = "Tablette";
                PosteOuvert.Cliquer(PosteOuvert.Controle<Button>(config, "vButtonTemplateOk"));

                // L'accès enregistré reçoit son identifiant ; la demande de jumelage part au service central.
                Form destinataires = _Fenetre("AppChooseBindTo");
                PosteOuvert.Cliquer(PosteOuvert.Controle<Button>(destinataires, "vButtonTemplateOk"));
                PosteOuvert.Attendre(() => poste.Messages.Any(m => m.StartsWith("Votre demande de jumelage a été transmise")));
                PosteOuvert.Attendre(() => config.IsDisposed || !config.Visible);
                string guid = _Valeur<string>(poste, "SELECT guid FROM app_access WHERE title = 'Tablette' AND apps_id = 'compagnon'");
                JToken message = _Messages().Last();
                Assert.Equal(guid, (string)message["Guid"]);
                Assert.Equal("imsg://16384", (string)message["To"]);
                PosteOuvert.Attendre(() => liste.Items.Count == 1);

                // L'appareil : l'adresse du service, l'empreinte de son certificat, puis le code PIN reçu.
                AppBind jumelage = poste.Ouvrir<AppBind>("Outils", "Jumelage avec un service");
                TextBox saisie = PosteOuvert.Controle<TextBox>(jumelage, "textBoxEntry");
                Control suivant = PosteOuvert.Controle<Control>(jumelage, "vButtonNext");
                saisie.Text = new Uri(Environment.GetEnvironmentVariable("GESTION_API_CENTRALE")).Authority;
                PosteOuvert.Cliquer(suivant);
                PosteOuvert.Attendre(() => saisie.Text == Environment.GetEnvironmentVariable("GESTION_API_CENTRALE_EMPREINTE"));
                PosteOuvert.Cliquer(suivant);
                PosteOuvert.Attendre(() => saisie.Text == "" && !saisie.ReadOnly);
                saisie.Text = (string)message["Pin"];
                PosteOuvert.Cliquer(suivant);
                PosteOuvert.Attendre(() => jumelage.BindResult != null);
                Assert.Equal(guid, jumelage.BindResult.Guid);
                PosteOuvert.Attendre(() => poste.Messages.Contains("Appareil jumelé : identifiant " + guid));
            }
        }

        [Fact]
        public void UnCodePinInconnuEstRefuse()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                Poste.Program.ChargerParametres();
                AppBind jumelage = poste.Ouvrir<AppBind>("Outils", "Jumelage avec un service");
                TextBox saisie = PosteOuvert.Controle<TextBox>(jumelage, "textBoxEntry");
                Control suivant = PosteOuvert.Controle<Control>(jumelage, "vButtonNext");
                saisie.Text = "127.0.0.1:84430";
                PosteOuvert.Cliquer(suivant);
                Assert.False(saisie.ReadOnly);
                saisie.Text = new Uri(Environment.GetEnvironmentVariable("GESTION_API_CENTRALE")).Authority;
                PosteOuvert.Cliquer(suivant);
                PosteOuvert.Attendre(() => saisie.ReadOnly);
                PosteOuvert.Cliquer(suivant);
                PosteOuvert.Attendre(() => !saisie.ReadOnly);
                saisie.Text = "000000";
                PosteOuvert.Cliquer(suivant);
                PosteOuvert.Attendre(() => poste.Messages.Count > 0);
                Assert.Null(jumelage.BindResult);
                Assert.True(jumelage.Visible);
            }
        }
    }
}
