/*
 * Shows a titled, checkable list built from an array of values. Enum members are shown by their
 * description, with level names substituted, and other values by their text. The ticked entries
 * are read or set either as an array of stored values or as newline-separated text. Unlike
 * ControlList2, rows keep their built order, and setting a selection only adds ticks. Tick changes
 * raise CheckChanged.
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
using System.Linq;
using Parametre;

namespace AvControl
{
    public partial class ControlListSansOrdre : VUserControl
    {
        /// <summary>
        /// Same setup as ControlList2: the column is sized to the scrollbar state, and a drag near
        /// an edge scrolls the list.
        /// </summary>
        public ControlListSansOrdre()
        {
            InitializeComponent();
            bListView1.Resize += BrowseDynamique_Resize;
            bListView1.ChangeVisibleVScrollbar += BrowseDynamique_Resize;
            BrowseDynamique_Resize(bListView1, EventArgs.Empty);
            bListView1.DragOver += bListView1_DragOver;
        }

        /// <summary>
        /// Keeps auto-scroll steps at least 750 ms apart while a drag hovers near the top or bottom
        /// edge.
        /// </summary>
        DateTime _LastScroll = DateTime.Now;
        void bListView1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            TimeSpan Test = DateTime.Now - _LastScroll;
            if (Test.TotalMilliseconds < 750)
                return;
            _LastScroll = DateTime.Now;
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
            int width = 0;
            if (bListView1.IsVScrollVisible())
                width = bListView1.Width - 5 - bListView1.HauteurScrollBarV;
            else
                width = bListView1.Width - 5;

            bColumnHeader1.Width = width;
        }


        public ControlListSansOrdre(string Title)
            : this()
        {
            vGroupBox1.Text = Title;
        }

        public ControlListSansOrdre(string Title, Array Datas)
            : this()
        {
            vGroupBox1.Text = Title;
            _BuildList(Datas);
        }

        /// <summary>
        /// SetDatas, the Datas setter and the two-argument constructor all rebuild the list from
        /// scratch, dropping every tick.
        /// </summary>
        public void SetDatas(Array Datas)
        {
            _BuildList(Datas);
        }

        public object[] Datas
        {
            set { _BuildList(value); }
        }

        /// <summary>
        /// Tableau compatible avec RAW mode
        /// </summary>
        public Array RawValue
        {
            get
            {
                // Collects the stored values of ticked rows in display order. For enum data these
                // are the enum members themselves; otherwise they are converted strings.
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
                // Ticks the first row whose stored value equals each entry. Ticks already set are
                // never cleared, and unmatched entries are ignored.
                foreach (Object O in value)
                {
                    foreach (BListViewItem bl in bListView1.Items)
                    {
                        if (bl.data[1].donnee.Equals(O))
                        {
                            bl.data[0].Check = System.Windows.Forms.CheckState.Checked;
                            break;
                        }
                    }
                    bListView1.Invalidate();
                }
            }
        }

        public string Value
        {
            get
            {
                // Only ticked rows appear, each followed by a newline. Ticked "A" and "C" give
                // "A\nC\n", and nothing ticked gives an empty string.
                string MyVal = "";
                foreach (BListViewItem bl in bListView1.Items)
                {
                    if (bl.data[0].Check == System.Windows.Forms.CheckState.Checked)
                        MyVal += bl.data[1].donnee + "\n";
                }
                return MyVal;
            }
            set
            {
                // Matches each line against the stored value read as a string and ticks the
                // matching row. Like the RawValue setter, it only adds ticks.
                string[] Tvar = value.Split('\n');
                foreach (string s in Tvar)
                {
                    foreach (BListViewItem bl in bListView1.Items)
                    {
                        if (Convert.ToString(bl.data[1].donnee) == s)
                        {
                            bl.data[0].Check = System.Windows.Forms.CheckState.Checked;
                            break;
                        }
                    }
                }
            }
        }

        private void _BuildList(Array Datas)
        {
            bListView1.Items.Clear();
            foreach (Object O in Datas)
            {
                BListViewItem item;
                // An enum member gets its description as the label and keeps the member itself as
                // the stored value. A member whose description is empty is left out of the list
                // entirely.
                if (O is Enum)
                {
                    String desc = TemplateObjet.EnumDescription.ReturnDescription(O);
                    
                    if (desc == "") continue; 
                    item = new BListViewItem(new BListViewModule(_FormatDesc(desc)),
                                             new BListViewModule(O));
                }
                else
                {
                    // Other values show their ToString text and store the string from their type
                    // converter, which is what Value compares against.
                    item = new BListViewItem(new BListViewModule(O.ToString()),
                                             new BListViewModule(System.ComponentModel.TypeDescriptor.GetConverter(O).ConvertTo(O, typeof(string))));
                }
                
                bListView1.Items.Add(item);
            }
            bListView1.Refresh();
        }

        /// <summary>
        /// Level names are read from the current user's parameters on a _FormatDesc call and kept
        /// for this instance. They are read again on any call while _Niveau1 is still empty.
        /// </summary>
        string _Niveau1 = "", _Niveau2 = "", _Niveau3 = "", _Niveau4 = ""; 
        string _FormatDesc(string Desc)
        {
            if (_Niveau1 == "")
            {
                _Niveau1 = Parametre.CurrentUser.Params.GetString("ParamsClassNameNiv1");
                _Niveau2 = Parametre.CurrentUser.Params.GetString("ParamsClassNameNiv2");
                _Niveau3 = Parametre.CurrentUser.Params.GetString("ParamsClassNameNiv3");
                _Niveau4 = Parametre.CurrentUser.Params.GetString("ParamsClassNameNiv4");
            }
            // Replaces each placeholder with its configured name. With level 2 named "Famille",
            // "Niveau 2 actif" becomes "Famille actif".
            return Desc.Replace("Niveau 1", _Niveau1).Replace("Niveau 2", _Niveau2).Replace("Niveau 3", _Niveau3).Replace("Niveau 4", _Niveau4);   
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
        /// Returns only the ticked values, unlike ControlList2.GetSelected.
        /// </summary>
        public string GetSelected()
        {
            return Value;
        }

        /// <summary>
        /// Same helper as ControlList2.ListRemove: an ordered copy of Source without the elements
        /// equal to any entry of Excepts.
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
    }
}
