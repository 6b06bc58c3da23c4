/*
 * Builds and refreshes five PostgreSQL materialized views that pre-aggregate ordered quantities,
 * delivered quantities, stock value, stock receipts and sales. Each view is grouped by brand,
 * collection and classification, and the last three are also split by store. The single static
 * method handles each view with three statements in order: create it if absent, create a unique
 * index on its grouping columns, then refresh it so its stored rows match the current tables. All
 * SQL goes through the replicator context's SQLExecute, and nothing is returned to the caller.
 */
using System.Runtime.ExceptionServices;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace norteRo.Utilitaire
{
    /// <summary>
    /// Holds only the static routine below and keeps no state of its own.
    /// </summary>
    public class MaterialView
    {
        /// <summary>
        /// Every view uses CREATE ... IF NOT EXISTS, so editing a query here has no effect on a
        /// database where the view already exists; the old definition keeps being refreshed until
        /// the view is dropped. The first view counts distinct order-line references and sums
        /// ordered quantity from ligcde and entcde. Classifications are rolled up through
        /// no_classificationlien, and only lines that pass the quarantine, cancellation, maj and
        /// season filters are kept.
        /// </summary>
        public static void traitement(RepGestionBase.ContexteReplicateur ctx)
        {
            //showroom
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_commande_N_Cde " +
                "AS SELECT COALESCE(count(distinct l.no_critmod), 0) as countref, COALESCE( sum(l.qt_cde) ,0) as qt_cde, m.no_marque, e.no_collection, no_classificationlien as  no_classification\r\n" +
                " FROM ligcde as l\r\n" +
                " LEFT JOIN entcde as e USING (no_entcde)\r\n" +
                " LEFT JOIN critmod as c USING (no_critmod)\r\n" +
                " LEFT JOIN modele as m USING (no_modele)\r\n" +
                " LEFT JOIN classification USING(no_classification)\r\n" +
                " WHERE c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and c.no_saison != 32768\r\n" +
                " GROUP BY m.no_marque, e.no_collection, no_classificationlien");
            // The unique index columns match the GROUP BY columns of the view above, so each
            // brand, collection and classification combination appears once. If the grouping
            // changes, the index must change too, or building it fails on duplicate keys.
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_commande_N_Cde ON _view_showroom_commande_N_Cde(no_collection, no_marque, no_classification);");
            // Refreshing right after the create and index steps fills the view with current data
            // on each run; a plain refresh blocks reads of the view while it rebuilds.
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_commande_N_Cde");

            // Uses the same grouping as the order view but sums delivered quantity from movement
            // lines, and adds an e.flag_type < 63 filter on movement headers.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_commande_N_Liv " +
                "AS SELECT COALESCE( sum(l.qt_liv) ,0) as qt_liv, m.no_marque, e.no_collection, no_classificationlien as no_classification\r\n" +
                " FROM ligmvt as l\r\n" +
                " LEFT JOIN entmvt as e USING (no_entmvt)\r\n" +
                " LEFT JOIN critmod as c USING (no_critmod)\r\n" +
                " LEFT JOIN modele as m USING (no_modele)\r\n" +
                " LEFT JOIN classification USING(no_classification)\r\n" +
                " WHERE c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63  and c.no_saison != 32768\r\n" +
                " GROUP BY m.no_marque, e.no_collection, no_classificationlien");
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_commande_N_Liv  ON _view_showroom_commande_N_Liv(no_collection, no_marque, no_classification);");
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_commande_N_Liv");

            // The inner query computes per-reference stock quantity and stock value (pamp times
            // stock) with window sums partitioned by reference, collection and store. DISTINCT
            // then collapses the repeated rows the joins produce, and the outer query sums those
            // per store, collection, classification and brand. Only articles with positive stock
            // are included.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_Hierarchie_stock " +
                "AS SELECT sum(pastock) as pastock, sum(stock) as stock, no_magasin, no_collection, no_classification, no_marque FROM (\r\n" +
                "SELECT distinct COALESCE(SUM(a.pamp* a.stock) OVER (PARTITION BY c.no_critmod, e.no_collection, a.no_magasin), 0)  as pastock,\r\n" +
                "COALESCE(SUM(a.stock)OVER (PARTITION BY c.no_critmod, e.no_collection, a.no_magasin), 0)  as stock,\r\n" +
                "a.no_magasin, e.no_collection, no_classificationlien as no_classification, no_marque\r\n" +
                "FROM entmvt as e\r\n" +
                "LEFT JOIN ligmvt USING(no_entmvt)\r\n" +
                "LEFT JOIN critmod as c USING(no_critmod)\r\n" +
                "LEFT JOIN article as a USING(no_critmod)\r\n" +
                "LEFT JOIN modele as m USING(no_modele)\r\n" +
                "LEFT JOIN classification USING(no_classification)\r\n" +
                "WHERE c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63 and c.no_saison != 32768 and a.stock > 0\r\n" +
                ") as dd\r\n" +
                "GROUP BY no_magasin, no_collection, no_classification, no_marque");

            // Store is part of the key here because the hierarchy views keep one row per store.
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_Hierarchie_stock ON _view_showroom_Hierarchie_stock(no_collection, no_marque, no_classification, no_magasin);");
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_Hierarchie_stock");

            // Sums received quantity from mvtdet rows with t_typeent 128 and positive qt_mvt whose
            // store movement is not cancelled and has maj above 1. A movement belongs to a
            // collection when its t_datevaleur falls from that collection's start date up to, but
            // not including, the next collection's start date. For the latest collection the
            // subquery finds no row, and the bound falls back to the fixed far-future date in the
            // query.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_Hierarchie_liv " +
                "AS  SELECT sum(recus) as recus, no_magasin, no_collection, no_classification, no_marque" +
                "\tFROM (\r\n" +
                "SELECT DISTINCT c.no_critmod, COALESCE(SUM(d.qt_mvt) OVER (PARTITION BY c.no_critmod, co.no_collection, a.no_magasin), 0) as recus,\r\n" +
                "a.no_magasin, co.no_collection, no_classificationlien as no_classification, no_marque\t\t\r\n" +
                "FROM entmvt as e\r\n" +
                "LEFT JOIN collection as co USING(no_collection)\r\n" +
                "LEFT JOIN ligmvt USING(no_entmvt)\r\n" +
                "LEFT JOIN critmod as c USING(no_critmod)\r\n" +
                "LEFT JOIN article as a USING(no_critmod)\r\n" +
                "LEFT JOIN modele as m USING(no_modele) \r\n" +
                "LEFT JOIN classification USING(no_classification)\r\n" +
                "LEFT JOIN mvtdet as d USING(no_article)\r\n" +
                "LEFT JOIN mvtlig as lm USING(no_mvtlig)\r\n" +
                "LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin)\r\n" +
                "WHERE d.t_typeent = 128 and c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63 and not mm.annulation and mm.maj > 1 and d.qt_mvt > 0 and \r\n" +
                "t_datevaleur >= co.date_debut and t_datevaleur < COALESCE((SELECT date_debut FROM collection as c1 WHERE c1.date_debut > co.date_debut order by date_debut limit 1 ), '2100-01-01'::date)\tand c.no_saison != 32768\t\t \r\n" +
                ") as dd\r\n" +
                "GROUP BY no_magasin, no_collection, no_classification, no_marque");
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_Hierarchie_liv ON _view_showroom_Hierarchie_liv(no_collection, no_marque, no_classification, no_magasin);");
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_Hierarchie_liv");

            // Sums sold quantity and cost of sales (qt_vte times pamp) from detvte lines dated
            // within the collection's analysedatedebut to analysedatefin range, both ends
            // inclusive. It uses the same window, then DISTINCT, then GROUP BY structure as the
            // stock view.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_Hierarchie_vte " +
                "AS SELECT SUM(qt_vte) as qt_vte, SUM(pavte) as pavte, no_magasin, no_collection, no_classification, no_marque FROM (\r\n" +
                "SELECT DISTINCT c.no_critmod, SUM(d.qt_vte) OVER (PARTITION BY c.no_critmod, co.no_collection, a.no_magasin) as qt_vte, SUM(d.qt_vte * d.pamp) OVER (PARTITION BY c.no_critmod, co.no_collection, a.no_magasin) as pavte,  \r\n" +
                "a.no_magasin, co.no_collection, no_classificationlien as no_classification, no_marque\t\t\r\n" +
                "FROM entmvt as e\r\n" +
                "LEFT JOIN collection as co USING(no_collection)\r\n" +
                "LEFT JOIN ligmvt USING(no_entmvt)\r\n" +
                "LEFT JOIN critmod as c USING(no_critmod)\r\n" +
                "LEFT JOIN article as a USING(no_critmod)\r\n" +
                "LEFT JOIN modele as m USING(no_modele) \r\n" +
                "LEFT JOIN classification USING(no_classification)\r\n" +
                "LEFT JOIN detvte as d ON(d.no_article = a.no_article)\r\n" +
                "WHERE c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63  \r\n" +
                "and date_vte >= co.analysedatedebut and  date_vte <= co.analysedatefin and c.no_saison != 32768\t \t\t \r\n" +
                ") as ff\r\n" +
                "GROUP BY no_magasin, no_collection, no_classification, no_marque");

            // The index key mirrors the outer GROUP BY, giving one row per store, collection,
            // classification and brand.
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_Hierarchie_vte ON _view_showroom_Hierarchie_vte(no_collection, no_marque, no_classification, no_magasin);");
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_Hierarchie_vte");
        }
    }
}
