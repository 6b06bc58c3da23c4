using System;
using norteRo.Utilitaire;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.norteRo
{
    /// <summary>
    /// Vues matérialisées de la vitrine, sur des lignes de commande, de mouvement et de vente insérées ici.
    /// </summary>
    [Collection("Base")]
    public class MaterialViewTests
    {
        [Fact]
        public void LesVuesSontCreeesIndexeesEtRafraichies()
        {
            RepDaemon.ServiceReplication demon = Base.Service();
            using (ContexteReplicateur ctx = demon.Contexte())
            {
                ctx.SqlExecute("DELETE FROM ligcde; DELETE FROM entcde; DELETE FROM ligmvt; DELETE FROM entmvt; DELETE FROM mvtdet; DELETE FROM mvtlig; DELETE FROM mvtmagasin; DELETE FROM detvte; DELETE FROM article; DELETE FROM critmod; DELETE FROM modele; DELETE FROM classification; DELETE FROM collection");
                ctx.SqlExecute("INSERT INTO classification VALUES (7, 70); INSERT INTO modele (no_modele, no_marque) VALUES (5, 50)");
                ctx.SqlExecute("INSERT INTO critmod (no_critmod, no_modele, no_classification) VALUES (3, 5, 7)");
                ctx.SqlExecute("INSERT INTO collection VALUES (9, '2026-01-01', '2026-01-01', '2026-12-31')");
                ctx.SqlExecute("INSERT INTO article (no_article, no_critmod, no_magasin, pamp, stock) VALUES (11, 3, 1, 2.5, 4)");
                ctx.SqlExecute("INSERT INTO entcde (no_entcde, no_collection, maj) VALUES (1, 9, 2); INSERT INTO ligcde VALUES (1, 1, 3, 6)");
                ctx.SqlExecute("INSERT INTO entmvt (no_entmvt, no_collection, maj) VALUES (1, 9, 2); INSERT INTO ligmvt VALUES (1, 1, 3, 5)");
                ctx.SqlExecute("INSERT INTO mvtmagasin VALUES (1, false, 2); INSERT INTO mvtlig VALUES (1, 1); INSERT INTO mvtdet VALUES (1, 1, 11, 128, '2026-03-01', 5)");
                ctx.SqlExecute("INSERT INTO detvte VALUES (1, 11, '2026-04-01', 2, 2.5)");

                MaterialView.traitement(ctx);
                Assert.Equal(6m, ctx.SqlGet<decimal>("SELECT qt_cde FROM _view_showroom_commande_N_Cde WHERE no_classification = 70"));
                Assert.Equal(5m, ctx.SqlGet<decimal>("SELECT qt_liv FROM _view_showroom_commande_N_Liv WHERE no_marque = 50"));
                Assert.Equal(10m, ctx.SqlGet<decimal>("SELECT pastock FROM _view_showroom_Hierarchie_stock WHERE no_magasin = 1"));
                Assert.Equal(5m, ctx.SqlGet<decimal>("SELECT recus FROM _view_showroom_Hierarchie_liv WHERE no_collection = 9"));
                Assert.Equal(2m, ctx.SqlGet<decimal>("SELECT qt_vte FROM _view_showroom_Hierarchie_vte WHERE no_collection = 9"));
                Assert.Equal(5, ctx.SqlGet<long>("SELECT count(*) FROM pg_indexes WHERE indexname LIKE 'index_view_showroom%'"));

                // un second passage rafraîchit les vues existantes
                ctx.SqlExecute("UPDATE ligcde SET qt_cde = 8");
                MaterialView.traitement(ctx);
                Assert.Equal(8m, ctx.SqlGet<decimal>("SELECT qt_cde FROM _view_showroom_commande_N_Cde WHERE no_classification = 70"));

                // deux mouvements et deux ventes du même article : le total de la partition n'est compté qu'une fois
                ctx.SqlExecute("INSERT INTO mvtdet VALUES (2, 1, 11, 128, '2026-03-02', 3); INSERT INTO detvte VALUES (2, 11, '2026-04-02', 1, 2.5)");
                MaterialView.traitement(ctx);
                Assert.Equal(8m, ctx.SqlGet<decimal>("SELECT recus FROM _view_showroom_Hierarchie_liv WHERE no_collection = 9"));
                Assert.Equal(3m, ctx.SqlGet<decimal>("SELECT qt_vte FROM _view_showroom_Hierarchie_vte WHERE no_collection = 9"));
            }
        }
    }
}
