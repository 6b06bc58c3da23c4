using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using Poste;
using RepDaemon;
using TemplateObjet;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Controles
{
    /// <summary>
    /// Le poste connecté au service lancé, sa fenêtre principale ouverte (sous Xvfb) : les écrans
    /// s'ouvrent par son menu ; les boîtes de message sont lues puis fermées.
    /// </summary>
    public class PosteOuvert : IDisposable
    {
        public readonly ServiceReplication Service = Base.ServiceDemarre();

        public readonly FenetrePrincipale Fenetre;

        /// <summary>Textes des boîtes de message fermées.</summary>
        public readonly List<string> Messages = new List<string>();

        private readonly System.Windows.Forms.Timer _Boites = new System.Windows.Forms.Timer { Interval = 100 };

        public PosteOuvert()
        {
            SGBDM.Connecter(new ProgressTraitment(LString.From("poste"), null, null), "127.0.0.1", Service.ListeningPort, "admin", "secret", Base.Reglages().Base);
            Fenetre = new FenetrePrincipale();
            Fenetre.Show();
            _Boites.Tick += (s, e) =>
            {
                foreach (Form boite in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Messages.Add((string)boite.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(boite));
                    boite.Close();
                }
            };
            _Boites.Start();
        }

        private bool _Magasins;

        /// <summary>Deux magasins, Paris (16385, PAR) et Lyon (32769, LYO), retirés à la fin.</summary>
        public void AjouterMagasins()
        {
            _Magasins = true;
            using (var ctx = Service.Contexte())
                ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin IN (16385, 32769); INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (16385, 'PAR', 'Paris'), (32769, 'LYO', 'Lyon')");
        }

        /// <summary>Fait tourner la boucle des messages jusqu'à ce que la condition soit vraie.</summary>
        public static void Attendre(Func<bool> Condition, int Millisecondes = 15000)
        {
            Stopwatch montre = Stopwatch.StartNew();
            while (!Condition())
            {
                Assert.True(montre.ElapsedMilliseconds < Millisecondes, "Attente trop longue");
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        /// <summary>Choisit l'entrée du menu par son chemin et rend la fenêtre qu'elle a ouverte.</summary>
        public T Ouvrir<T>(params string[] Chemin) where T : Form
        {
            ToolStripItemCollection items = Fenetre.Menu.Items;
            ToolStripMenuItem item = null;
            foreach (string titre in Chemin)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == titre);
                items = item.DropDownItems;
            }
            item.PerformClick();
            Application.DoEvents();
            return Application.OpenForms.OfType<T>().Last();
        }

        /// <summary>Le clic sur un bouton, même sans focus possible (PerformClick l'ignore alors).</summary>
        public static void Cliquer(Control Bouton)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Bouton, new object[] { EventArgs.Empty });
        }

        public static T Controle<T>(Control Parent, string Nom = null) where T : Control
        {
            return Tous(Parent).OfType<T>().First(c => Nom == null || c.Name == Nom);
        }

        private static IEnumerable<Control> Tous(Control Parent)
        {
            foreach (Control c in Parent.Controls)
            {
                yield return c;
                foreach (Control d in Tous(c))
                    yield return d;
            }
        }

        public void Dispose()
        {
            _Boites.Dispose();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Close();
            SGBDM.Deconnecter();
            if (_Magasins)
                using (var ctx = Service.Contexte())
                    ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin IN (16385, 32769)");
            Service.Arreter();
        }
    }
}
