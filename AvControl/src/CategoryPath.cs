/*
 * Builds a tree in which directory nodes hold a sorted child list and item nodes wrap an
 * ICategorizableItem, reading its title and image from it. Nodes are created only through
 * CreateDirectory and CreateItem and are linked with AddChild, which sets the parent and marks the
 * child list for re-sorting. Enumerating a directory sorts its children in place with SortingPath,
 * so GetAllItems and any foreach see directories first, then items, each by name. SaveChanges
 * walks down from a node and writes each editable item's ancestor path into the item's
 * CategoryPath.
 */
using System;
using System.Collections.Generic;

namespace AvControl
{

    public class CategoryPath : IEnumerable<CategoryPath>
    {
        /// <summary>
        /// Directory name and image; item nodes ignore these and read the wrapped object instead.
        /// </summary>
        private String _Nom;
        private String _Image;
        /// <summary>
        /// False marks the child list for re-sorting at the next enumeration; AddChild and renaming
        /// a child set it to false.
        /// </summary>
        private bool _IsChildSorted;

        /// <summary>
        /// Null for directories; its presence is what makes a node an item in IsDirectory,
        /// SearchChild and SortingPath.
        /// </summary>
        private TemplateObjet.Interfaces.ICategorizableItem _Object;

        private CategoryPath _Parent;
        /// <summary>
        /// Only directories get a list, and items keep it null, so AddChild, RemoveChild, searches
        /// and enumeration apply to directories only.
        /// </summary>
        private List<CategoryPath> _Childs;

        public CategoryPath Parent
        {
            get
            {
                return this._Parent;
            }
        }

        public String Nom
        {
            get
            {
                if (this._Object != null)
                    return this._Object.Titre;
                return this._Nom;
            }
            set
            {
                // Renaming an item goes to the wrapped object's Titre and is ignored unless the
                // object is editable; any accepted rename marks the parent's children unsorted.
                if (this._Object != null)
                {
                    if (this._Object.IsEditable == true)
                    {
                        this._Object.Titre = value;
                        if (this._Parent != null)
                            this._Parent._IsChildSorted = false;
                    }
                }
                else
                {
                    this._Nom = value;
                    if (this._Parent != null)
                        this._Parent._IsChildSorted = false;
                }
            }
        }

        private bool _IsEnabled = true;
        public bool IsEnabled
        {
            get
            {
                // Directories always report enabled; the setter below stores a value for items
                // only.
                return (this._Object == null || this._IsEnabled);
            }
            set
            {
                if (this._Object != null)
                    this._IsEnabled = value;
            }
        }

        public String Image
        {
            get
            {
                if (this._Object != null)
                    return this._Object.Image;
                return this._Image;
            }
            set
            {
                if (this._Object == null)
                    this._Image = value;
            }
        }

        public bool IsDirectory
        {
            get
            {
                if (this._Object != null)
                    return false;
                return true;
            }
        }

        public String CompleteId
        {
            // Joins ancestor ids with '/', using an item's Id or a directory's name, and an
            // unnamed root adds nothing: a directory "A" holding item id 12 gives "A/12" under an
            // unnamed root and "R/A/12" under root "R".
            get
            {
                String Buido = "";
                if (this._Parent != null)
                    Buido += this._Parent.CompleteId;
                if (Buido != "")
                    Buido += "/";

                if (this._Object != null)
                    Buido += this._Object.Id;
                else if(this._Nom != "")
                    Buido += this._Nom;

                return Buido;
            }
        }

        public TemplateObjet.Interfaces.ICategorizableItem Object
        {
            get
            {
                return this._Object;
            }
        }

        /// <summary>
        /// Private so nodes come only from the factory methods, which set up the right fields for
        /// each kind.
        /// </summary>
        CategoryPath()
        {
        }

