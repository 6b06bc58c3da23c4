using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Listes;
using Xunit;

namespace Tests.IHM
{
    /// <summary>
    /// Une liste à boutons : lignes à cases à cocher et en arbre, tri par l'entête, sélection (sous Xvfb).
    /// </summary>
    [Collection("Base")]
    public class ListesTests
    {
        private static void Appeler(Control Controle, string Methode, EventArgs Args)
        {
            Controle.GetType().GetMethod(Methode, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { Args.GetType() }, null).Invoke(Controle, new object[] { Args });
        }

        [Fact]
        public void UneListeCocheTrieEtSelectionne()
        {
            ListeAvecBouton liste = new ListeAvecBouton { Width = 400, Height = 300 };
            BColumnHeader coche = new BColumnHeader { Text = "", Width = 30, CheckBox = true };
            BColumnHeader nom = new BColumnHeader { Text = "Nom", Width = 200 };
            liste.Columns.AddRange(new[] { coche, nom });
            liste.TreeColumn = nom;
            Form fenetre = new Form();
            fenetre.Controls.Add(liste);
            fenetre.Show();

            BListViewItem rayon = new BListViewItem(new BListViewModule(false) { Check = CheckState.Unchecked }, new BListViewModule("Rayon"));
            liste.Items.AddTree(rayon, null, true);
            foreach (string n in new[] { "pull", "bonnet", "écharpe" })
                liste.Items.AddTree(new BListViewItem(new BListViewModule(false) { Check = CheckState.Unchecked }, new BListViewModule(n)), rayon, true);
            Assert.Equal(4, liste.Items.Count);

            Appeler(nom.Control.Controls[0], "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { "Rayon", "bonnet", "écharpe", "pull" }, Enumerable.Range(0, 4).Select(i => liste.Items[i].data[1].donnee.ToString()));

            EventArgsCheckBox coches = null;
            liste.EvCheckBoxChange += (s, e) => coches = e;
            int y = liste.TailleHeader + liste.Tailleligne + liste.Tailleligne / 2;
            Appeler(liste, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, coche.MargeColumn.Left + 6, y, 0));
            Assert.NotNull(coches);
            Assert.Equal(CheckState.Checked, liste.Items[1].data[0].Check);
            Assert.Equal(1, liste.Selected);
            Assert.True(liste.SelectValide());
            fenetre.Close();
        }

        private class Magasin
        {
            public string Nom = "";

            public override string ToString() => Nom;
        }

        [Fact]
        public void UneListeEnMemoireSeChargeHorsDuFilDeLInterface()
        {
            BrowseMem<Magasin> liste = new BrowseMem<Magasin> { Width = 300, Height = 200 };
            liste.Columns.AddRange(new[] { new BColumnHeader { Text = "Magasin", Width = 200 } });
            Form fenetre = new Form();
            fenetre.Controls.Add(liste);
            fenetre.Show();

            Thread fil = new Thread(() =>
            {
                liste.Liste = new List<Magasin> { new Magasin { Nom = "Paris" }, new Magasin { Nom = "Lyon" } };
                liste.GeneListe();
            });
            fil.Start();
            while (fil.IsAlive)
                Application.DoEvents();
            Assert.Equal(new[] { "Paris", "Lyon" }, Enumerable.Range(0, liste.Items.Count).Select(i => liste.Items[i].data[0].donnee.ToString()));
            Assert.Equal("Lyon", ((Magasin)liste.Items[1].data[1].donnee).Nom);
            fenetre.Close();
        }
    }
}
