/*
 * Arguments et délégués des événements des listes : case cochée par
 * l'utilisateur, liste construite, création, modification ou suppression
 * demandée par les boutons d'une liste.
 */
using System;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Case d'une cellule cochée ou décochée par l'utilisateur.
    /// </summary>
    public class EventArgsCheckBox : EventArgs
    {
        public readonly BListViewItem Item;
        public readonly int Colonne;
        public readonly CheckState Check;

        public EventArgsCheckBox(BListViewItem Item, int Colonne, CheckState Check)
        {
            this.Item = Item;
            this.Colonne = Colonne;
            this.Check = Check;
        }
    }

    public class EventBrowseArgs : EventArgs
    {
    }

    public delegate void EventBrowse(object sender, EventBrowseArgs e);

    /// <summary>
    /// Demande de création, modification ou suppression : la référence de la ligne
    /// choisie, les états de quarantaine des lignes choisies ; Cancel arrête la demande.
    /// </summary>
    public class BrowseEventDataArgs : EventArgs
    {
        public bool Cancel = false;
        public object ChampDeSelection;
        public object[] Quarantaines = new object[0];
    }

    public delegate void EventData(object sender, BrowseEventDataArgs e);
}
