using System;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using Poste;
using RepDaemon;
using RepGestionBase;
using TemplateObjet;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.PosteClient
{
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
            using (FenetrePrincipale fenetre = new FenetrePrincipale())
            {
                fenetre.Show();
                Application.DoEvents();
                Assert.True(fenetre.Visible);
                Assert.Contains(fenetre.Menu.Items.Cast<ToolStripItem>(), i => i.Text == "Fichier");
                Assert.Contains(fenetre.Controls.OfType<StatusStrip>().Single().Items.Cast<ToolStripItem>(), i => i.Text == "admin sur le service 1");
                fenetre.Close();
            }
            SGBDM.Deconnecter();
            Assert.False(SGBDM.Replicateur.Connected);
        }
    }
}
