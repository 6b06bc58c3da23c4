using System;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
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
