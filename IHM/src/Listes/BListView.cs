/*
 * Liste dessinée à colonnes (BListView) : en-têtes cliquables qui trient les
 * lignes, cellules à cases à cocher, colonne d'arbre à niveaux ouvrables,
 * lignes de deux couleurs alternées, choix d'une ou plusieurs lignes, styles des
 * cellules, barres de défilement, message de chargement ou d'erreur.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Listes
{
    public class BListView : Control
    {
        public delegate void PSelectedIndexChanged(object sender, EventArgs e);
        public delegate void TreeCheckStateChangeEventHandler(BListView sender, TreeCheckStateChangeEventArgs e);

        public class TreeCheckStateChangeEventArgs : EventArgs
        {
            public readonly BListViewItem ItemChanged;

            public TreeCheckStateChangeEventArgs(BListViewItem ItemChanged)
            {
                this.ItemChanged = ItemChanged;
            }
        }

        const int LargeurNiveau = 16;
        const int TailleCase = 13;

        readonly BColumnHeaderCollection _Columns;
        readonly BStyleCollection _StyleCase = new BStyleCollection();
        BListViewItemCollection _Items;
        readonly VScrollBar _VScroll = new VScrollBar();
        readonly HScrollBar _HScroll = new HScrollBar();

        int _Premier = 0;
        BListViewItem _ItemSelect;
        readonly List<BListViewItem> _MultiSelect = new List<BListViewItem>();
        BListViewItem _Survol;
        int _UpdateLevel = 0;
        bool _ModifieDansUpdate = false;
        BColumnHeader _ColonneTri;
        bool _TriDescendant = false;
        string _Message;
        bool _MessageErreur;
        int _TailleHeader = 20;
        int _Tailleligne = 18;

        public event EventHandler<EventArgsCheckBox> EvCheckBoxChange;
        public event TreeCheckStateChangeEventHandler TreeCheckStateChange;
        public event EventHandler ChangeVisibleVScrollbar;
        public event PSelectedIndexChanged SelectedIndexChanged;

        public BListView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            _Columns = new BColumnHeaderCollection(this);
            _Items = new BListViewItemCollection(this);
            _VScroll.Visible = false;
            _HScroll.Visible = false;
            _VScroll.Scroll += delegate { _Premier = _VScroll.Value; Invalidate(); };
            _HScroll.ValueChanged += delegate { _PlacerEntetes(); Invalidate(); };
            Controls.Add(_VScroll);
            Controls.Add(_HScroll);
            BackColor = SystemColors.Window;
        }

        #region Apparence réglée par le concepteur

        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;
        public Color ColorDisable { get; set; } = SystemColors.GrayText;
        public Color ColorFondTotal { get; set; } = SystemColors.Window;
        public Color ColorTotal { get; set; } = SystemColors.WindowText;
        public Color ColorGrille { get; set; } = Color.LightGray;
        public Color ColorPreSelectFond { get; set; } = Color.FromArgb(224, 238, 249);
        public Color ColorSelectContour { get; set; } = SystemColors.Highlight;
        public Color ColorSelectFond { get; set; } = Color.FromArgb(160, 208, 246);

        /// <summary>
        /// Réglages gardés pour le concepteur.
        /// </summary>
        public bool FenetrePop { get; set; }
        public bool Metro { get; set; }
        public bool ActiveBoldRecherche { get; set; }
        public bool ColumnMove { get; set; }
        public int TailleSupHeader { get; set; } = 20;

        /// <summary>
        /// Une ligne sur deux prend les couleurs _ligne2, les autres les couleurs _ligne1.
        /// </summary>
        [DefaultValue(true)]
        public bool UneLigneSur_2 { get; set; } = true;

        /// <summary>
        /// Un clic sur un en-tête trie la liste.
        /// </summary>
        [DefaultValue(true)]
        public bool HeaderCliquable { get; set; } = true;

        [DefaultValue(false)]
        public bool MultiSelect { get; set; }

        /// <summary>
        /// Niveau d'arbre minimal d'une ligne qu'on peut choisir.
        /// </summary>
        [DefaultValue(0)]
        public int SelectNiveauTree { get; set; }

        public ImageList SmallImageList { get; set; }

        public int TailleHeader
        {
            get { return _TailleHeader; }
            set { _TailleHeader = Math.Max(0, value); ColonnesModifiees(); }
        }

        public int Tailleligne
        {
            get { return _Tailleligne; }
            set { _Tailleligne = Math.Max(1, value); ItemsModifies(); }
        }

        /// <summary>
        /// Colonne qui porte l'arbre (décalage par niveau, bouton d'ouverture).
        /// </summary>
        [DefaultValue(null)]
        public BColumnHeader TreeColumn { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public BColumnHeaderCollection Columns
        {
            get { return _Columns; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public BStyleCollection StyleCase
        {
            get { return _StyleCase; }
        }

        #endregion

        #region Lignes

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BListViewItemCollection Items
        {
            get { return _Items; }
            set
            {
                if (_Items != null && _Items != value)
                    _Items.Owner = null;
                _Items = value ?? new BListViewItemCollection();
                _Items.Owner = this;
                foreach (BListViewItem item in _Items.ListTree)
                    item.Collection = _Items;
                _Items.Invalider();
            }
        }

        public void BeginUpdate()
        {
            _UpdateLevel++;
        }

        public void EndUpdate()
        {
            if (_UpdateLevel > 0)
                _UpdateLevel--;
            if (_UpdateLevel == 0 && _ModifieDansUpdate)
            {
                _ModifieDansUpdate = false;
                ItemsModifies();
            }
        }

        internal void ItemsModifies()
        {
            if (_UpdateLevel > 0)
            {
                _ModifieDansUpdate = true;
                return;
            }
            _MultiSelect.RemoveAll(i => i.Collection != _Items);
            if (_ItemSelect != null && _ItemSelect.Collection != _Items)
                _ItemSelect = null;
            _MiseAJourScroll();
            Invalidate();
        }

        /// <summary>
        /// Ouvre toutes les branches de l'arbre.
        /// </summary>
        public void OpenTree()
        {
            BeginUpdate();
            try
            {
                foreach (BListViewItem item in _Items.ListTree)
                    item.OpenTree();
            }
            finally
            {
                EndUpdate();
            }
        }

        #endregion

        #region Colonnes et défilement

        internal void AttacherColonne(BColumnHeader Colonne)
        {
            Colonne.Attacher(this);
            if (!Controls.Contains(Colonne.Control))
                Controls.Add(Colonne.Control);
            ColonnesModifiees();
        }

        internal void ColonnesModifiees()
        {
            _MiseAJourScroll();
            Invalidate();
        }

        int _LargeurTotale()
        {
            return _Columns.Where(c => c.Visible).Sum(c => c.Width);
        }

        int _LignesAffichables()
        {
            int hauteur = ClientSize.Height - _TailleHeader - (_HScroll.Visible ? _HScroll.Height : 0);
            return Math.Max(0, hauteur / _Tailleligne);
        }

        void _MiseAJourScroll()
        {
            bool vAvant = _VScroll.Visible;
            int nb = _Items.Count;
            // La barre horizontale dépend de la verticale (qui prend de la largeur), et inversement.
            bool vVisible = false, hVisible = false;
            for (int passe = 0; passe < 2; passe++)
            {
                int largeur = ClientSize.Width - (vVisible ? SystemInformation.VerticalScrollBarWidth : 0);
                hVisible = _LargeurTotale() > largeur;
                int hauteur = ClientSize.Height - _TailleHeader - (hVisible ? SystemInformation.HorizontalScrollBarHeight : 0);
                vVisible = nb * _Tailleligne > hauteur;
            }
            _VScroll.Visible = vVisible;
            _HScroll.Visible = hVisible;
            int lv = SystemInformation.VerticalScrollBarWidth, hh = SystemInformation.HorizontalScrollBarHeight;
            _VScroll.SetBounds(ClientSize.Width - lv, _TailleHeader, lv, Math.Max(0, ClientSize.Height - _TailleHeader - (hVisible ? hh : 0)));
            _HScroll.SetBounds(0, ClientSize.Height - hh, Math.Max(0, ClientSize.Width - (vVisible ? lv : 0)), hh);

            int page = Math.Max(1, _LignesAffichables());
            _Premier = Math.Max(0, Math.Min(_Premier, nb - page));
            _VScroll.Minimum = 0;
            _VScroll.LargeChange = page;
            _VScroll.SmallChange = 1;
            _VScroll.Maximum = Math.Max(0, nb - 1);
            _VScroll.Value = Math.Min(_Premier, _VScroll.Maximum);

            int largeurVue = Math.Max(1, ClientSize.Width - (vVisible ? lv : 0));
            _HScroll.Minimum = 0;
            _HScroll.LargeChange = largeurVue;
            _HScroll.SmallChange = 20;
            _HScroll.Maximum = Math.Max(0, _LargeurTotale() - 1);
            if (!hVisible)
                _HScroll.Value = 0;
            else if (_HScroll.Value > Math.Max(0, _LargeurTotale() - largeurVue))
                _HScroll.Value = Math.Max(0, _LargeurTotale() - largeurVue);

            _PlacerEntetes();
            if (vAvant != vVisible && ChangeVisibleVScrollbar != null)
                ChangeVisibleVScrollbar(this, EventArgs.Empty);
        }

        void _PlacerEntetes()
        {
            int x = -_HScroll.Value;
            foreach (BColumnHeader c in _Columns)
            {
                c.Control.Visible = c.Visible && _TailleHeader > 0;
                if (!c.Visible)
                    continue;
                c.Control.SetBounds(x, 0, c.Width, _TailleHeader);
                x += c.Width;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            _MiseAJourScroll();
        }

        public bool IsVScrollVisible()
        {
            return _VScroll.Visible;
        }

        /// <summary>
        /// Largeur de la barre de défilement verticale.
        /// </summary>
        public int HauteurScrollBarV
        {
            get { return SystemInformation.VerticalScrollBarWidth; }
        }

        /// <summary>
        /// Indice de la première ligne affichée.
        /// </summary>
        [Browsable(false)]
        public int PremierVisible
        {
            get { return _Premier; }
        }

        /// <summary>
        /// Indice de la dernière ligne entièrement affichée.
        /// </summary>
        [Browsable(false)]
        public int DernierVisible
        {
            get { return Math.Min(_Items.Count, _Premier + _LignesAffichables()) - 1; }
        }

        /// <summary>
        /// Fait défiler la liste pour que la ligne Index soit affichée.
        /// </summary>
        public void EnsureVisible(int Index)
        {
            if (Index < 0 || Index >= _Items.Count)
                return;
            int page = Math.Max(1, _LignesAffichables());
            if (Index < _Premier)
                _Premier = Index;
            else if (Index >= _Premier + page)
                _Premier = Index - page + 1;
            _MiseAJourScroll();
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            int lignes = -e.Delta / 120 * SystemInformation.MouseWheelScrollLines;
            int page = Math.Max(1, _LignesAffichables());
            _Premier = Math.Max(0, Math.Min(_Premier + lignes, _Items.Count - page));
            _MiseAJourScroll();
            Invalidate();
        }

        #endregion

        #region Choix des lignes

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Selected
        {
            get { return _ItemSelect == null ? -1 : _Items.IndexOf(_ItemSelect); }
            set
            {
                BListViewItem item = value >= 0 && value < _Items.Count ? _Items[value] : null;
                _Choisir(item, false, false);
            }
        }

        [Browsable(false)]
        public BListViewItem SelectedItem
        {
            get { return SelectValide() ? _ItemSelect : null; }
        }

        /// <summary>
        /// Vrai si une ligne affichée est choisie.
        /// </summary>
        public bool SelectValide()
        {
            return Selected >= 0;
        }

        /// <summary>
        /// Lignes choisies, dans l'ordre de la liste.
        /// </summary>
        public List<BListViewItem> GetMultiSelect()
        {
            var retour = new List<BListViewItem>();
            foreach (BListViewItem item in _Items)
            {
                if (_MultiSelect.Contains(item) || item == _ItemSelect)
                    retour.Add(item);
            }
            return retour;
        }

        public void OnSelectedIndexChanged()
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, EventArgs.Empty);
        }

        void _Choisir(BListViewItem Item, bool Ajouter, bool Etendre)
        {
            if (Item != null && Item.Niveau < SelectNiveauTree)
                return;
            BListViewItem ancien = _ItemSelect;
            if (!MultiSelect || Item == null || (!Ajouter && !Etendre))
            {
                _MultiSelect.Clear();
                if (Item != null)
                    _MultiSelect.Add(Item);
            }
            else if (Etendre && _ItemSelect != null)
            {
                int a = _Items.IndexOf(_ItemSelect), b = _Items.IndexOf(Item);
                _MultiSelect.Clear();
                for (int i = Math.Min(a, b); i <= Math.Max(a, b) && i >= 0; i++)
                    _MultiSelect.Add(_Items[i]);
                Item = _ItemSelect;
            }
            else if (_MultiSelect.Contains(Item))
            {
                _MultiSelect.Remove(Item);
            }
            else
            {
                _MultiSelect.Add(Item);
            }
            _ItemSelect = Item;
            if (Item != null)
                EnsureVisible(_Items.IndexOf(Item));
            Invalidate();
            if (ancien != _ItemSelect || Ajouter || Etendre)
                OnSelectedIndexChanged();
        }

        #endregion

        #region Tri

        /// <summary>
        /// Trie les lignes (chaque branche pour elle-même) sur la colonne ; un second
        /// clic sur la même colonne inverse l'ordre.
        /// </summary>
        internal void TrierParColonne(BColumnHeader Colonne)
        {
            if (!HeaderCliquable || !Colonne.Control.Controls[0].Enabled)
                return;
            int indice = _Columns.IndexOf(Colonne);
            if (indice < 0)
                return;
            _TriDescendant = _ColonneTri == Colonne && !_TriDescendant;
            _ColonneTri = Colonne;
            _Trier(_Items.Racines, indice, Colonne);
            _Items.Invalider();
        }

        void _Trier(List<BListViewItem> Freres, int Indice, BColumnHeader Colonne)
        {
            List<BListViewItem> tries = _TriDescendant
                ? Freres.OrderByDescending(i => i, new _Comparateur(Indice, Colonne)).ToList()
                : Freres.OrderBy(i => i, new _Comparateur(Indice, Colonne)).ToList();
            Freres.Clear();
            Freres.AddRange(tries);
            foreach (BListViewItem item in Freres)
                _Trier(item.Enfants, Indice, Colonne);
        }

        class _Comparateur : IComparer<BListViewItem>
        {
            readonly int _Indice;
            readonly BColumnHeader _Colonne;

            public _Comparateur(int Indice, BColumnHeader Colonne)
            {
                _Indice = Indice;
                _Colonne = Colonne;
            }

            static object _Valeur(BListViewModule Module)
            {
                if (Module == null || Module.Text != null)
                    return null;
                object[] valeurs = Module.donnee as object[];
                if (valeurs != null)
                    return valeurs.Length > 0 ? valeurs[0] : null;
                return Module.donnee;
            }

            public int Compare(BListViewItem x, BListViewItem y)
            {
                BListViewModule mx = x.Module(_Indice), my = y.Module(_Indice);
                object vx = _Valeur(mx), vy = _Valeur(my);
                if (vx != null && vy != null && vx.GetType() == vy.GetType() && vx is IComparable && !(vx is string))
                    return ((IComparable)vx).CompareTo(vy);
                return string.Compare(_Colonne.TexteCellule(x, mx), _Colonne.TexteCellule(y, my), StringComparison.CurrentCultureIgnoreCase);
            }
        }

        #endregion

        #region Message de chargement ou d'erreur

        /// <summary>
        /// Affiche un message au milieu de la liste (null l'efface) ; appelable de tout thread.
        /// </summary>
        protected void AfficherMessage(string Message, bool Erreur)
        {
            if (InvokeRequired)
            {
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(new Action<string, bool>(AfficherMessage), Message, Erreur);
                return;
            }
            _Message = Message;
            _MessageErreur = Erreur;
            Invalidate();
        }

        #endregion

        #region Dessin

        BStyle _Style(BListViewModule Module)
        {
            if (Module == null || Module.Apparence < 2)
                return null;
            int i = Module.Apparence - 2;
            return i < _StyleCase.Count ? _StyleCase[i] : null;
        }

        Image _ImageStyle(BStyle Style)
        {
            if (Style == null)
                return null;
            if (Style.Image != null)
                return Style.Image;
            if (SmallImageList != null && Style.ImageIndex >= 0 && Style.ImageIndex < SmallImageList.Images.Count)
                return SmallImageList.Images[Style.ImageIndex];
            return null;
        }

        /// <summary>
        /// Zones d'une cellule : la case à cocher, le bouton de l'arbre.
        /// </summary>
        Rectangle _ZoneCase(BColumnHeader Colonne, Rectangle Cellule, BListViewItem Item)
        {
            int x = Cellule.X + Colonne.MargeColumn.Left + 2;
            if (Colonne == TreeColumn)
                x += (Item.Niveau + 1) * LargeurNiveau;
            int y = Cellule.Y + (Cellule.Height - TailleCase) / 2;
            return new Rectangle(x, y, TailleCase, TailleCase);
        }

        Rectangle _ZoneArbre(BColumnHeader Colonne, Rectangle Cellule, BListViewItem Item)
        {
            int x = Cellule.X + Colonne.MargeColumn.Left + Item.Niveau * LargeurNiveau + 4;
            int y = Cellule.Y + (Cellule.Height - 9) / 2;
            return new Rectangle(x, y, 9, 9);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int page = _LignesAffichables() + 1;
            int largeurVue = ClientSize.Width - (_VScroll.Visible ? _VScroll.Width : 0);
            int hauteurVue = ClientSize.Height - (_HScroll.Visible ? _HScroll.Height : 0);
            g.SetClip(new Rectangle(0, _TailleHeader, largeurVue, Math.Max(0, hauteurVue - _TailleHeader)));
            using (var grille = new Pen(ColorGrille))
            {
                for (int r = 0; r < page && _Premier + r < _Items.Count; r++)
                {
                    int indice = _Premier + r;
                    BListViewItem item = _Items[indice];
                    int y = _TailleHeader + r * _Tailleligne;
                    var ligne = new Rectangle(0, y, largeurVue, _Tailleligne);
                    bool pair = !UneLigneSur_2 || indice % 2 == 0;
                    Color fond = pair ? BackColor_ligne1 : BackColor_ligne2;
                    Color texte = pair ? ForeColor_ligne1 : ForeColor_ligne2;
                    bool choisie = item == _ItemSelect || _MultiSelect.Contains(item);
                    if (choisie)
                        fond = ColorSelectFond;
                    else if (item == _Survol)
                        fond = ColorPreSelectFond;
                    if (!Enabled)
                        texte = ColorDisable;
                    using (var b = new SolidBrush(fond))
                        g.FillRectangle(b, ligne);

                    int x = -_HScroll.Value;
                    for (int ci = 0; ci < _Columns.Count; ci++)
                    {
                        BColumnHeader col = _Columns[ci];
                        if (!col.Visible)
                            continue;
                        var cellule = new Rectangle(x, y, col.Width, _Tailleligne);
                        x += col.Width;
                        if (cellule.Right < 0 || cellule.Left > largeurVue)
                            continue;
                        _DessinerCellule(g, col, item, item.Module(ci), cellule, texte, choisie);
                        g.DrawLine(grille, cellule.Right - 1, cellule.Top, cellule.Right - 1, cellule.Bottom - 1);
                    }
                    g.DrawLine(grille, 0, ligne.Bottom - 1, largeurVue, ligne.Bottom - 1);
                    if (choisie)
                    {
                        using (var p = new Pen(ColorSelectContour))
                            g.DrawRectangle(p, 0, y, largeurVue - 1, _Tailleligne - 1);
                    }
                }
            }
            if (!string.IsNullOrEmpty(_Message))
            {
                TextRenderer.DrawText(g, _Message, Font, new Rectangle(0, _TailleHeader, largeurVue, Math.Max(0, hauteurVue - _TailleHeader)),
                    _MessageErreur ? Color.Red : SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
            g.ResetClip();
            base.OnPaint(e);
        }

        void _DessinerCellule(Graphics g, BColumnHeader Col, BListViewItem Item, BListViewModule Module, Rectangle Cellule, Color Texte, bool Choisie)
        {
            Rectangle zone = Cellule;
            Font police = (Choisie ? Col.SFont : null) ?? Col.ColFont ?? Font;
            Color couleur = Enabled && Col.ColForeColor != Color.Empty && Col.ColForeColor != Color.Black ? Col.ColForeColor : Texte;
            BStyle style = _Style(Module);
            if (style != null && !style.EcritureStyleDefaut)
            {
                police = (Choisie ? style.SelectFont : style.Font) ?? police;
                couleur = Choisie ? style.SelectForeColor : style.ForeColor;
                if (!Choisie)
                {
                    using (var b = new SolidBrush(style.BackColor))
                        g.FillRectangle(b, Cellule.X, Cellule.Y, Cellule.Width - 1, Cellule.Height - 1);
                }
            }
            zone.X += Col.MargeColumn.Left;
            zone.Width -= Col.MargeColumn.Left + Col.MargeColumn.Width;

            if (Col == TreeColumn)
            {
                if (Item.Enfants.Count > 0)
                {
                    Rectangle bouton = _ZoneArbre(Col, Cellule, Item);
                    g.FillRectangle(SystemBrushes.Window, bouton);
                    g.DrawRectangle(SystemPens.ControlDark, bouton);
                    g.DrawLine(SystemPens.ControlText, bouton.X + 2, bouton.Y + 4, bouton.X + 6, bouton.Y + 4);
                    if (!Item.Ouvert)
                        g.DrawLine(SystemPens.ControlText, bouton.X + 4, bouton.Y + 2, bouton.X + 4, bouton.Y + 6);
                }
                int retrait = (Item.Niveau + 1) * LargeurNiveau;
                zone.X += retrait;
                zone.Width -= retrait;
            }
            if (Col.CheckBox && Module != null)
            {
                Rectangle c = _ZoneCase(Col, Cellule, Item);
                ButtonState etat = Module.Check == CheckState.Unchecked ? ButtonState.Normal : ButtonState.Checked;
                if (Module.Check == CheckState.Indeterminate || !Enabled)
                    etat |= ButtonState.Inactive;
                ControlPaint.DrawCheckBox(g, c, etat | ButtonState.Flat);
                int retrait = c.Right + 3 - zone.X;
                zone.X += retrait;
                zone.Width -= retrait;
            }
            Image image = _ImageStyle(style);
            if (image != null)
            {
                int taille = Math.Min(style.IconSize, Cellule.Height - 2);
                g.DrawImage(image, new Rectangle(zone.X + 1, Cellule.Y + (Cellule.Height - taille) / 2, taille, taille));
                zone.X += taille + 3;
                zone.Width -= taille + 3;
            }
            if (zone.Width <= 0)
                return;
            string texte = Col.TexteCellule(Item, Module);
            TextRenderer.DrawText(g, texte, police, zone, couleur, _Format(Col.ColAlign) | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
        }

        static TextFormatFlags _Format(ContentAlignment Alignement)
        {
            TextFormatFlags f = TextFormatFlags.VerticalCenter;
            switch (Alignement)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    f |= TextFormatFlags.HorizontalCenter;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    f |= TextFormatFlags.Right;
                    break;
            }
            return f;
        }

        #endregion

        #region Souris et clavier

        /// <summary>
        /// Indice de la ligne affichée sous un point (coordonnées client), -1 si aucune.
        /// </summary>
        internal int IndiceEn(Point Client)
        {
            if (Client.Y < _TailleHeader)
                return -1;
            int i = _Premier + (Client.Y - _TailleHeader) / _Tailleligne;
            return i < _Items.Count ? i : -1;
        }

        /// <summary>
        /// Colonne sous une abscisse (coordonnées client) et sa cellule pour la ligne d'indice Ligne.
        /// </summary>
        int _ColonneEn(int X, int Ligne, out Rectangle Cellule)
        {
            int x = -_HScroll.Value;
            int y = _TailleHeader + (Ligne - _Premier) * _Tailleligne;
            for (int ci = 0; ci < _Columns.Count; ci++)
            {
                BColumnHeader col = _Columns[ci];
                if (!col.Visible)
                    continue;
                if (X >= x && X < x + col.Width)
                {
                    Cellule = new Rectangle(x, y, col.Width, _Tailleligne);
                    return ci;
                }
                x += col.Width;
            }
            Cellule = Rectangle.Empty;
            return -1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int indice = IndiceEn(e.Location);
            if (indice < 0 || e.Button != MouseButtons.Left)
                return;
            BListViewItem item = _Items[indice];
            Rectangle cellule;
            int ci = _ColonneEn(e.X, indice, out cellule);
            if (ci >= 0)
            {
                BColumnHeader col = _Columns[ci];
                if (col == TreeColumn && item.Enfants.Count > 0)
                {
                    Rectangle bouton = _ZoneArbre(col, cellule, item);
                    bouton.Inflate(3, 3);
                    if (bouton.Contains(e.Location))
                    {
                        _Basculer(item);
                        return;
                    }
                }
                if (col.CheckBox && item.Module(ci) != null && _ZoneCase(col, cellule, item).Contains(e.Location))
                {
                    _Choisir(item, false, false);
                    BasculerCase(item, ci);
                    return;
                }
            }
            _Choisir(item, (ModifierKeys & Keys.Control) != 0, (ModifierKeys & Keys.Shift) != 0);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int indice = IndiceEn(e.Location);
            BListViewItem survol = indice >= 0 ? _Items[indice] : null;
            if (survol != _Survol)
            {
                _Survol = survol;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_Survol != null)
            {
                _Survol = null;
                Invalidate();
            }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            Point p = PointToClient(MousePosition);
            int indice = IndiceEn(p);
            if (indice >= 0 && TreeColumn != null && _Items[indice].Enfants.Count > 0)
            {
                Rectangle cellule;
                int ci = _ColonneEn(p.X, indice, out cellule);
                if (ci >= 0 && _Columns[ci] == TreeColumn && !(_Columns[ci].CheckBox && _ZoneCase(_Columns[ci], cellule, _Items[indice]).Contains(p)))
                    _Basculer(_Items[indice]);
            }
            base.OnDoubleClick(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Home:
                case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int nb = _Items.Count;
            if (nb == 0)
                return;
            int i = Selected;
            int page = Math.Max(1, _LignesAffichables());
            int cible = i;
            switch (e.KeyCode)
            {
                case Keys.Up: cible = Math.Max(0, i - 1); break;
                case Keys.Down: cible = Math.Min(nb - 1, i + 1); break;
                case Keys.PageUp: cible = Math.Max(0, i - page); break;
                case Keys.PageDown: cible = Math.Min(nb - 1, i + page); break;
                case Keys.Home: cible = 0; break;
                case Keys.End: cible = nb - 1; break;
                case Keys.Left:
                    if (i >= 0 && _Items[i].Ouvert && _Items[i].Enfants.Count > 0)
                        _Basculer(_Items[i]);
                    return;
                case Keys.Right:
                    if (i >= 0 && !_Items[i].Ouvert)
                        _Basculer(_Items[i]);
                    return;
                case Keys.Space:
                    if (i >= 0)
                    {
                        int ci = _Columns.FindIndex(c => c.CheckBox && c.Visible);
                        if (ci >= 0 && _Items[i].Module(ci) != null)
                            BasculerCase(_Items[i], ci);
                    }
                    return;
                default:
                    return;
            }
            e.Handled = true;
            if (cible != i && cible >= 0)
                _Choisir(_Items[cible], false, e.Shift);
        }

        void _Basculer(BListViewItem Item)
        {
            if (Item.Ouvert)
                Item.CloseTree();
            else
                Item.OpenTree();
        }

        /// <summary>
        /// Coche ou décoche la case d'une cellule comme un clic de l'utilisateur. Dans la
        /// colonne de l'arbre, la branche suit et les parents prennent l'état de leurs
        /// enfants ; TreeCheckStateChange est levé pour chaque ligne changée.
        /// </summary>
        internal void BasculerCase(BListViewItem Item, int Colonne)
        {
            BListViewModule module = Item.Module(Colonne);
            CheckState nouveau = module.Check == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
            module.Check = nouveau;
            if (TreeColumn != null && _Columns.IndexOf(TreeColumn) == Colonne)
            {
                var changees = new List<BListViewItem> { Item };
                _CocherBranche(Item.Enfants, Colonne, nouveau, changees);
                foreach (BListViewItem c in changees)
                {
                    if (TreeCheckStateChange != null)
                        TreeCheckStateChange(this, new TreeCheckStateChangeEventArgs(c));
                }
                _EtatParents(Item.Parent, Colonne);
                // Les gestionnaires ont pu remettre des cases : les branches reprennent l'état de leurs enfants.
                foreach (BListViewItem c in changees)
                {
                    if (c.Enfants.Count > 0)
                        _EtatBranche(c, Colonne);
                }
                _EtatParents(Item.Parent, Colonne);
            }
            Invalidate();
            if (EvCheckBoxChange != null)
                EvCheckBoxChange(this, new EventArgsCheckBox(Item, Colonne, module.Check));
        }

        static void _CocherBranche(List<BListViewItem> Enfants, int Colonne, CheckState Etat, List<BListViewItem> Changees)
        {
            foreach (BListViewItem e in Enfants)
            {
                BListViewModule m = e.Module(Colonne);
                if (m != null && m.Check != Etat)
                {
                    m.Check = Etat;
                    Changees.Add(e);
                }
                _CocherBranche(e.Enfants, Colonne, Etat, Changees);
            }
        }

        static CheckState _EtatBranche(BListViewItem Item, int Colonne)
        {
            BListViewModule m = Item.Module(Colonne);
            if (Item.Enfants.Count == 0)
                return m == null ? CheckState.Unchecked : m.Check;
            bool coche = false, decoche = false;
            foreach (BListViewItem e in Item.Enfants)
            {
                CheckState s = _EtatBranche(e, Colonne);
                if (s != CheckState.Unchecked) coche = true;
                if (s != CheckState.Checked) decoche = true;
            }
            CheckState etat = coche && decoche ? CheckState.Indeterminate : (coche ? CheckState.Checked : CheckState.Unchecked);
            if (m != null)
                m.Check = etat;
            return etat;
        }

        /// <summary>
        /// Les lignes à enfants de la colonne d'arbre prennent l'état coché de leurs enfants.
        /// </summary>
        internal void RecalculerCasesArbre()
        {
            if (TreeColumn == null || !TreeColumn.CheckBox)
                return;
            int colonne = _Columns.IndexOf(TreeColumn);
            if (colonne < 0)
                return;
            foreach (BListViewItem r in _Items.Racines)
                _EtatBranche(r, colonne);
            Invalidate();
        }

        static void _EtatParents(BListViewItem Parent, int Colonne)
        {
            for (BListViewItem p = Parent; p != null; p = p.Parent)
                _EtatBranche(p, Colonne);
        }

        #endregion
    }
}
