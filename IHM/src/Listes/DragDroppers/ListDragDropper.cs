/*
 * Composant qui permet de réordonner les lignes d'une BListView (ParentListView)
 * en les glissant : la ligne choisie est déposée à la place de la ligne visée.
 * Avec RestrictMode.OnlyInternal, seules les lignes de la même liste sont
 * acceptées. DragDropCompletedSuccessfully est levé après chaque dépôt.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Listes.DragDroppers
{
    public class ListDragDropper : Component
    {
        public enum RestrictMode
        {
            None,
            OnlyInternal
        }

        BListView _ParentListView;
        Rectangle _ZoneDepart = Rectangle.Empty;

        public event DragEventHandler DragDropCompletedSuccessfully;

        public ListDragDropper()
        {
        }

        public ListDragDropper(IContainer Container)
            : this()
        {
            Container.Add(this);
        }

        [DefaultValue(RestrictMode.OnlyInternal)]
        public RestrictMode Restriction { get; set; } = RestrictMode.OnlyInternal;

        /// <summary>
        /// Liste dont les lignes se réordonnent (null : aucune).
        /// </summary>
        [DefaultValue(null)]
        public BListView ParentListView
        {
            get { return _ParentListView; }
            set
            {
                if (_ParentListView == value)
                    return;
                if (_ParentListView != null)
                {
                    _ParentListView.MouseDown -= _MouseDown;
                    _ParentListView.MouseMove -= _MouseMove;
                    _ParentListView.MouseUp -= _MouseUp;
                    _ParentListView.DragOver -= _DragOver;
                    _ParentListView.DragDrop -= _DragDrop;
                }
                _ParentListView = value;
                if (_ParentListView != null)
                {
                    _ParentListView.AllowDrop = true;
                    _ParentListView.MouseDown += _MouseDown;
                    _ParentListView.MouseMove += _MouseMove;
                    _ParentListView.MouseUp += _MouseUp;
                    _ParentListView.DragOver += _DragOver;
                    _ParentListView.DragDrop += _DragDrop;
                }
            }
        }

        /// <summary>
        /// Ce que porte un glissement : la ligne et sa liste.
        /// </summary>
        class Glissement
        {
            public BListView Liste;
            public BListViewItem Ligne;
        }

        void _MouseDown(object sender, MouseEventArgs e)
        {
            _ZoneDepart = Rectangle.Empty;
            if (e.Button == MouseButtons.Left && _ParentListView.IndiceEn(e.Location) >= 0)
            {
                Size d = SystemInformation.DragSize;
                _ZoneDepart = new Rectangle(e.X - d.Width / 2, e.Y - d.Height / 2, d.Width, d.Height);
            }
        }

        void _MouseUp(object sender, MouseEventArgs e)
        {
            _ZoneDepart = Rectangle.Empty;
        }

        void _MouseMove(object sender, MouseEventArgs e)
        {
            if (_ZoneDepart == Rectangle.Empty || (e.Button & MouseButtons.Left) == 0 || _ZoneDepart.Contains(e.Location))
                return;
            _ZoneDepart = Rectangle.Empty;
            BListViewItem ligne = _ParentListView.SelectedItem;
            if (ligne == null)
                return;
            _ParentListView.DoDragDrop(new Glissement { Liste = _ParentListView, Ligne = ligne }, DragDropEffects.Move);
        }

        Glissement _Donnee(DragEventArgs e)
        {
            Glissement g = e.Data.GetData(typeof(Glissement)) as Glissement;
            if (g == null)
                return null;
            if (Restriction == RestrictMode.OnlyInternal && g.Liste != _ParentListView)
                return null;
            return g;
        }

        void _DragOver(object sender, DragEventArgs e)
        {
            e.Effect = _Donnee(e) != null ? DragDropEffects.Move : DragDropEffects.None;
        }

        void _DragDrop(object sender, DragEventArgs e)
        {
            Glissement g = _Donnee(e);
            if (g == null)
                return;
            BListView liste = _ParentListView;
            int cible = liste.IndiceEn(liste.PointToClient(new Point(e.X, e.Y)));
            int depart = liste.Items.IndexOf(g.Ligne);
            if (cible < 0)
                cible = liste.Items.Count - 1;
            if (depart == cible)
                return;
            liste.BeginUpdate();
            try
            {
                if (g.Liste != liste)
                    g.Liste.Items.Remove(g.Ligne);
                else
                    liste.Items.Remove(g.Ligne);
                if (cible > liste.Items.Count)
                    cible = liste.Items.Count;
                liste.Items.Insert(cible, g.Ligne);
            }
            finally
            {
                liste.EndUpdate();
            }
            liste.Selected = liste.Items.IndexOf(g.Ligne);
            if (DragDropCompletedSuccessfully != null)
                DragDropCompletedSuccessfully(this, e);
        }
    }
}
