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

        private static AppManager _Gestion(PosteOuvert Poste, out global::Browse.Browse Liste)
        {
            AppManager gestion = Poste.Ouvrir<AppManager>("Outils", "Gestion des appareils");
            global::Browse.Browse liste = PosteOuvert.Controle<global::Browse.Browse>(gestion, "bBrowse");
            PosteOuvert.Attendre(() => liste.Items.Count == 1);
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
            }
        }

        [Fact]
        public void LaConfigurationEnregistreSesReglagesEtSuspendLAcces()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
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
    }
}
