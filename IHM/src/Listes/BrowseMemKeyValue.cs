/*
 * Liste de paires libellé / valeur : le libellé dans la première colonne, la
 * valeur dans la cellule suivante. Donner Liste reconstruit les lignes ;
 * GeneListe(valeur) les reconstruit et choisit la ligne de cette valeur.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Listes
{
    public class BrowseMemKeyValue : ListeAvecBouton
    {
        List<Tuple<string, object>> _Liste = new List<Tuple<string, object>>();

        public BrowseMemKeyValue()
        {
        }

        /// <summary>
        /// Réglage gardé pour le concepteur.
        /// </summary>
        public int NBColonne { get; set; } = 1;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Tuple<string, object>> Liste
        {
            get { return _Liste; }
            set
            {
                _Liste = value ?? new List<Tuple<string, object>>();
                GeneListe(null);
            }
        }

        /// <summary>
        /// Reconstruit les lignes et choisit celle dont la valeur égale Valeur (aucune si null).
        /// </summary>
        public void GeneListe(object Valeur)
        {
            var collection = new BListViewItemCollection();
            BListViewItem choisie = null;
            foreach (Tuple<string, object> paire in _Liste)
            {
                var ligne = new BListViewItem(new BListViewModule(paire.Item1), new BListViewModule(paire.Item2));
                collection.Add(ligne);
                if (choisie == null && Valeur != null && Valeur.Equals(paire.Item2))
                    choisie = ligne;
            }
            Items = collection;
            OnApresConstructionListe();
            if (choisie != null)
                Selected = Items.IndexOf(choisie);
        }
    }
}
