using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Instructions de la vente et des achats : carte de fidélité, bons, réservations des clients
    /// (et le filtre XML dont les numéros sont traduits), plans d'achat, publication des articles sur un site.
    /// </summary>
    [Collection("Base")]
    public class FideliteTests
    {
        private static void Executer(ContexteReplicateur ctx, params string[] requetes)
        {
            foreach (string r in requetes)
                ctx.SqlExecute(r);
        }

        private static Instructions Envoi(params Instruction[] instructions)
        {
            Instructions envoi = new Instructions();
            foreach (Instruction i in instructions)
                envoi.Add(i);
            return envoi;
        }

        [Fact]
        public void LaCarteLesBonsEtLesReservationsSuiventLaVente()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                Executer(ctx,
                    "DELETE FROM familleclient WHERE no_familleclient = 900001; DELETE FROM membre WHERE no_membre IN (900001, 900002)",
                    "DELETE FROM carte WHERE no_carte IN (900001, 900002); DELETE FROM cartepointflottant WHERE no_carte = 900001",
                    "DELETE FROM entvte WHERE no_entvte = 900001; DELETE FROM ligvte WHERE no_ligvte = 900001; DELETE FROM detvte WHERE no_ligvte = 900001",
                    "DELETE FROM bon WHERE no_bon = 900001; DELETE FROM code WHERE no_code = 900001; DELETE FROM reglement WHERE no_reglement IN (900001, 900002); DELETE FROM modreg WHERE no_bon = 900001",
                    "DELETE FROM si_entcdecli WHERE no_si_entcdecli = 900001; DELETE FROM si_ligcdecli WHERE no_si_ligcdecli = 900001; DELETE FROM si_detcdecli WHERE no_si_detcdecli = 900001",
                    "DELETE FROM ligvtecdecli WHERE no_si_entcdecli = 900001; DELETE FROM article WHERE no_article = 900001",
                    // une famille dont le chef porte la carte 900001 : les points et compteurs vont à sa carte
                    "INSERT INTO familleclient (no_familleclient) VALUES (900001)",
                    "INSERT INTO membre (no_membre, no_familleclient, chef) VALUES (900001, 900001, true), (900002, 900001, false)",
                    "INSERT INTO carte (no_carte, no_membre, no_typecarte, n_point, date_emit) VALUES (900001, 900001, 1, 2, '2026-01-01'), (900002, 900002, 1, 0, '2026-01-01')",
                    "INSERT INTO cartepointflottant (no_cartepointflottant, no_carte, datecreation, point, quarantaine) VALUES (900001, 900001, '2026-03-01', 10, 1), (900002, 900001, '2026-04-01', 10, 0)",
                    "INSERT INTO entvte (no_entvte, date_vte) VALUES (900001, '2026-06-10')",
                    "INSERT INTO ligvte (no_ligvte, no_entvte, no_carte) VALUES (900001, 900001, 900002)",
                    // le bon 900001, périmé le 31 mai, revient une fois (le second règlement est en quarantaine)
                    "INSERT INTO code (no_code, code) VALUES (900001, 'BON900001')",
                    "INSERT INTO bon (no_bon, no_code, date_validite) VALUES (900001, 900001, '2026-05-31')",
                    "INSERT INTO reglement (no_reglement, type_reg) VALUES (900001, 'ra')",
                    "INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, no_bon, rg, quarantaine) VALUES (900001, 900001, 900001, 900001, 20, 0), (900002, 900001, 900001, 900001, 20, 1)",
                    // une réservation de 3 articles ; la vente en sert 2, sa ligne sans article est laissée
                    "INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille) VALUES (900001, 900001, 1, 900001)",
                    "INSERT INTO si_entcdecli (no_si_entcdecli) VALUES (900001)",
                    "INSERT INTO si_ligcdecli (no_si_ligcdecli, no_si_entcdecli, no_critmod) VALUES (900001, 900001, 900001)",
                    "INSERT INTO si_detcdecli (no_si_detcdecli, no_si_ligcdecli, no_article, qte_cde) VALUES (900001, 900001, 900001, 3)",
                    "INSERT INTO detvte (no_detvte, no_ligvte, no_article, no_critmod, qt_vte) VALUES (900001, 900001, 900001, 900001, 2), (900002, 900001, NULL, 900001, 5)");

                InstMajCarte carte = new InstMajCarte("900002")
                {
                    Date_Vte = new DateTime(2026, 6, 10),
                    PointFlottant = true,
                    NMoisPointFlottant = 12,
                    N_Point = -5,
                    N_Article = 2,
                    N_Passage = 1,
                    Vente = 30m,
                    TotalArticle = 2,
                    TotalPassage = 1,
                    TotalVente = 30m
                };
                ctx.SendToReplicateur(Envoi(carte, new InstMajCarte("900099")));
                ctx.SendToReplicateur(Envoi(new InstMajBon(900001)));
                ctx.SendToReplicateur(Envoi(new InstMajCdeCliMagic("900001", "900001")));

                // 2 points pris sur la carte du chef, 3 sur ses points flottants encore valables
                Assert.Equal("0 2 1 30.0000", ctx.SqlGet<string>("SELECT n_point || ' ' || n_article || ' ' || n_passage || ' ' || vente FROM carte WHERE no_carte = 900001"));
                Assert.Equal(new[] { 0, 3 }, ctx.SqlList<int>("SELECT pointconso FROM cartepointflottant WHERE no_carte = 900001 ORDER BY no_cartepointflottant").ToArray());
                Assert.Equal("30.0000 2 1 2026-06-10", ctx.SqlGet<string>("SELECT total_vente || ' ' || total_article || ' ' || total_passage || ' ' || date_passage FROM carte WHERE no_carte = 900002"));

                Assert.Equal("1 2026-06-10", ctx.SqlGet<string>("SELECT n_retour || ' ' || date_retour FROM bon WHERE no_bon = 900001"));
                // un second retour, par un autre type de règlement : les retours de tous les types sont comptés
                Executer(ctx, "INSERT INTO reglement (no_reglement, type_reg) VALUES (900002, 'rc')",
                    "INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, no_bon, rg, quarantaine) VALUES (900003, 900001, 900002, 900001, 20, 0)");
                ctx.SendToReplicateur(Envoi(new InstMajBon(900001)));
                Assert.Equal("2 2026-06-10", ctx.SqlGet<string>("SELECT n_retour || ' ' || date_retour FROM bon WHERE no_bon = 900001"));

                Assert.Equal(1L, ctx.SqlGet<long>("SELECT count(*) FROM ligvtecdecli WHERE no_si_entcdecli = 900001 AND no_ligvte = 900001"));
                Assert.Equal(2m, ctx.SqlGet<decimal>("SELECT qte_exp FROM si_detcdecli WHERE no_si_detcdecli = 900001"));
                Assert.Equal(new[] { 2m, 0m }, ctx.SqlList<decimal>("SELECT qteres FROM detvte WHERE no_ligvte = 900001 ORDER BY no_detvte").ToArray());
                Assert.Equal(30, ctx.SqlGet<int>("SELECT etat FROM si_entcdecli WHERE no_si_entcdecli = 900001"));

                // un filtre XML enregistré suit les numéros traduits par la table mappage
                Executer(ctx, "DELETE FROM mappage WHERE nomtable = 'marque' AND vno_interne = '900077'; DELETE FROM profil WHERE no_profil = 900001",
                    "INSERT INTO mappage (nomtable, vno_interne, rno_interne) VALUES ('marque', '900077', '900001')",
                    "INSERT INTO profil (no_profil) VALUES (900001)");
                string filtre = "<filters quarantine=\"No\"><filter key=\"marque\"><value mode=\"Include\">900077</value></filter></filters>";
                ctx.SendToReplicateur(Envoi(new InstructionUpdate("profil", new Field[] { new RefXMLField("datafilters", filtre) }, "900001")));
                Assert.Equal(filtre.Replace("900077", "900001"), ctx.SqlGet<string>("SELECT datafilters FROM profil WHERE no_profil = 900001"));
                ctx.SqlExecute("DELETE FROM mappage WHERE nomtable = 'marque' AND vno_interne = '900077'");
            }
        }

        [Fact]
        public void LePlanDAchatCompteLesCommandesDesArticlesFiltres()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                Executer(ctx,
                    "DELETE FROM sous_famille WHERE no_sous_famille = 910001; DELETE FROM famille WHERE no_famille = 910001",
                    "DELETE FROM modele WHERE no_modele = 910001; DELETE FROM critmod WHERE no_critmod = 910001; DELETE FROM article WHERE no_article = 910001",
                    "DELETE FROM collection WHERE no_collection = 910001; DELETE FROM entplan; DELETE FROM detplan",
                    "INSERT INTO famille (no_famille, no_rayon) VALUES (910001, 910001)",
                    "INSERT INTO sous_famille (no_sous_famille, no_famille) VALUES (910001, 910001)",
                    "INSERT INTO modele (no_modele, no_marque, no_sous_famille, no_categorie1) VALUES (910001, 910001, 910001, 910011)",
                    "INSERT INTO critmod (no_critmod, no_modele) VALUES (910001, 910001)",
                    "INSERT INTO article (no_article, no_critmod, no_magasin) VALUES (910001, 910001, 1)",
                    "INSERT INTO collection (no_collection, date_debut) VALUES (910001, '2026-01-01')");
                // un plan par magasin et marque sur la marque 910001, le même en quarantaine, et un plan par magasin sans filtre
                string filtre = "<filters><filter key=\"marque\"><value mode=\"Include\">910001</value></filter></filters>";
                int niveau = (int)(RepCommon.ElementDeSaisie.Magasin | RepCommon.ElementDeSaisie.Marque);
                ctx.SqlExecute("INSERT INTO entplan (no_entplan, filtrexml, niveaudetail, no_collection, maj, quarantaine) VALUES (910001, {0}, {1}, 910001, 2, 0), (910002, {0}, {1}, 910001, 2, 1), (910003, '', {2}, 910001, 2, 0)", filtre, niveau, (int)RepCommon.ElementDeSaisie.Magasin);
                ctx.RepEnvironment.UserParams.LocalComportement.PlanAchatTempReel = true;

                Field[] ligne = { new Field("no_critmod", "910001"), new Field("no_magasin", "1"), new Field("no_collection", "910001") };
                List<InstPlantAchat.NiveauTaille> tailles = new List<InstPlantAchat.NiveauTaille>
                {
                    new InstPlantAchat.NiveauTaille { Qte = 3, PA = 30m },
                    new InstPlantAchat.NiveauTaille { Qte = 1, PA = 10m }
                };
                ctx.SendToReplicateur(Envoi(new GenPlan(ligne, tailles, InstPlantAchat.TypeMouvement.Cde).NewIdReplicateur()));

                // le plan est différé : gardé dans la table des opérations, ses instructions sont jouées plus tard
                long id = ctx.SqlGet<long>("SELECT op_id FROM operations WHERE instruction LIKE '%InstPlantAchat%' ORDER BY pk_id DESC LIMIT 1");
                RepJob differe = RepJob.LoadFromBase(ctx.ProgressTraitment, ctx.SqlConnection, (ulong)id);
                Assert.Equal(OperationFlag.Differered, differe.F & OperationFlag.Differered);
                ctx.SendToReplicateur(differe.Instructions);
                // un article inconnu ne touche aucun plan
                Field[] inconnu = { new Field("no_critmod", "910099"), new Field("no_magasin", "1"), new Field("no_collection", "910001") };
                ctx.SendToReplicateur(Envoi(new InstPlantAchat(inconnu, tailles, InstPlantAchat.TypeMouvement.Cde)));

                Assert.Equal(new[] { "910001 1 910001 4.000 40.0000", "910003 1 - 4.000 40.0000" },
                    ctx.SqlList<string>("SELECT no_entplan || ' ' || no_magasin || ' ' || COALESCE(no_marque::text, '-') || ' ' || qterestcde || ' ' || parestcde FROM detplan ORDER BY no_entplan").ToArray());

                // une ligne de plan saisie remplace celle du même élément, une autre s'ajoute
                ctx.SendToReplicateur(Envoi(
                    new IUDetPlan(new Field[] { new Field("no_entplan", "910001"), new Field("no_magasin", "1"), new Field("no_marque", "910001"), new Field("qteencours", 7) }),
                    new IUDetPlan(new Field[] { new Field("no_entplan", "910001"), new Field("no_magasin", "1"), new Field("no_marque", "910002"), new Field("qteencours", 2) })));
                Assert.Equal(new[] { "910001 4.000 7.000", "910002 0.000 2.000" },
                    ctx.SqlList<string>("SELECT no_marque || ' ' || qterestcde || ' ' || qteencours FROM detplan WHERE no_entplan = 910001 ORDER BY no_marque").ToArray());

                // un mouvement dans la collection la plus récente (sans collection suivante) compte dans ses plans
                Field[] mouvement = { new Field("no_critmod", "910001"), new Field("no_magasin", "1"), new Field("no_collection", "910001"), new Field("date", "2026-06-10") };
                ctx.SendToReplicateur(Envoi(new InstPlantAchat(mouvement, tailles, InstPlantAchat.TypeMouvement.Mvt)));
                Assert.Equal(11m, ctx.SqlGet<decimal>("SELECT qteencours FROM detplan WHERE no_entplan = 910001 AND no_marque = 910001"));
                ctx.RepEnvironment.UserParams.LocalComportement.PlanAchatTempReel = false;
            }
        }

        [Fact]
        public void PublierUnArticleCreeSaHierarchieSurLeSite()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                Executer(ctx,
                    "DELETE FROM modele WHERE no_modele = 920001; DELETE FROM critmod WHERE no_critmod = 920001; DELETE FROM thememodele WHERE no_modele = 920001",
                    "DELETE FROM si_critmod; DELETE FROM si_modele; DELETE FROM si_marque; DELETE FROM si_theme",
                    "DELETE FROM si_categorie1; DELETE FROM si_categorie2; DELETE FROM si_categorie3; DELETE FROM si_categorie4",
                    "INSERT INTO modele (no_modele, no_marque, no_sous_famille, no_categorie1, no_categorie2, no_categorie3, no_categorie4) VALUES (920001, 920001, 920001, 920011, 920012, 920013, 920014)",
                    "INSERT INTO critmod (no_critmod, no_modele) VALUES (920001, 920001)",
                    "INSERT INTO thememodele (no_thememodele, no_modele, no_theme) VALUES (920001, 920001, 920001)",
                    // la marque est déjà publiée sur le site
                    "INSERT INTO si_marque (no_si_marque, no_si_site, no_marque) VALUES (920001, 920001, 920001)");

                for (int fois = 0; fois < 2; fois++)
                {
                    InstPublishCritmod publier = new InstPublishCritmod("si_critmod", new Field[] { new Field("no_critmod", "920001"), new Field("no_si_site", "920001") });
                    publier.Keys = new[] { "no_si_site", "no_critmod" };
                    ctx.SendToReplicateur(Envoi(publier.NewIdReplicateur()));
                }

                Assert.Equal(1L, ctx.SqlGet<long>("SELECT count(*) FROM si_critmod WHERE no_si_site = 920001 AND no_critmod = 920001"));
                Assert.Equal(1L, ctx.SqlGet<long>("SELECT count(*) FROM si_modele WHERE no_si_site = 920001 AND no_modele = 920001"));
                Assert.Equal(1L, ctx.SqlGet<long>("SELECT count(*) FROM si_marque"));
                Assert.Equal(1L, ctx.SqlGet<long>("SELECT count(*) FROM si_theme WHERE no_si_site = 920001 AND no_theme = 920001"));
                Assert.Equal(4L, ctx.SqlGet<long>("SELECT (SELECT count(*) FROM si_categorie1 WHERE no_categorie1 = 920011) + (SELECT count(*) FROM si_categorie2 WHERE no_categorie2 = 920012)"
                    + " + (SELECT count(*) FROM si_categorie3 WHERE no_categorie3 = 920013) + (SELECT count(*) FROM si_categorie4 WHERE no_categorie4 = 920014)"));
            }
        }
    }
}
