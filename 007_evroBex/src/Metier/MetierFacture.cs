/*
 * Facture d'un ticket (table facture, une ligne par facture éditée sur un ticket) :
 * retrouvée par son ticket, et annulée quand le ticket l'est.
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
            facture.Load(ContexteMetier, new ChampWhere("facture", string.Format("facture.no_facture = (SELECT max(no_facture) FROM facture WHERE no_ligvte = {0} AND quarantaine = 0)", Convert.ToInt64(No_LigVte))));
            return facture;
        }

        public long? GetFactureNoLastFacture()
        {
            return (long?)_Facture["no_facture"];
        }

        /// <summary>
        /// Met la facture en quarantaine par le réplicateur.
        /// </summary>
        public void AnnulationFacture(ContexteMetier ContexteMetier, bool Differee)
        {
            ContexteMetier.SendToReplicateur(new InstructionQuarantaine("facture", Convert.ToString(GetFactureNoLastFacture()), RepCommon.TypeQuarantaine.Quarantaine), RepPriorities, RepCommon.Constantes.JobTypes.SimpleUpdate, null, Differee);
        }
    }
}
