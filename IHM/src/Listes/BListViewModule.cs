/*
 * Cellule d'une ligne de BListView : la donnée affichée, l'état de sa case à
 * cocher, son apparence (0 : normale, 2 et plus : le style StyleCase[Apparence - 2])
 * et un texte qui remplace l'affichage de la donnée.
 */
using System.Windows.Forms;

namespace Listes
{
    public class BListViewModule
    {
        public object donnee;
        public CheckState Check = CheckState.Unchecked;
        public int Apparence = 0;

        /// <summary>
        /// Texte affiché à la place de la donnée (null : la donnée mise en forme par sa colonne).
        /// </summary>
        public string Text = null;

        public BListViewModule()
        {
        }

        public BListViewModule(object Donnee)
        {
            donnee = Donnee;
        }

        public object Donnee
        {
            get { return donnee; }
            set { donnee = value; }
        }
    }
}
