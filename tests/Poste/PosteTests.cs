using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using norroZo.Parametre;
using PlugIns;
using Poste;
using RepDaemon;
using RepGestionBase;
using TemplateObjet;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.PosteClient
{
    /// <summary>
    /// Un greffon d'essai et ses deux entrées de menu (des fenêtres vides).
    /// </summary>
    public class PluginEssai : Plugin
    {
        protected override string GetName() => "Essai";

        protected override PluginEntry[] GetEntries() => new PluginEntry[]
        {
            new PluginMenuEntry("Fenêtre A", null, typeof(Form)),
            new PluginMenuEntry("Fenêtre B", null, typeof(VForm))
        };
    }

    /// <summary>
    /// Le poste se connecte au service lancé et ouvre sa fenêtre principale (sous Xvfb).
    /// </summary>
    [Collection("Base")]
    public class PosteTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        [Fact]
        public void LePosteSeConnecteEtOuvreSaFenetrePrincipale()
        {
            ProgressTraitment tt = new ProgressTraitment(LString.From("poste"), null, null);
            Assert.Throws<UnauthorizedAccessException>(() => SGBDM.Connecter(tt, "127.0.0.1", _Service.ListeningPort, "admin", "faux", Base.Reglages().Base));
            SGBDM.Connecter(tt, "127.0.0.1", _Service.ListeningPort, "admin", "secret", Base.Reglages().Base);
            PluginManager.DefaultManager.Charger(AppDomain.CurrentDomain.BaseDirectory);
            using (FenetrePrincipale fenetre = new FenetrePrincipale())
            {
                fenetre.Show();
                Application.DoEvents();
                Assert.True(fenetre.Visible);
                ToolStripMenuItem[] menus = fenetre.Menu.Items.Cast<ToolStripMenuItem>().ToArray();
                Assert.Equal(new[] { "Fichier", "Greffons", "Outils", "Paramétrage" }, menus.Select(m => m.Text));
                // Sans licence installée, les entrées des greffons sont listées mais inactives.
                ToolStripItem[] greffons = menus[1].DropDownItems.Cast<ToolStripItem>().ToArray();
                Assert.Contains(greffons, i => i.Text == "Fenêtre A" && !i.Enabled);
                Assert.Contains(menus[2].DropDownItems.Cast<ToolStripItem>(), i => i.Text == "Droits des profils");
                Assert.Contains(fenetre.Controls.OfType<StatusStrip>().Single().Items.Cast<ToolStripItem>(), i => i.Text == "admin sur le service 1");
                fenetre.Close();
            }
            SGBDM.Deconnecter();
            Assert.False(SGBDM.Replicateur.Connected);
        }

        [Fact]
        public void LePosteEcritSesAuditsDansSonDossier()
        {
            string ancien = MetierParametre.FichierLocal;
            logger.ULogSystem systeme = logger.ULogSystem.Courant;
            string dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            MetierParametre.FichierLocal = Path.Combine(dossier, "parametres.xml");
            // Une fois la fenêtre principale ouverte : un audit NF525, puis la fermeture.
            FenetrePrincipale[] avant = Application.OpenForms.OfType<FenetrePrincipale>().ToArray();
            System.Windows.Forms.Timer minuteur = new System.Windows.Forms.Timer { Interval = 100 };
            minuteur.Tick += (s, e) =>
            {
                FenetrePrincipale fenetre = Application.OpenForms.OfType<FenetrePrincipale>().Except(avant).FirstOrDefault();
                if (fenetre == null)
                    return;
                minuteur.Stop();
                logger.ULog.AppLog.NF525.Audit320_Abandonvente("vente 1");
                fenetre.Close();
            };
            minuteur.Start();
            try
            {
                Assert.Equal(0, Poste.Program.Main(new[] { "--port", _Service.ListeningPort.ToString(), "--base", Base.Reglages().Base, "--utilisateur", "admin", "--motdepasse", "secret" }));
                Assert.Contains("Abandonvente", File.ReadAllText(Directory.GetFiles(Path.Combine(dossier, "audit-nf525"), "*.log", SearchOption.AllDirectories).Single()));
            }
            finally
            {
                minuteur.Dispose();
                MetierParametre.FichierLocal = ancien;
                logger.ULogSystem.Courant = systeme;
                Directory.Delete(dossier, true);
            }
        }

        [Fact]
        public void UneEntreeDeGreffonOuvreSaFenetre()
        {
            PluginMenuEntry entree = new PluginEssai().OfType<PluginMenuEntry>().Last();
            Assert.Equal("Essai|AvForm.VForm", entree.Name);
            using (Form proprietaire = new Form())
            {
                proprietaire.Show();
                Form fenetre = entree.Executer(proprietaire);
                Assert.IsType<VForm>(fenetre);
                Assert.Same(proprietaire, fenetre.Owner);
                Assert.False(proprietaire.Enabled);
                fenetre.Close();
                Assert.True(proprietaire.Enabled);
            }
        }
    }
}
