/*
 * Facture d'un ticket (table facture, liée aux tickets par ligvtefacture) : la dernière
 * facture non annulée du ticket, annulée (t_annulation) quand le ticket l'est.
 */
using System;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace evroBex
{
    public class MetierFacture : CMetier
    {
        private TClassTable _Facture;

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Facture = new TClassTable(Parent, new TRefTable("facture"), ContexteCMetier);
            return new TClassTable[] { _Facture };
        }

        /// <summary>
        /// La dernière facture du ticket, ou une facture vide quand le ticket n'en a pas.
        /// </summary>
        public static MetierFacture ModifyFromNoLigVte(ContexteMetier ContexteMetier, string No_LigVte)
        {
            MetierFacture facture = new MetierFacture();
            facture.Load(ContexteMetier, new ChampWhere("facture", string.Format("facture.no_facture = (SELECT max(lf.no_facture) FROM ligvtefacture AS lf JOIN facture AS f USING(no_facture) WHERE lf.no_ligvte = {0} AND NOT f.t_annulation)", Convert.ToInt64(No_LigVte))));
            return facture;
        }

        public long? GetFactureNoLastFacture()
        {
            return (long?)_Facture["no_facture"];
        }

        /// <summary>
        /// Annule la facture par le réplicateur.
        /// </summary>
        public void AnnulationFacture(ContexteMetier ContexteMetier, bool Differee)
        {
            ContexteMetier.SendToReplicateur(new InsUpdateMagic("facture", new Field("t_annulation", true), GetFactureNoLastFacture()), RepPriorities, RepCommon.Constantes.JobTypes.SimpleUpdate, null, Differee);
        }
    }
}
