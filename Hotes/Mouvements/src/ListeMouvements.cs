/*
 * Liste des mouvements qu'une application web désigne : le contexte donne leur sorte (entmvt :
 * bons de mouvement, entcde16 : commandes, mvtmagasin32/64/128 : mouvements entre magasins)
 * et leurs numéros ; la fenêtre montre leurs lignes. OK ferme avec DialogResult OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using Listes;
using LoadResources;
using RepGestionSQL;
using ZalvarenControl.Templates;

namespace Mouvements
{
    public class ListeMouvements : VForm
    {
        private static readonly Dictionary<string, string> _Tables = new Dictionary<string, string>
        {
            { "entmvt", "entmvt" },
            { "entcde16", "entcde" },
            { "mvtmagasin32", "mvtmagasin" },
            { "mvtmagasin64", "mvtmagasin" },
            { "mvtmagasin128", "mvtmagasin" }
        };

        /// <summary>
        /// Les lignes des mouvements : une cellule par colonne de la table.
        /// </summary>
        public readonly ListeAvecBouton Liste = new ListeAvecBouton { Dock = DockStyle.Fill };

        private List<string[]> _Lignes = new List<string[]>();

        public ListeMouvements()
        {
            Text = LoadPack.Translate("Mouvements");
            ClientSize = new Size(640, 400);
            Panel bas = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            VButtonTemplate ok = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Ok, Location = new Point(550, 6), Anchor = AnchorStyles.Right | AnchorStyles.Top };
            ok.Click += (s, e) =>
            {
                DialogResult = DialogResult.OK;
                Close();
            };
            bas.Controls.Add(ok);
            Controls.Add(Liste);
            Controls.Add(bas);
            Liste.ThreadStart = (ref BListViewItem Selected, BListViewItemCollection Collect) =>
            {
                foreach (string[] ligne in _Lignes)
                    Collect.Add(new BListViewItem(ligne.Select(v => new BListViewModule(v)).ToArray()));
            };
        }

        /// <summary>
        /// Contexte : { sorte, numéros (string[]) }.
        /// </summary>
        public override void SetContext(object Context)
        {
            base.SetContext(Context);
            object[] contexte = (object[])Context;
            string table;
            if (!_Tables.TryGetValue((string)contexte[0], out table))
                throw new LException("Sorte de mouvement inconnue : {0}", contexte[0]);
            string[] nos = ((string[])contexte[1] ?? new string[0]).Where(n => !string.IsNullOrEmpty(n)).ToArray();
            Text = LoadPack.StringFormat("Mouvements ({0})", contexte[0]);
            List<string[]> lignes = new List<string[]>();
            List<string> colonnes = new List<string>();
            using (TemplateObjet.ProgressTraitment tt = new TemplateObjet.ProgressTraitment(LString.From("Lecture des mouvements"), null, null))
            using (SQLDirectReader lecteur = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT * FROM " + table + " WHERE no_" + table + "::text = ANY({0}) ORDER BY 1"))
            {
                lecteur.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult Resultat) =>
                {
                    for (int i = 0; i < Resultat.DataReader.FieldCount; i++)
                        colonnes.Add(Resultat.DataReader.GetName(i));
                    while (Resultat.DataReader.Read())
                        lignes.Add(Enumerable.Range(0, Resultat.DataReader.FieldCount).Select(i => Convert.ToString(Resultat.DataReader.GetValue(i))).ToArray());
                };
                lecteur.Execute(tt, (object)nos);
            }
            Liste.Columns.Clear();
            Liste.Columns.AddRange(colonnes.Select(c => new BColumnHeader { Text = c, Width = 100 }).ToArray());
            _Lignes = lignes;
            Liste.GeneListeNonThread();
        }
    }
}
