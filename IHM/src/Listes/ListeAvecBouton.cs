/*
 * Liste liée à ses boutons Créer, Modifier, Sélectionner, Supprimer (et
 * Cloner) : les boutons qui portent sur une ligne ne sont actifs que si une
 * ligne est choisie, et Créer, Modifier, Supprimer lèvent EventCreation,
 * EventModification, EventSuppression ; si la demande n'est pas annulée et qu'une
 * fiche de saisie est nommée (TypeFormSaisie), elle s'ouvre sur une nouvelle ligne ou
 * la ligne choisie, ou supprime celle-ci, puis la liste est refaite. La liste est
 * remplie par le délégué ThreadStart (GeneListeNonThread), puis ApresConstructionListe est levé.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Listes
{
    public class ListeAvecBouton : BListView
    {
        public delegate void TThreadStart(ref BListViewItem Selected, BListViewItemCollection Collect);

        Control _BCreer, _BModifier, _BSelect, _BSupprimer, _BClone;

        public event EventBrowse ApresConstructionListe;
        public event EventData EventCreation;
        public event EventData EventModification;
        public event EventData EventSuppression;

        public ListeAvecBouton()
        {
            SelectedIndexChanged += delegate { _EtatBoutons(); };
        }

        /// <summary>
        /// Remplit la liste : reçoit la ligne choisie (il peut en désigner une autre) et la collection vide.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TThreadStart ThreadStart { get; set; }

        /// <summary>
        /// Fiche de saisie des lignes (nom de type qualifié par l'assemblage d'un TemplateRecord.RecordSQLObject), "" : aucune.
        /// </summary>
        public string TypeFormSaisie { get; set; } = "";

        /// <summary>
        /// Réglage gardé pour le concepteur.
        /// </summary>
        public bool Quarantaine { get; set; }

        public Control BCreer
        {
            get { return _BCreer; }
            set { _Lier(ref _BCreer, value, _BCreer_Click); }
        }

        public Control BModifier
        {
            get { return _BModifier; }
            set { _Lier(ref _BModifier, value, _BModifier_Click); }
        }

        public Control BSelect
        {
            get { return _BSelect; }
            set { _Lier(ref _BSelect, value, null); }
        }

        public Control BSupprimer
        {
            get { return _BSupprimer; }
            set { _Lier(ref _BSupprimer, value, _BSupprimer_Click); }
        }

        public Control BClone
        {
            get { return _BClone; }
            set { _Lier(ref _BClone, value, null); }
        }

        void _Lier(ref Control Bouton, Control Nouveau, EventHandler Clic)
        {
            if (Bouton == Nouveau)
                return;
            if (Bouton != null && Clic != null)
                Bouton.Click -= Clic;
            Bouton = Nouveau;
            if (Bouton != null && Clic != null)
                Bouton.Click += Clic;
            _EtatBoutons();
        }

        /// <summary>
        /// Les boutons qui portent sur une ligne suivent le choix d'une ligne.
        /// </summary>
        void _EtatBoutons()
        {
            bool valide = SelectValide();
            foreach (Control b in new[] { _BModifier, _BSelect, _BSupprimer, _BClone })
            {
                if (b != null)
                    b.Enabled = valide;
            }
        }

        /// <summary>
        /// Arguments d'une demande : la référence de la ligne choisie (la cellule qui suit
        /// les colonnes) et l'état de quarantaine des lignes choisies (la cellule suivante).
        /// </summary>
        protected BrowseEventDataArgs ArgumentsDemande()
        {
            var args = new BrowseEventDataArgs();
            int nb = Columns.Count;
            BListViewItem choisie = SelectedItem;
            if (choisie != null && choisie.Module(nb) != null)
                args.ChampDeSelection = choisie.Module(nb).donnee;
            var lignes = GetMultiSelect();
            args.Quarantaines = new object[lignes.Count];
            for (int i = 0; i < lignes.Count; i++)
            {
                BListViewModule m = lignes[i].Module(nb + 1);
                args.Quarantaines[i] = m == null ? null : m.donnee;
            }
            return args;
        }

        /// <summary>
        /// Refait la liste après un enregistrement de sa fiche de saisie.
        /// </summary>
        protected virtual void Refaire()
        {
            GeneListeNonThread();
        }

        void _BCreer_Click(object sender, EventArgs e)
        {
            BrowseEventDataArgs args = ArgumentsDemande();
            if (EventCreation != null)
                EventCreation(this, args);
            if (!args.Cancel && TypeFormSaisie != "")
                TemplateRecord.RecordSQLObject.Ouvrir(TypeFormSaisie, "", FindForm(), Refaire);
        }

        void _BModifier_Click(object sender, EventArgs e)
        {
            if (!SelectValide())
                return;
            BrowseEventDataArgs args = ArgumentsDemande();
            if (EventModification != null)
                EventModification(this, args);
            if (!args.Cancel && TypeFormSaisie != "")
                TemplateRecord.RecordSQLObject.Ouvrir(TypeFormSaisie, Convert.ToString(args.ChampDeSelection), FindForm(), Refaire);
        }

        void _BSupprimer_Click(object sender, EventArgs e)
        {
            if (!SelectValide())
                return;
            BrowseEventDataArgs args = ArgumentsDemande();
            if (EventSuppression != null)
                EventSuppression(this, args);
            if (!args.Cancel && TypeFormSaisie != "")
                TemplateRecord.RecordSQLObject.Creer(TypeFormSaisie).Supprimer(FindForm(), Convert.ToString(args.ChampDeSelection), Convert.ToString(args.Quarantaines.Length > 0 ? args.Quarantaines[0] : "0"), r => Refaire());
        }

        /// <summary>
        /// Double-clic sur une ligne : le bouton Sélectionner s'il est lié, sinon Modifier.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (!SelectValide())
                return;
            Control b = _BSelect ?? _BModifier;
            if (b is Button && b.Enabled && b.Visible)
                ((Button)b).PerformClick();
            else if (b == _BModifier && b != null && b.Enabled)
                _BModifier_Click(b, EventArgs.Empty);
        }

        protected void OnApresConstructionListe()
        {
            RecalculerCasesArbre();
            if (ApresConstructionListe != null)
                ApresConstructionListe(this, new EventBrowseArgs());
            RecalculerCasesArbre();
            _EtatBoutons();
        }

        /// <summary>
        /// Reconstruit la liste sur le thread appelant avec ThreadStart, en gardant la
        /// ligne choisie si le délégué la remet.
        /// </summary>
        public virtual void GeneListeNonThread()
        {
            BListViewItem choisie = SelectedItem;
            var collection = new BListViewItemCollection();
            BeginUpdate();
            try
            {
                if (ThreadStart != null)
                    ThreadStart(ref choisie, collection);
                Items = collection;
                OnApresConstructionListe();
            }
            finally
            {
                EndUpdate();
            }
            int indice = choisie == null ? -1 : Items.IndexOf(choisie);
            if (indice >= 0)
                Selected = indice;
            else
                OnSelectedIndexChanged();
        }
    }
}
