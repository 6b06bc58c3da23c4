/*
 * Liste d'objets en mémoire (BrowseMem<T>) : chaque objet de Liste donne une
 * ligne (son texte dans la première colonne, l'objet lui-même dans la cellule
 * qui suit les colonnes) que AppelLigneParLigne peut refaire. Le chargement de
 * Liste se fait ailleurs, souvent en tâche de fond : UIInformLoading,
 * UIInformLoaded et DisplayError l'affichent dans la liste depuis tout thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Listes
{
    public class BrowseMem<T> : ListeAvecBouton where T : new()
    {
        public delegate void TAppelLigneParLigne(List<T> Liste, T Donnee, BListViewItem Ligne);

        /// <summary>
        /// Levé pour chaque ligne construite : il peut en changer les cellules.
        /// </summary>
        public event TAppelLigneParLigne AppelLigneParLigne;

        /// <summary>
        /// Levé par GeneListe avant la construction des lignes : Liste peut y être mise à jour.
        /// </summary>
        public event EventHandler ApresGenerationList;

        /// <summary>
        /// Levé quand la liste change de taille, pour régler la largeur des colonnes.
        /// </summary>
        public event EventHandler EventResizeColonne;

        public BrowseMem()
        {
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<T> Liste { get; set; }

        /// <summary>
        /// Réglage gardé pour le concepteur.
        /// </summary>
        public bool isRGPD { get; set; }

        /// <summary>
        /// Ligne d'un objet : une cellule par colonne (le texte de l'objet dans la première),
        /// puis l'objet.
        /// </summary>
        BListViewItem _Ligne(T Donnee)
        {
            int nb = Math.Max(1, Columns.Count);
            var modules = new BListViewModule[nb + 1];
            modules[0] = new BListViewModule(Donnee == null ? "" : Donnee.ToString());
            for (int i = 1; i < nb; i++)
                modules[i] = new BListViewModule("");
            modules[nb] = new BListViewModule(Donnee);
            var ligne = new BListViewItem(modules);
            if (AppelLigneParLigne != null)
                AppelLigneParLigne(Liste, Donnee, ligne);
            return ligne;
        }

        /// <summary>
        /// Ajoute la ligne d'un objet à la fin de la liste (Liste n'est pas changée).
        /// </summary>
        public void AddLigne(T Donnee)
        {
            Items.Add(_Ligne(Donnee));
        }

        /// <summary>
        /// Reconstruit les lignes depuis Liste, après ApresGenerationList ; appelable de tout thread.
        /// </summary>
        public void GeneListe()
        {
            if (InvokeRequired)
            {
                if (IsHandleCreated && !IsDisposed)
                    Invoke(new Action(GeneListe));
                return;
            }
            if (ApresGenerationList != null)
                ApresGenerationList(this, EventArgs.Empty);
            GeneListeNonThread();
        }

        protected override void Refaire()
        {
            GeneListe();
        }

        /// <summary>
        /// Reconstruit les lignes depuis Liste sur le thread appelant, en gardant la ligne
        /// choisie si son objet est toujours là.
        /// </summary>
        public override void GeneListeNonThread()
        {
            object avant = null;
            BListViewItem choisie = SelectedItem;
            int nb = Math.Max(1, Columns.Count);
            if (choisie != null && choisie.Module(nb) != null)
                avant = choisie.Module(nb).donnee;
            var collection = new BListViewItemCollection();
            if (Liste != null)
            {
                foreach (T donnee in new List<T>(Liste))
                    collection.Add(_Ligne(donnee));
            }
            BeginUpdate();
            try
            {
                Items = collection;
                OnApresConstructionListe();
            }
            finally
            {
                EndUpdate();
            }
            int indice = -1;
            if (avant != null)
            {
                for (int i = 0; i < Items.Count && indice < 0; i++)
                {
                    BListViewModule m = Items[i].Module(nb);
                    if (m != null && avant.Equals(m.donnee))
                        indice = i;
                }
            }
            if (indice >= 0)
                Selected = indice;
            else
                OnSelectedIndexChanged();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (EventResizeColonne != null)
                EventResizeColonne(this, EventArgs.Empty);
        }

        /// <summary>
        /// Message de chargement au milieu de la liste.
        /// </summary>
        protected void UIInformLoading(string Message)
        {
            AfficherMessage(Message, false);
        }

        protected void UIInformLoaded()
        {
            AfficherMessage(null, false);
        }

        protected void DisplayError(string Message)
        {
            AfficherMessage(Message, true);
        }
    }
}
