/*
 * Shows a titled, checkable list that is loaded from and saved to newline-separated text, where
 * each line holds a tick flag, a code and a label. The ticked values can also be read and set as
 * an array. After ActiveSorting, rows can be reordered by internal drag and drop or with the arrow
 * buttons, and setting RawValue also pulls the ticked rows to the top. Ticks, moves and completed
 * drops raise CheckChanged, while the hidden reload button only raises CliqueBouton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Drawing.Printing;

using ZalvarenControl;
using Listes;
using TemplateObjet;
using Listes.DragDroppers;
using System.Linq;
using Parametre;

namespace AvControl
{
    public partial class ControlList2 : VUserControl
    {
        /// <summary>
        /// Sizes the column now, and again whenever the list resizes or its vertical scrollbar
        /// appears or disappears. Also hooks drag-over so that a drag near an edge scrolls the
        /// list.
        /// </summary>
        public ControlList2()
        {
            InitializeComponent();
            bListView1.Resize += BrowseDynamique_Resize;
            bListView1.ChangeVisibleVScrollbar += BrowseDynamique_Resize;
            BrowseDynamique_Resize(bListView1, EventArgs.Empty);
            bListView1.DragOver += bListView1_DragOver;
        }

        /// <summary>
        /// Time of the last edge-scroll step. DragOver fires repeatedly, so steps are kept at least
        /// 750 ms apart.
        /// </summary>
        DateTime _LastScroll = DateTime.Now;
        void bListView1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            TimeSpan Test = DateTime.Now - _LastScroll;
            if (Test.TotalMilliseconds < 750)
                return;
            _LastScroll = DateTime.Now;
            // Screen coordinates are turned into client coordinates so they can be compared with
            // the row and header heights. With 18-pixel rows and a 20-pixel header, the top zone
            // is Y ≤ 38 / 1.4 ≈ 27 and the bottom zone is the last ≈ 13 pixels of the list.
            Point pt = bListView1.PointToClient(new Point(e.X, e.Y));
            if (pt.Y <= (bListView1.Tailleligne + bListView1.TailleHeader) / 1.4)
            {
                // scroll up
                if (bListView1.PremierVisible > 0)
                    bListView1.EnsureVisible(bListView1.PremierVisible - 1);
            }
            else if (pt.Y >= bListView1.Height - bListView1.Tailleligne / 1.4)
            {
                // scroll down
                if (bListView1.DernierVisible < bListView1.Items.Count)
                    bListView1.EnsureVisible(bListView1.DernierVisible + 1);
            }
        }

        /// <summary>
        /// Resize du browse selon la présence de la scrollbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BrowseDynamique_Resize(object sender, EventArgs e)
        {
            // Leaves 5 pixels, plus the scrollbar width when the scrollbar shows, so no horizontal
            // scrollbar appears. The 219-pixel list gives a 214-pixel column.
            int width = 0;
            if (bListView1.IsVScrollVisible())
                width = bListView1.Width - 5 - bListView1.HauteurScrollBarV;
            else
                width = bListView1.Width - 5;

            bColumnHeader1.Width = width;
        }


        public ControlList2(string Title)
            : this()
        {
            vGroupBox1.Text = Title;
        }
        /// <summary>
        /// Tableau compatible avec RAW mode
        /// </summary>
        public Array RawValue
        {
            get
            {
                // Collects the stored values of ticked rows in display order. An empty array means
                // nothing is ticked.
                List<Object> Retour = new List<Object>();
                foreach (BListViewItem bl in bListView1.Items)
                {
                    if (bl.data[0].Check == System.Windows.Forms.CheckState.Checked)
                        Retour.Add(bl.data[1].donnee);
                }
                return Retour.ToArray();
            }
            set
            {
                // Only ticks rows whose stored value equals an array entry. Existing ticks stay,
                // and unmatched entries are ignored. Rows are collected for moving only once
                // sorting is active.
                int i = -1;
                List<BListViewItem> Changements = new List<BListViewItem>();
                foreach (Object O in value)
                {
                    foreach (BListViewItem bl in bListView1.Items)
                    {
                        if (bl.data[1].donnee.Equals(O))
                        {
                            bl.data[0].Check = System.Windows.Forms.CheckState.Checked;
                            i = i + 1;
                            if (listDragDropper1.ParentListView != null)
                            {
                                Changements.Add(bl);
                            }
                            break;
                        }
                    }
                    // Reinserting the collected rows at index 0, from last to first, puts them on
                    // top in array order. For values B then A, the list starts B, A, followed by
                    // the untouched rows.
                    if (Changements.Count > 0)
                    {
                        for (int j = Changements.Count - 1; j >= 0; j--)
                        {
                            BListViewItem bilayer = Changements[j];
                            bListView1.Items.Remove(bilayer);
                            bListView1.Items.Insert(0, bilayer);
                        }
                    }
                    bListView1.Invalidate();
                }
            }
        }

        /// <summary>
        /// on gere les 2 valeurs libelle / valeur
        /// </summary>
        public string Value
        {
            get
            {
                // Writes every row, ticked or not, as + or -, then the stored code|label and a
                // newline, e.g. "+A|x\n-B|y\n". The Value setter reads this format back.
                string MyVal = "";
                foreach (BListViewItem bl in bListView1.Items)
                {
                    if (bl.data[0].Check == System.Windows.Forms.CheckState.Checked)
                        MyVal = MyVal + "+";
                    else
                        MyVal = MyVal + "-";

                    MyVal += bl.data[1].donnee + "\n";
                }
                return MyVal;
            }
            set
            {
                // Rebuilds the whole list. Text of two characters or fewer leaves it empty.
                bListView1.Items.Clear();
                if (value.Length > 2)
                {
                    string[] Values = value.Split('\n');
                    foreach (string blig in Values)
                    {
                        string[] s = blig.Split('|');
                        string rev = "";
                        if (s.Length > 1)
                            rev = s[1];
                        string c = s[0];
                        bool Checked = false;
                        // Skips first parts of one character or less, such as the empty piece
                        // after the final newline. Any first character other than + gives an
                        // unticked row, and that character is always stripped from the code.
                        if (c.Length > 1)
                        {
                            if (c[0] == '+')
                                Checked = true;
                            c = c.Substring(1);

                            var t = rev;
                            // A label starting with %% is a parameter key. For example, "%%Key"
                            // shows the user parameter string for Key.
                            if (rev.StartsWith("%%"))
                                t = Parametre.CurrentUser.Params.GetString(rev.Substring(2, rev.Length - 2));

                            // The second cell keeps the original label, so Value writes back the
                            // %% key rather than the looked-up text.
                            BListViewItem bl = new BListViewItem(new BListViewModule(t),
                                                                  new BListViewModule(c + "|" + rev));
                            bl.data[0].Check = Checked ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Unchecked;
                            bListView1.Items.Add(bl);
                        }
                    }
                }
                bListView1.Refresh();
            }
        }
        private void bListView1_EvCheckBoxChange(object sender, EventArgsCheckBox e)
        {
            if (CheckChanged != null)
                CheckChanged(this, EventArgs.Empty);
        }

        public string Title
        {
            get { return vGroupBox1.Text; }
            set { vGroupBox1.Text = value; }
        }

        /// <summary>
        /// Attaching the list to the drag-dropper enables internal drag reordering and the
        /// move-to-top in the RawValue setter. The arrow buttons start disabled and are enabled
        /// only here.
        /// </summary>
        public void ActiveSorting()
        {
            listDragDropper1.ParentListView = bListView1;
            vButtonPrioMagE_Down.Enabled = true;
            vButtonPrioMagE_Up.Enabled = true;
        }

        private void listDragDropper1_DragDropCompletedSuccessfully(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (CheckChanged != null)
                CheckChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns every row with its + or - flag, not only the ticked ones.
        /// </summary>
        public string GetSelected()
        {
            return Value;
        }

        private void vButtonPrioMagE_Up_Click(object sender, EventArgs e)
        {
            // Swaps the selected row with the one above in a single update and keeps the selection
            // on the moved row. Nothing happens on the top row. CheckChanged is raised because row
            // order is part of Value.
            if (bListView1.SelectValide())
            {
                //On fait monter la sélection
                int i = bListView1.Selected;
                if (i > 0)
                {
                    bListView1.BeginUpdate();
                    try
                    {
                        BListViewItem j = bListView1.Items[i];
                        bListView1.Items[i] = bListView1.Items[i - 1];
                        bListView1.Items[i - 1] = j;
                    }
                    finally
                    {
                        bListView1.EndUpdate();
                    }
                    bListView1.Selected = i - 1;
                    if (CheckChanged != null)
                        CheckChanged(this, EventArgs.Empty);

                }
            }
        }

        private void vButtonPrioMagE_Down_Click(object sender, EventArgs e)
        {
            if (bListView1.SelectValide())
            {
                //On fait descendre la sélection
                int i = bListView1.Selected;
                if (i + 1 < bListView1.Items.Count)
                {
                    bListView1.BeginUpdate();
                    try
                    {
                        BListViewItem j = bListView1.Items[i];
                        bListView1.Items[i] = bListView1.Items[i + 1];
                        bListView1.Items[i + 1] = j;
                    }
                    finally
                    {
                        bListView1.EndUpdate();
                    }
                    bListView1.Selected = i + 1;
                    if (CheckChanged != null)
                        CheckChanged(this, EventArgs.Empty);

                }
            }
        }

        /// <summary>
        /// Returns a new list of Source's elements in order, minus each one that Equals any entry
        /// of Excepts. With no Excepts, it is a plain copy.
        /// </summary>
        public static List<Object> ListRemove(IEnumerable Source, params Object[] Excepts)
        {
            List<Object> Retour = new List<Object>();
            foreach (Object O in Source)
            {
                bool Garder = true;
                foreach (Object Except in Excepts)
                {
                    if (Except.Equals(O))
                    {
                        Garder = false;
                        break;
                    }
                }
                if (Garder)
                    Retour.Add(O);
            }
            return Retour;
        }

        /// <summary>
        /// The designer hides this button. A host that shows it must reload the list itself when
        /// CliqueBouton fires.
        /// </summary>
        private void vReLoad_Click(object sender, EventArgs e)
        {
            if (CliqueBouton != null)
                CliqueBouton(this, EventArgs.Empty);
        }
    }
}
