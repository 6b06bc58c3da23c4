/*
 * Liste à cocher titrée, bâtie d'un tableau de valeurs comme ControlListSansOrdre (une valeur
 * d'énumération montre sa description, une entrée de menu de plugin son titre et garde son nom)
 * et ordonnable comme ControlList2 après ActiveSorting (boutons haut/bas, glisser-déposer).
 * Value : les valeurs cochées dans l'ordre de la liste, une par ligne ; la poser coche ces
 * valeurs et les range en tête dans son ordre.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Listes;
using Listes.DragDroppers;
using TemplateObjet;
using ZalvarenControl;

namespace AvControl
{
    public class ControlList : VUserControl
    {
        private readonly VGroupBox vGroupBox1 = new VGroupBox { Dock = DockStyle.Fill };
        private readonly BListView bListView1 = new BListView { Location = new Point(6, 19), Size = new Size(219, 232), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
        private readonly BoutonSansFocus vButtonUp = new BoutonSansFocus { ImageFromIconPack = "FlecheUp", Location = new Point(229, 19), Size = new Size(20, 38), Enabled = false, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly BoutonSansFocus vButtonDown = new BoutonSansFocus { ImageFromIconPack = "FlecheDown", Location = new Point(229, 213), Size = new Size(20, 38), Enabled = false, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
        private readonly ListDragDropper listDragDropper1 = new ListDragDropper { Restriction = ListDragDropper.RestrictMode.OnlyInternal };

        /// <summary>
        /// Une coche change ou les lignes changent d'ordre.
        /// </summary>
        public event EventHandler CheckChanged;

        public ControlList(string Title, Array Datas)
        {
            Size = new Size(252, 285);
            BColumnHeader colonne = new BColumnHeader { Text = "Eléments", Width = 214, CheckBox = true };
            bListView1.Columns.AddRange(new[] { colonne });
            bListView1.Resize += (s, e) => colonne.Width = bListView1.Width - 5 - (bListView1.IsVScrollVisible() ? bListView1.HauteurScrollBarV : 0);
            bListView1.EvCheckBoxChange += (s, e) => _Change();
            listDragDropper1.DragDropCompletedSuccessfully += (s, e) => _Change();
            vButtonUp.Click += (s, e) => _Deplacer(-1);
            vButtonDown.Click += (s, e) => _Deplacer(1);
            vGroupBox1.Controls.AddRange(new Control[] { bListView1, vButtonUp, vButtonDown });
            Controls.Add(vGroupBox1);
            Text = Title;
            foreach (object O in Datas)
            {
                string libelle, valeur;
                if (O is Enum)
                {
                    libelle = EnumDescription.ReturnDescription(O);
                    if (libelle == "")
                        continue;
                    valeur = O.ToString();
                }
                else if (O is AvForm.PluginMenuEntry)
                {
                    libelle = ((AvForm.PluginMenuEntry)O).Title;
                    valeur = ((AvForm.PluginMenuEntry)O).Name;
                }
                else
                {
                    libelle = O.ToString();
                    valeur = (string)System.ComponentModel.TypeDescriptor.GetConverter(O).ConvertTo(O, typeof(string));
                }
                bListView1.Items.Add(new BListViewItem(new BListViewModule(libelle), new BListViewModule(valeur)));
            }
        }

        /// <summary>
        /// Le titre de la liste.
        /// </summary>
        public override string Text
        {
            get { return vGroupBox1.Text; }
            set { vGroupBox1.Text = value; }
        }

        public void ActiveSorting()
        {
            listDragDropper1.ParentListView = bListView1;
            vButtonUp.Enabled = true;
            vButtonDown.Enabled = true;
        }

        public string Value
        {
            get
            {
                return string.Concat(bListView1.Items.Cast<BListViewItem>().Where(l => l.data[0].Check == CheckState.Checked).Select(l => l.data[1].donnee + "\n"));
            }
            set
            {
                List<BListViewItem> lignes = bListView1.Items.Cast<BListViewItem>().ToList();
                List<BListViewItem> cochees = new List<BListViewItem>();
                foreach (string v in (value ?? "").Split('\n'))
                {
                    BListViewItem ligne = lignes.FirstOrDefault(l => (string)l.data[1].donnee == v && !cochees.Contains(l));
                    if (ligne != null)
                        cochees.Add(ligne);
                }
                bListView1.Items.Clear();
                foreach (BListViewItem ligne in cochees.Concat(lignes.Except(cochees)))
                {
                    ligne.data[0].Check = cochees.Contains(ligne) ? CheckState.Checked : CheckState.Unchecked;
                    bListView1.Items.Add(ligne);
                }
                bListView1.Invalidate();
            }
        }

        private void _Change()
        {
            CheckChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Échange la ligne choisie avec sa voisine (Sens -1 : au-dessus, 1 : au-dessous).
        /// </summary>
        private void _Deplacer(int Sens)
        {
            int i = bListView1.Selected;
            if (!bListView1.SelectValide() || i + Sens < 0 || i + Sens >= bListView1.Items.Count)
                return;
            bListView1.BeginUpdate();
            try
            {
                BListViewItem j = bListView1.Items[i];
                bListView1.Items[i] = bListView1.Items[i + Sens];
                bListView1.Items[i + Sens] = j;
            }
            finally
            {
                bListView1.EndUpdate();
            }
            bListView1.Selected = i + Sens;
            _Change();
        }
    }
}
