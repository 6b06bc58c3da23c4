/*
 * Ligne d'une BListView : ses cellules (data, une par colonne puis la référence
 * et l'état de quarantaine), un objet libre (Tag), et sa place dans
 * l'arborescence (niveau, parent, enfants, ouverte ou fermée).
 */
using System.Collections.Generic;
using RepCommon;

namespace Listes
{
    public class BListViewItem : IDonneeTransform
    {
        public BListViewModule[] data;
        public object Tag;

        internal BListViewItem Parent;
        internal readonly List<BListViewItem> Enfants = new List<BListViewItem>();
        internal bool Ouvert = true;
        internal BListViewItemCollection Collection;

        public BListViewItem(params BListViewModule[] Modules)
        {
            data = Modules ?? new BListViewModule[0];
        }

        /// <summary>
        /// Profondeur dans l'arborescence (0 pour une ligne racine).
        /// </summary>
        public int Niveau
        {
            get { return Parent == null ? 0 : Parent.Niveau + 1; }
        }

        /// <summary>
        /// Ferme la branche : les enfants ne sont plus affichés.
        /// </summary>
        public void CloseTree()
        {
            if (Ouvert)
            {
                Ouvert = false;
                if (Collection != null)
                    Collection.Invalider();
            }
        }

        internal void OpenTree()
        {
            if (!Ouvert)
            {
                Ouvert = true;
                if (Collection != null)
                    Collection.Invalider();
            }
        }

        /// <summary>
        /// Cellule d'indice Index, ou null si la ligne en a moins.
        /// </summary>
        internal BListViewModule Module(int Index)
        {
            if (data == null || Index < 0 || Index >= data.Length)
                return null;
            return data[Index];
        }
    }
}