        public bool HaveChilds()
        {
            if(this._Childs != null && this._Childs.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Comparison for List.Sort: nulls go last, directories before items, then names by
        /// culture-sensitive String.CompareTo with a null name treated as empty.
        /// </summary>
        public static int SortingPath(CategoryPath A, CategoryPath B)
        {
            if (A == null && B == null)
                return 0;
            if (A == null && B != null)
                return 1;
            if (A != null && B == null)
                return -1;
            //A n'est pas null, B non plus
            //S'il sont du même type, on compare en alphabétique sur les noms
            if (A.IsDirectory == true && B.IsDirectory == false)
                return -1;
            if (B.IsDirectory == true && A.IsDirectory == false)
                return 1;
            if (A.Nom != null)
                return A.Nom.CompareTo(B.Nom == null ? "" : B.Nom);

            return "".CompareTo(B.Nom == null ? "" : B.Nom);
        }

        /// <summary>
        /// Linear scan of direct children only, matching exact name and kind; when names repeat,
        /// the first in list order wins.
        /// </summary>
        private CategoryPath SearchChild(String Name, bool Directory)
        {
            foreach (CategoryPath Each in this._Childs)
            {
                if (Each.Nom == Name && (Each._Object == null) == Directory)
                    return Each;
            }
            return null;
        }

        public TemplateObjet.Interfaces.ICategorizableItem[] GetAllItems()
        {
            List<TemplateObjet.Interfaces.ICategorizableItem> Entries = new List<TemplateObjet.Interfaces.ICategorizableItem>();
            this._GetAllItems(this, Entries);
            return Entries.ToArray();
        }

        /// <summary>
        /// Depth-first walk; foreach goes through GetEnumerator, so each directory is sorted first
        /// and items come out in display order.
        /// </summary>
        void _GetAllItems(CategoryPath Entry, List<TemplateObjet.Interfaces.ICategorizableItem> LookedItems)
        {
            if (Entry.Object != null)
                LookedItems.Add(Entry.Object);
            else
                foreach (CategoryPath Each in Entry)
            {
                this._GetAllItems(Each, LookedItems);
            }
        }

        public CategoryPath SearchDirectory(String DirectoryName)
        {
            return this.SearchChild(DirectoryName, true);
        }

        public CategoryPath SearchEntry(String EntryName)
        {
            return this.SearchChild(EntryName, false);
        }

        /// <summary>
        /// Depth-first search over the stored child order, returning the first item whose Id
        /// matches; a directory is never itself returned.
        /// </summary>
        public CategoryPath SearchRecursiveEntryById(String Id)
        {
            if(this.IsDirectory == false)
            {
                if (this._Object.Id == Id)
                    return this;
            }
            else
            {
                foreach(CategoryPath Each in this._Childs)
                {
                    CategoryPath Test = Each.SearchRecursiveEntryById(Id);
                    if (Test != null)
                        return Test;
                }
            }
            return null;
        }

        public void AddChild(CategoryPath ChildToAdd)
        {
            // Adding the same node twice is ignored; a new child gets this node as parent and the
            // list is marked unsorted.
            if(this._Childs.Contains(ChildToAdd) == false)
            {
                ChildToAdd._Parent = this;
                this._Childs.Add(ChildToAdd);
                this._IsChildSorted = false;
            }
        }

        public void RemoveChild(CategoryPath ChildToRemove)
        {
            Int32 Index = this._Childs.IndexOf(ChildToRemove);
            if(Index >= 0)
                this._Childs.RemoveAt(Index);
        }

        public void SaveChanges()
        {
            if(this._Object != null)
            {
                if(this._Object.IsEditable == true)
                {
                    // Builds the path from ancestor names, root first, each followed by '/': an
                    // item under "Outils" under root "Stock" gets "Stock/Outils/".
                    System.Text.StringBuilder Builder = new System.Text.StringBuilder();
                    CategoryPath Actual = this;
                    while(Actual.Parent != null)
                    {
                        Builder.Insert(0, '/');
                        Builder.Insert(0, Actual.Parent.Nom);
                        Actual = Actual.Parent;
                    }
                    this._Object.CategoryPath = Builder.ToString();
                }
            }
            else
            {
                // Directories only recurse, so calling this on the root writes the paths of every
                // editable item in the tree.
                foreach (CategoryPath Each in this._Childs)
                    Each.SaveChanges();
            }
        }

#region Static

        public static CategoryPath CreateDirectory(String Nom, String Image)
        {
            // Directories get an empty child list; items get none and keep the enabled flag given
            // at creation.
            return new CategoryPath() { _Nom = Nom, _Image = Image, _Childs = new List<CategoryPath>() };
        }

        public static CategoryPath CreateItem(TemplateObjet.Interfaces.ICategorizableItem Object, bool IsEnabled)
        {
            return new CategoryPath() { _Object = Object, _IsEnabled = IsEnabled };
        }

#endregion

#region GetEnumerator

        public IEnumerator<CategoryPath> GetEnumerator()
        {
            // Sorts the stored list in place, which also changes the order that SearchChild and
            // SearchRecursiveEntryById walk.
            if(this._IsChildSorted == false)
            {
                this._Childs.Sort(SortingPath);
            }
            return _Childs.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (this._IsChildSorted == false)
            {
                this._Childs.Sort(SortingPath);
            }
            return _Childs.GetEnumerator();
        }

#endregion
    }
}
