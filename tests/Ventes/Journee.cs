using RepGestionBase;

namespace Tests.Ventes
{
    /// <summary>
    /// Ce que les tests de la journée de vente ajoutent au magasin de test (promotions, remise de fin de ticket,
    /// remise en banque à l'aveugle) et l'effacement de tout ce qu'ils ont écrit, magasin compris.
    /// </summary>
    public static class Journee
    {
        /// <summary>Le mode de règlement de la remise de fin de ticket (code « rfin »).</summary>
        public const long RemiseFin = Magasin.No + 16384 * 20;

        private static readonly string[] _Tables = { "entvte", "ligvte", "detvte", "tvavte", "modreg", "grandticket", "libelleproduit", "operations", "mappage",
            "monnaies", "magasin", "rev_entite", "groupe_taxe", "sous_famille", "modele", "critmod", "libtaille", "article", "code", "critcode", "collection",
            "reglement", "rev_reglement", "vendeur", "rev_user", "maxtable", "lotplan", "lotplanmagasin", "promogroup", "promounite", "remiseaveugle",
            "gestioncaisse", "entmvt", "ligmvt", "detmvt", "membre", "cachemembre", "carte", "si_entcdecli", "bon", "ligvtelien",
            "typecarte", "typecartemagasin", "codecarte" };

        /// <summary>Le mode de règlement de la remise de fin de ticket, qui porte les promotions.</summary>
        public static void AjouterRemiseFin(ContexteReplicateur Ctx)
        {
            int flag = (int)(RepCommon.ComportementReglement.ModeRemiseFin | RepCommon.ComportementReglement.AcceptRemise
                | RepCommon.ComportementReglement.RemiseAuto | RepCommon.ComportementReglement.Valider);
            Ctx.SqlExecute("INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, libellecourt, no_monnaies, flag) VALUES ({0}, 'rfin', 'Remise', 'Rem', {1}, {2})", RemiseFin, Magasin.No, flag);
            Ctx.SqlExecute("INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag) VALUES ({0}, {0}, 'rfin', 'Remise', {1}, {2})", RemiseFin, Magasin.No, flag);
        }

        public static void Vider(ContexteReplicateur Ctx)
        {
            Ctx.SqlExecute("DELETE FROM " + string.Join("; DELETE FROM ", _Tables));
        }
    }
}
