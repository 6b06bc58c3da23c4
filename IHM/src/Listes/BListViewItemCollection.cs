/*
 * Lignes d'une BListView rangées en arbre. Count, l'indexeur et l'énumération
 * parcourent les lignes affichées (celles dont toutes les branches parentes sont
 * ouvertes), ListTree toutes les lignes, dans l'ordre de l'arbre.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Listes
{
    public class BListViewItemCollection : IEnumerable<BListViewItem>
    {
        internal BListView Owner;
        readonly List<BListViewItem> _Racines = new List<BListViewItem>();

        // Lignes affichées, et pour chacune la liste de ses sœurs et sa place dans celle-ci.
        List<BListViewItem> _Visibles;
        List<KeyValuePair<List<BListViewItem>, int>> _Places;

        public BListViewItemCollection()
        {
        }

        internal BListViewItemCollection(BListView Owner)
        {
            this.Owner = Owner;
        }

        internal void Invalider()
        {
            _Visibles = null;
            _Places = null;
            if (Owner != null)
                Owner.ItemsModifies();
        }

        List<BListViewItem> Visibles
        {
            get
            {
                if (_Visibles == null)
                {
                    var visibles = new List<BListViewItem>();
                    var places = new List<KeyValuePair<List<BListViewItem>, int>>();
                    _Parcourir(_Racines, visibles, places, true);
                    _Visibles = visibles;
                    _Places = places;
                }
                return _Visibles;
            }
        }

        static void _Parcourir(List<BListViewItem> Freres, List<BListViewItem> Sortie, List<KeyValuePair<List<BListViewItem>, int>> Places, bool SeulementOuverts)
        {
            for (int i = 0; i < Freres.Count; i++)
            {
                BListViewItem item = Freres[i];
                Sortie.Add(item);
                if (Places != null)
                    Places.Add(new KeyValuePair<List<BListViewItem>, int>(Freres, i));
                if (!SeulementOuverts || item.Ouvert)
                    _Parcourir(item.Enfants, Sortie, Places, SeulementOuverts);
            }
        }

        void _Attacher(BListViewItem Item, BListViewItem Parent)
        {
            Item.Parent = Parent;
            Item.Collection = this;
        }

        public int Count
        {
            get { return Visibles.Count; }
        }

        public BListViewItem this[int Index]
        {
            get { return Visibles[Index]; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                List<BListViewItem> visibles = Visibles;
                if (Index < 0 || Index >= visibles.Count)
                    throw new ArgumentOutOfRangeException("Index");
                KeyValuePair<List<BListViewItem>, int> place = _Places[Index];
                BListViewItem ancien = place.Key[place.Value];
                place.Key[place.Value] = value;
                _Attacher(value, ancien.Parent);
                Invalider();
            }
        }

        /// <summary>
        /// Toutes les lignes, branches fermées comprises, dans l'ordre de l'arbre.
        /// </summary>
        public IEnumerable<BListViewItem> ListTree
        {
            get
            {
                var toutes = new List<BListViewItem>();
                _Parcourir(_Racines, toutes, null, false);
                return toutes;
            }
        }

        internal List<BListViewItem> Racines
        {
            get { return _Racines; }
        }

        public void Clear()
        {
            foreach (BListViewItem item in ListTree)
                item.Collection = null;
            _Racines.Clear();
            Invalider();
        }

        /// <summary>
        /// Ajoute une ligne racine à la fin.
        /// </summary>
        public void Add(BListViewItem Item)
        {
            _Attacher(Item, null);
            _Racines.Add(Item);
            Invalider();
        }

        /// <summary>
        /// Insère une ligne devant la ligne affichée d'indice Index, au même niveau
        /// qu'elle ; à la fin des racines si Index vaut Count.
        /// </summary>
        public void Insert(int Index, BListViewItem Item)
        {
            List<BListViewItem> visibles = Visibles;
            if (Index < 0 || Index > visibles.Count)
                throw new ArgumentOutOfRangeException("Index");
            if (Index == visibles.Count)
            {
                Add(Item);
                return;
            }
            KeyValuePair<List<BListViewItem>, int> place = _Places[Index];
            BListViewItem voisin = place.Key[place.Value];
            place.Key.Insert(place.Value, Item);
            _Attacher(Item, voisin.Parent);
            Invalider();
        }

        /// <summary>
        /// Retire une ligne et sa branche.
        /// </summary>
        public void Remove(BListViewItem Item)
        {
            List<BListViewItem> freres = Item.Parent == null ? _Racines : Item.Parent.Enfants;
            if (freres.Remove(Item))
            {
                Item.Collection = null;
                Item.Parent = null;
                Invalider();
            }
        }

        /// <summary>
        /// Ajoute une ligne à la fin des enfants de Parent (en racine si Parent est
        /// null) ; Open dit si sa branche est ouverte.
        /// </summary>
        public void AddTree(BListViewItem Item, BListViewItem Parent, bool Open)
        {
            Item.Ouvert = Open;
            if (Parent == null)
            {
                Add(Item);
                return;
            }
            _Attacher(Item, Parent);
            Parent.Enfants.Add(Item);
            Invalider();
        }

        public int IndexOf(BListViewItem Item)
        {
            return Visibles.IndexOf(Item);
        }

        public IEnumerator<BListViewItem> GetEnumerator()
        {
            // Une copie : l'appelant peut modifier la collection pendant le parcours.
            return new List<BListViewItem>(Visibles).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
