/*
 * Colonnes d'une BListView (AddRange les attache à la liste) et styles de ses
 * cellules (StyleCase).
 */
using System.Collections.Generic;

namespace Listes
{
    public class BColumnHeaderCollection : List<BColumnHeader>
    {
        readonly BListView _Owner;

        internal BColumnHeaderCollection(BListView Owner)
        {
            _Owner = Owner;
        }

        public new void Add(BColumnHeader Colonne)
        {
            base.Add(Colonne);
            _Owner.AttacherColonne(Colonne);
        }

        public new void AddRange(IEnumerable<BColumnHeader> Colonnes)
        {
            foreach (BColumnHeader c in Colonnes)
                Add(c);
        }
    }

    public class BStyleCollection : List<BStyle>
    {
    }
}
