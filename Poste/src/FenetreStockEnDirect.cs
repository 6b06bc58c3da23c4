/*
 * Le stock d'un article dans un magasin, demandé en direct au service (requête LIVEQUERY
 * StockTailleMagasin) et montré dans une liste ; Annuler arrête la demande en cours.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AvControl;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Utilitaires;

namespace Poste
{
    public class FenetreStockEnDirect : AvForm.VForm
    {
        /// <summary>
        /// Une ligne d'article rendue par le service : ses colonnes.
        /// </summary>
        public class LigneStock
        {
            public string[] Valeurs = new string[0];

            public override string ToString() => string.Join(" | ", Valeurs);
        }

        /// <summary>
        /// La liste, chargée par une requête en direct ; ses arguments : { magasin, article }.
        /// </summary>
        public class ListeStock : BrowseMemLiveQuery<LigneStock, string[]>
        {
            protected override void FormatQuery(ContexteMetier ContexteMetier, LiveQuery Query, string[] Args)
            {
                Query.TypeRequete = LiveQuery.Queries.StockTailleMagasin;
                Query.Args = Args;
            }

            protected override void FillData(List<string[]> Results, ref LigneStock[] DataRow)
            {
                for (int i = 0; i < Results.Count; i++)
                    DataRow[i] = new LigneStock { Valeurs = Results[i] };
            }
        }

        public readonly TextBox Magasin = new TextBox { Location = new Point(70, 8), Width = 80 };
        public readonly TextBox Article = new TextBox { Location = new Point(220, 8), Width = 80 };
        public readonly ListeStock Liste = new ListeStock { Dock = DockStyle.Fill };

        public FenetreStockEnDirect()
        {
            Text = LoadPack.Translate("Stock en direct");
            ClientSize = new Size(640, 360);
            Liste.Columns.AddRange(new[] { new Listes.BColumnHeader { Text = LoadPack.Translate("Article"), Width = 620 } });
            Button charger = new Button { Text = LoadPack.Translate("Charger"), Location = new Point(320, 6), Width = 90 };
            Button annuler = new Button { Text = LoadPack.Translate("Annuler"), Location = new Point(420, 6), Width = 90 };
            charger.Click += (s, e) => Liste.Reload(new[] { Magasin.Text.Trim(), Article.Text.Trim() });
            annuler.Click += (s, e) => Liste.CancelReload();
            Panel haut = new Panel { Dock = DockStyle.Top, Height = 36 };
            haut.Controls.AddRange(new Control[] { new Label { Text = LoadPack.Translate("Magasin"), Location = new Point(8, 11), Width = 60 }, Magasin,
                new Label { Text = LoadPack.Translate("Article"), Location = new Point(160, 11), Width = 58 }, Article, charger, annuler });
            Controls.Add(Liste);
            Controls.Add(haut);
        }
    }
}
