/*
 * Tâche à traiter en magasin (table tache) : une vente internet à préparer, retrait en
 * magasin (click and collect) ou réservation d'articles, créée à la sauvegarde du ticket.
 */
using System;
using RepMetier;

namespace evroBex
{
    public class MetierTask : CMetier
    {
        public enum TypeTask
        {
            ReservationMrl = 1,
            ReservationProduit = 2
        }

        private TClassTable _Tache;

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Tache = new TClassTable(Parent, new TRefTable("tache"), ContexteCMetier);
            return new TClassTable[] { _Tache };
        }

        public long? NoLigVte
        {
            get { return (long?)_Tache["no_ligvte"]; }
            set { _Tache["no_ligvte"] = value; }
        }

        public long NoMagasin
        {
            get { return (long)_Tache["no_magasin"]; }
            set { _Tache["no_magasin"] = value; }
        }

        public string Libelle
        {
            get { return (string)_Tache["libelle"]; }
            set { _Tache["libelle"] = value; }
        }

        public DateTime DateModif
        {
            get { return (DateTime)_Tache["datemodif"]; }
            set { _Tache["datemodif"] = value; }
        }

        public TypeTask Typeent
        {
            get { return (TypeTask)(int)_Tache["typeent"]; }
            set { _Tache["typeent"] = (int)value; }
        }
    }
}
