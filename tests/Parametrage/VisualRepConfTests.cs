using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using Listes;
using LoadResources;
using Parametrage.Replication;
using RepClient.Utilitaires.ExpSchema;
using RepCommon.Constantes;
using RepDaemon;
using Rensaren.Configuration;
using TemplateObjet;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Parametrage
{
    /// <summary>
    /// Répond aux fenêtres modales que les écrans ouvrent (boîtes de message, choix de l'import) pendant un test.
    /// </summary>
    internal class Reponses : IDisposable
    {
        private readonly Timer _Minuterie = new Timer { Interval = 50 };

        public readonly List<string> Messages = new List<string>();

        public DialogResult Reponse = DialogResult.Yes;

        public string FichierImport;

        public Reponses()
        {
            _Minuterie.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.GetType().Name.Contains("MessageBox") && f.Visible)
                    {
                        Messages.Add(f.Text);
                        f.DialogResult = Reponse;
                    }
                    else if (f is ConfigImportSchemaRep import && f.Visible && FichierImport != null)
                    {
                        import.Path = FichierImport;
                        FichierImport = null;
                        ((Button)import.Controls.Find("vOk", true).Single()).PerformClick();
                    }
                }
            };
            _Minuterie.Start();
        }

        public void Dispose()
        {
            _Minuterie.Dispose();
        }
    }

    /// <summary>
    /// La console de réplication ouverte de la fenêtre principale (sous Xvfb, service lancé en tête de réseau).
    /// </summary>
    [Collection("Base")]
    public class VisualRepConfTests : IDisposable
    {
        private readonly ServiceReplication _Service;

        public VisualRepConfTests()
        {
            Reglages reglages = Base.Reglages();
            reglages.TeteDeReseau = true;
            _Service = Program.Creer(reglages);
            using (var ctx = _Service.Contexte())
            {
                ctx.SqlExecute("INSERT INTO profil (no_profil, utilisateur, password) VALUES (16384, 'admin', 'secret') ON CONFLICT (no_profil) DO UPDATE SET utilisateur = 'admin', password = 'secret'");
                ctx.SqlExecute("DELETE FROM rep_replicateur");
                ctx.SqlExecute("DELETE FROM rep_token");
                ctx.SqlExecute("INSERT INTO societe (no_societe, nom) VALUES (16385, 'Société') ON CONFLICT DO NOTHING");
                ctx.SqlExecute("INSERT INTO magasin (no_magasin, code_magasin, libelle, no_societe) VALUES (16385, '7', 'Centre', 16385) ON CONFLICT (no_magasin) DO UPDATE SET code_magasin = '7', libelle = 'Centre', no_societe = 16385");
                ctx.SqlExecute("INSERT INTO rep_replicateur (no_rep_replicateur, repconf, complete_name, no_magasin) VALUES (1, '<RepRemoteConfig/>', 'central', 16385)");
                ctx.SqlExecute("INSERT INTO rep_replicateur (no_rep_replicateur, repconf, complete_name, url, port, no_replicateur_maitre, no_magasin) VALUES (16385, '<RepRemoteConfig/>', 'entrepôt', 'rep2.local', 7011, 1, 16385)");
                ctx.SqlExecute("INSERT INTO rep_token (no_rep_token, no_rep_replicateur, type) VALUES (16385, 16385, 2), (32769, 16385, 2)");
            }
            _Service.Demarrer();
            using (var ctx = _Service.Contexte())
                ctx.SqlExecute("UPDATE rep_replicateur SET url = '127.0.0.1', port = {0} WHERE no_rep_replicateur = 1", _Service.ListeningPort);
            SGBDM.Connecter(new ProgressTraitment(LString.From("console"), null, null), "127.0.0.1", _Service.ListeningPort, "admin", "secret", Base.Reglages().Base);
        }

        public void Dispose()
        {
            SGBDM.Deconnecter();
            using (var ctx = _Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM rep_replicateur WHERE no_rep_replicateur <> 1");
                ctx.SqlExecute("DELETE FROM rep_token");
                ctx.SqlExecute("UPDATE rep_replicateur SET no_magasin = NULL, url = NULL, port = NULL, complete_name = ''");
                ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin = 16385");
                ctx.SqlExecute("DELETE FROM societe WHERE no_societe = 16385");
            }
            _Service.Arreter();
        }

        /// <summary>
        /// Ouvre la console de la fenêtre principale et attend ses deux services (et l'état en direct du service central si demandé).
        /// </summary>
        private static VisualRepConf Ouvrir(Poste.FenetrePrincipale Principale, bool EnLigne = false)
        {
            Principale.Show();
            PortsTests.Menu(Principale, "Console de réplication").PerformClick();
            VisualRepConf console = Application.OpenForms.OfType<VisualRepConf>().Single(c => c.Owner == Principale);
            RepBrowseMem liste = Liste(console);
            ThemesTests.Attendre(() => liste.Items.Count == 2 && (!EnLigne || Cellule(liste, "central", 4) == "En ligne"));
            return console;
        }

        internal static RepBrowseMem Liste(Form Console)
        {
            return (RepBrowseMem)Console.Controls.Find("repBrowseMem1", true).Single();
        }

        private static string Cellule(BListView Liste, string Service, int Colonne)
        {
            BListViewItem ligne = Liste.Items.Cast<BListViewItem>().FirstOrDefault(l => Convert.ToString(l.data[5].Donnee) == Service);
            return ligne == null ? null : Convert.ToString(ligne.data[Colonne].Donnee);
        }

        private static void Choisir(RepBrowseMem Liste, string Service)
        {
            Liste.Selected = Liste.Items.Cast<BListViewItem>().ToList().FindIndex(l => Convert.ToString(l.data[5].Donnee) == Service);
        }

        private static void Cliquer(Form Console, string Bouton)
        {
            ((Button)Console.Controls.Find(Bouton, true).Single()).PerformClick();
        }

        private T Valeur<T>(string Sql)
        {
            using (var ctx = _Service.Contexte())
                return ctx.SqlQueryScalar<T>(Sql);
        }

        [Fact]
        public void LaConsoleListeLesServicesEnDirect()
        {
            using (Poste.FenetrePrincipale principale = new Poste.FenetrePrincipale())
            {
                VisualRepConf console = Ouvrir(principale, true);
                RepBrowseMem liste = Liste(console);
                // Le nom complet du service est celui de sa ligne ; le service sans état reçu est déconnecté.
                Assert.Equal("central", Cellule(liste, "entrepôt", 8));
                Assert.Equal("Déconnecté", Cellule(liste, "entrepôt", 4));
                Assert.Equal(new object[] { "7", "Centre" }, (object[])liste.Items.Cast<BListViewItem>().Single(l => Convert.ToString(l.data[5].Donnee) == "entrepôt").data[9].Donnee);
                // Le service central, sans maître, n'a pas de superviseur : pas de ligne fantôme.
                Assert.Equal("", Cellule(liste, "central", 8));
                Assert.Equal(2, liste.Items.Count);
                console.Close();
            }
        }

        [Fact]
        public void SansLicenceAucunServiceNeSeCreeEtUnServiceAJetonsNeSeSupprimePas()
        {
            using (Reponses reponses = new Reponses())
            using (Poste.FenetrePrincipale principale = new Poste.FenetrePrincipale())
            {
                VisualRepConf console = Ouvrir(principale);
                RepBrowseMem liste = Liste(console);
                Cliquer(console, "vButtonCreate");
                Assert.Contains("Impossible de créer de nouvelles configurations", reponses.Messages);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Name == "FenetreFiche");

                // Modifier ouvre la fiche du service, nommée par son type.
                Choisir(liste, "entrepôt");
                Cliquer(console, "vButtonTemplate5");
                Form fiche = Application.OpenForms.Cast<Form>().Single(f => f.Name == "FenetreFiche");
                Assert.Equal("rep2.local", fiche.Controls.Find("vTextBox1", true).Single().Text);
                fiche.Close();

                // Un service qui a des jetons ne se supprime pas ; ses jetons invalidés, il se supprime.
                Choisir(liste, "entrepôt");
                Cliquer(console, "vButtonTemplate6");
                Assert.Equal(1L, Valeur<long>("SELECT count(*) FROM rep_replicateur WHERE no_rep_replicateur = 16385"));
                Cliquer(console, "vButtonTokenPlanner");
                TokenPlanner jetons = Application.OpenForms.OfType<TokenPlanner>().Single();
                ComboBox de = (ComboBox)jetons.Controls.Find("vComboDe", true).Single();
                ThemesTests.Attendre(() => de.Items.Count == 2);
                de.SelectedItem = de.Items.Cast<Tuple<string, object>>().Single(s => (string)s.Item2 == "16385");
                ((NumericUpDown)jetons.Controls.Find("vNombre", true).Single()).Value = 2;
                Cliquer(jetons, "vInvalider");
                ThemesTests.Attendre(() => Valeur<long>("SELECT count(*) FROM rep_token") == 0);
                jetons.Close();
                ThemesTests.Attendre(() => Cellule(liste, "entrepôt", 4) != null && console.Enabled);
                Choisir(liste, "entrepôt");
                Cliquer(console, "vButtonTemplate6");
                ThemesTests.Attendre(() => Valeur<long>("SELECT count(*) FROM rep_replicateur WHERE no_rep_replicateur = 16385") == 0);
                console.Close();
            }
        }

        [Fact]
        public void LesActionsDeLaConsoleChangentLEtatDesServices()
        {
            using (Reponses reponses = new Reponses())
            using (Poste.FenetrePrincipale principale = new Poste.FenetrePrincipale())
            {
                VisualRepConf console = Ouvrir(principale);
                RepBrowseMem liste = Liste(console);
                Func<int> action = () => Valeur<int>("SELECT action FROM rep_replicateur WHERE no_rep_replicateur = 16385");
                Action<string> agir = bouton =>
                {
                    ThemesTests.Attendre(() => console.Enabled, () => "console inactive avant " + bouton);
                    Choisir(liste, "entrepôt");
                    Cliquer(console, bouton);
                };

                agir("vButtonBlock");
                ThemesTests.Attendre(() => (action() & (int)RepActions.ArretTotal) != 0, () => "block " + action() + " grp=" + console.Controls.Find("vGroupBoxControl", true).Single().Enabled + " btn=" + console.Controls.Find("vButtonBlock", true).Single().Enabled + " sel=" + liste.Selected + " msgs=" + string.Join("|", reponses.Messages));
                agir("vButtonAuthorize");
                ThemesTests.Attendre(() => (action() & (int)RepActions.ArretTotal) == 0, () => "auth " + action() + " grp=" + console.Controls.Find("vGroupBoxControl", true).Single().Enabled + " btn=" + console.Controls.Find("vButtonAuthorize", true).Single().Enabled + " sel=" + liste.Selected + " act=" + ((RepBrowseMemData)liste.SelectedItem?.Tag)?.Actions);

                agir("vButtonResync");
                ResyncPlanner planification = Application.OpenForms.OfType<ResyncPlanner>().Single();
                DateTime date = new DateTime(2030, 1, 2, 3, 4, 0);
                planification.DateChoosed = date;
                Cliquer(planification, "vOk");
                ThemesTests.Attendre(() => (action() & (int)RepActions.NeedResync) != 0);
                Assert.Equal(date.ToUniversalTime(), Valeur<DateTime>("SELECT synchro_a_faire FROM rep_replicateur WHERE no_rep_replicateur = 16385"));

                agir("vButtonRepair");
                ThemesTests.Attendre(() => (action() & (int)RepActions.NeedRepair) != 0);

                agir("vButtonClose");
                ThemesTests.Attendre(() => Valeur<int>("SELECT quarantaine FROM rep_replicateur WHERE no_rep_replicateur = 16385") == 1);
                ThemesTests.Attendre(() => Cellule(liste, "entrepôt", 0) == "Désactivé!");
                agir("vButtonOpen");
                ThemesTests.Attendre(() => Valeur<int>("SELECT quarantaine FROM rep_replicateur WHERE no_rep_replicateur = 16385") == 0);
                console.Close();
            }
        }

        [Fact]
        public void LeSchemaSExporteEtSeReimporte()
        {
            string fichier = Path.GetTempFileName();
            using (Reponses reponses = new Reponses())
            using (Poste.FenetrePrincipale principale = new Poste.FenetrePrincipale())
            {
                VisualRepConf console = Ouvrir(principale);
                ExportSchema schema = console.CalculExport(new ProgressTraitment("export"));
                Assert.Equal(new[] { "central", "entrepôt" }, schema.Services.Select(s => s.CompleteName).OrderBy(n => n));
                Assert.Equal(2, schema.Services.Single(s => s.CompleteName == "entrepôt").NbJetons[IOLicence.TokenKind.Rensaren]);
                schema.SaveToXmlFile(fichier);

                using (var ctx = _Service.Contexte())
                {
                    ctx.SqlExecute("UPDATE rep_replicateur SET complete_name = 'autre', port = 1 WHERE no_rep_replicateur = 16385");
                    ctx.SqlExecute("DELETE FROM rep_token");
                }
                reponses.FichierImport = fichier;
                Cliquer(console, "vButtonImport");
                ThemesTests.Attendre(() => Valeur<string>("SELECT complete_name FROM rep_replicateur WHERE no_rep_replicateur = 16385") == "entrepôt");
                Assert.Equal(7011, Valeur<int>("SELECT port FROM rep_replicateur WHERE no_rep_replicateur = 16385"));
                // Les jetons s'écrivent après la fiche du service.
                ThemesTests.Attendre(() => Valeur<long>("SELECT count(*) FROM rep_token WHERE no_rep_replicateur = 16385 AND type = 2") == 2);
                console.Close();
            }
            File.Delete(fichier);
        }
    }
}
