using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepDaemon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Articles et tailles : création d'un article dans un magasin (taille corrigée, dispotaille, codes-barres,
    /// prix devinés, soldes mis en attente), duplication d'un article, code-barres rangé sur une taille,
    /// prix de solde des nouveaux articles, numérotation par référence.
    /// Les lignes du jeu d'essai ont des numéros de service 9 (n &amp; 16383 = 9) : le service de test (NUR 1) n'en tient pas compte.
    /// </summary>
    [Collection("Base")]
    public class ArticlesTests : IDisposable
    {
        // grille du modèle : S, M, L ; autre grille : M, XXL
        private const long Grille = 7000009, AutreGrille = 7016393;
        private const long S = 7032777, M = 7049161, L = 7065545, AutreM = 7081929, AutreXXL = 7098313;
        private const long Modele = 7114697, Critmod = 7131081, Critmod2 = 7147465;
        private const long Mag1 = 7163849, Mag2 = 7180233, Monnaie = 7196617;
        private const long ArticleS = 7213001, DispoS = 7229385;

        private static long Nouveau(NoReturns Retours, MagicField Cle)
        {
            return long.Parse(Retours.ListMagic.Single(m => m.Magic == Cle.MagicID).Valeur);
        }

        private readonly List<RepDaemon.ServiceReplication> _Demarres = new List<RepDaemon.ServiceReplication>();

        public void Dispose()
        {
            _Demarres.ForEach(s => s.Arreter());
        }

        /// <summary>Le service démarré du magasin 1, dont le comportement local est gardé dans les paramètres du magasin.</summary>
        private RepDaemon.ServiceReplication Service(LocalComportement Comportement)
        {
            RepDaemon.ServiceReplication service = Base.ServiceDemarre(Mag1);
            _Demarres.Add(service);
            service.GarderComportement(Comportement);
            return service;
        }

        /// <summary>Un modèle à grille S, M, L, son critère-modèle, deux magasins d'une monnaie et un article en S au magasin 1 (pva 50).</summary>
        private static void JeuDEssai(ContexteReplicateur Ctx)
        {
            Ctx.SqlExecute("DELETE FROM article WHERE no_critmod IN ({0}, {1}); DELETE FROM dispotaille WHERE no_critmod IN ({0}, {1})", Critmod, Critmod2);
            Ctx.SqlExecute("DELETE FROM code WHERE no_code IN (SELECT no_code FROM critcode WHERE no_critmod IN ({0}, {1})); DELETE FROM critcode WHERE no_critmod IN ({0}, {1})", Critmod, Critmod2);
            Ctx.SqlExecute("DELETE FROM libtaille WHERE no_grille_taille IN ({0}, {1}); DELETE FROM modele WHERE no_modele = {2}; DELETE FROM critmod WHERE no_modele = {2}", Grille, AutreGrille, Modele);
            Ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin IN ({0}, {1}); DELETE FROM operations WHERE flag & 2 <> 0", Mag1, Mag2);
            Ctx.SqlExecute("INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({0}, {3}, 'S', 1), ({1}, {3}, 'M', 2), ({2}, {3}, 'L', 3)", S, M, L, Grille);
            Ctx.SqlExecute("INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({0}, {2}, 'M', 2), ({1}, {2}, 'XXL', 9)", AutreM, AutreXXL, AutreGrille);
            Ctx.SqlExecute("INSERT INTO modele (no_modele, no_grille_taille) VALUES ({0}, {1})", Modele, Grille);
            Ctx.SqlExecute("INSERT INTO critmod (no_critmod, no_modele, pm) VALUES ({0}, {2}, false), ({1}, {2}, false)", Critmod, Critmod2, Modele);
            Ctx.SqlExecute("INSERT INTO magasin (no_magasin, no_monnaies) VALUES ({0}, {2}), ({1}, {2})", Mag1, Mag2, Monnaie);
            Ctx.SqlExecute("INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, no_dispotaille, pa, pa_hc, pamp, pva) VALUES ({0}, {1}, {2}, {3}, {4}, 20, 22, 21, 50)", ArticleS, Critmod, Mag1, S, DispoS);
            Ctx.SqlExecute("INSERT INTO dispotaille (no_dispotaille, no_critmod, no_libtaille) VALUES ({0}, {1}, {2})", DispoS, Critmod, S);
        }

        private static long Compter(ContexteReplicateur Ctx, string Sql, params object[] Valeurs)
        {
            return Ctx.SqlGet<long>(Sql, Valeurs);
        }

        [Fact]
        public void UnArticleCreeDansUnMagasinPrendSaTailleSesCodesEtSesPrix()
        {
            RepDaemon.ServiceReplication service = Service(new LocalComportement { GenerationGencod = true });
            using (ContexteReplicateur ctx = service.Contexte())
            {
                JeuDEssai(ctx);

                // la taille M d'une autre grille est ramenée au M de la grille du modèle
                MagicField cle = new MagicField("no_article");
                InstArticle article = new InstArticle(new Field[] { cle, new Field("no_critmod", Critmod), new Field("no_magasin", Mag2), new Field("no_libtaille", AutreM) });
                article.TypeInstruction = TypeInstruction.Update;
                long no = Nouveau(ctx.SendToReplicateur(article), cle);

                Assert.Equal(M, ctx.SqlGet<long>("SELECT no_libtaille FROM article WHERE no_article = {0}", no));
                long dispo = ctx.SqlGet<long>("SELECT no_dispotaille FROM dispotaille WHERE no_critmod = {0} AND no_libtaille = {1}", Critmod, M);
                Assert.Equal(dispo, ctx.SqlGet<long>("SELECT no_dispotaille FROM article WHERE no_article = {0}", no));
                // prix repris de l'article de la même monnaie
                Assert.Equal(new[] { 50m, 22m, 20m, 21m }, ctx.SqlList<decimal>("SELECT unnest(ARRAY[pva, pa_hc, pa, pamp]) FROM article WHERE no_article = {0}", no).ToArray());
                // une référence barrée (CCB2) et un gencod (CB) liés à la taille
                string ccb2 = ctx.SqlGet<string>("SELECT c.code FROM code c JOIN critcode cc USING (no_code) WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} AND cc.no_dispotaille = {2} AND c.type = {3}", Critmod, M, dispo, (int)TTypeDeCode.CCB2);
                string cb = ctx.SqlGet<string>("SELECT c.code FROM code c JOIN critcode cc USING (no_code) WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} AND c.type = {2}", Critmod, M, (int)TTypeDeCode.CB);
                Assert.StartsWith("000001", ccb2);
                Assert.StartsWith("200001", cb);
                Assert.Equal(AutoCodeBarres.Cle(cb.Substring(0, 12)), cb[12] - '0');
                // les prix de solde du critère-modèle sont mis en attente
                Assert.Equal(1L, Compter(ctx, "SELECT count(*) FROM operations WHERE flag & 2 <> 0 AND instruction LIKE '%InsAddSolde%'"));

                // le même article renvoyé désigne la ligne existante, sans nouveaux codes
                cle = new MagicField("no_article");
                article = new InstArticleSansPrix(new Field[] { cle, new Field("no_critmod", Critmod), new Field("no_magasin", Mag2), new Field("no_libtaille", M) });
                article.TypeInstruction = TypeInstruction.Update;
                Assert.Equal(no, Nouveau(ctx.SendToReplicateur(article), cle));
                Assert.Equal(1L, Compter(ctx, "SELECT count(*) FROM article WHERE no_critmod = {0} AND no_magasin = {1}", Critmod, Mag2));
                Assert.Equal(2L, Compter(ctx, "SELECT count(*) FROM critcode WHERE no_critmod = {0}", Critmod));

                // un magasin inconnu fait échouer tout l'envoi
                article = new InstArticle(new Field[] { new MagicField("no_article"), new Field("no_critmod", Critmod), new Field("no_magasin", 1), new Field("no_libtaille", L) });
                article.TypeInstruction = TypeInstruction.Update;
                Assert.ThrowsAny<Exception>(() => ctx.SendToReplicateur(article));
                Assert.Equal(0L, Compter(ctx, "SELECT count(*) FROM dispotaille WHERE no_critmod = {0} AND no_libtaille = {1}", Critmod, L));

                // deux articles de la même taille incorrecte dans un même envoi : la correction est reprise pour le second
                Instructions envoi = new Instructions();
                envoi.Add(new InstArticle(new Field[] { new MagicField("no_article"), new Field("no_critmod", Critmod2), new Field("no_magasin", Mag1), new Field("no_libtaille", AutreM) }) { TypeInstruction = TypeInstruction.Update });
                envoi.Add(new InstArticle(new Field[] { new MagicField("no_article"), new Field("no_critmod", Critmod2), new Field("no_magasin", Mag2), new Field("no_libtaille", AutreM) }) { TypeInstruction = TypeInstruction.Update });
                ctx.SendToReplicateur(envoi);
                Assert.Equal(new[] { M, M }, ctx.SqlList<long>("SELECT no_libtaille FROM article WHERE no_critmod = {0}", Critmod2).ToArray());

                // XXL (ordre 9), absente de la grille : la taille libre la plus proche est XL (ordre 8, écart 1), avant 3XL (ordre 11, écart 2) et L (ordre 3)
                const long XL = 7327689, XXXL = 7344073;
                ctx.SqlExecute("INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({0}, {2}, 'XL', 8), ({1}, {2}, '3XL', 11)", XL, XXXL, Grille);
                cle = new MagicField("no_article");
                article = new InstArticle(new Field[] { cle, new Field("no_critmod", Critmod), new Field("no_magasin", Mag1), new Field("no_libtaille", AutreXXL) });
                article.TypeInstruction = TypeInstruction.Update;
                no = Nouveau(ctx.SendToReplicateur(article), cle);
                Assert.Equal(XL, ctx.SqlGet<long>("SELECT no_libtaille FROM article WHERE no_article = {0}", no));
            }
        }

        [Fact]
        public void LaDuplicationOuvreLesMagasinsEtLesTaillesDeLaGrille()
        {
            RepDaemon.ServiceReplication service = Service(new LocalComportement { GenerationAllArticle = true });
            using (ContexteReplicateur ctx = service.Contexte())
            {
                JeuDEssai(ctx);
                // l'article en S du magasin 1 est créé au magasin 2, avec ses prix et sa dispotaille
                ctx.SendToReplicateur(new DupliqueArticle(Critmod.ToString()).NewIdReplicateur());
                Assert.Equal(DispoS, ctx.SqlGet<long>("SELECT no_dispotaille FROM article WHERE no_critmod = {0} AND no_magasin = {1} AND no_libtaille = {2}", Critmod, Mag2, S));
                Assert.Equal(50m, ctx.SqlGet<decimal>("SELECT pva FROM article WHERE no_critmod = {0} AND no_magasin = {1}", Critmod, Mag2));
                Assert.Equal(2L, Compter(ctx, "SELECT count(*) FROM article WHERE no_critmod = {0}", Critmod));
                // un critère-modèle sans article n'en reçoit aucun
                ctx.SendToReplicateur(new DupliqueArticle(Critmod2.ToString()).NewIdReplicateur());
                Assert.Equal(0L, Compter(ctx, "SELECT count(*) FROM article WHERE no_critmod = {0}", Critmod2));
            }

            // le comportement changé est relu par le service
            service.GarderComportement(new LocalComportement { GenerationAllTaille = true });
            using (ContexteReplicateur ctx = service.Contexte())
            {
                // les tailles M et L, sans dispotaille, sont ouvertes avec un code-barres chacune
                ctx.SendToReplicateur(new DupliqueArticle(Critmod.ToString()).NewIdReplicateur());
                Assert.Equal(new[] { S, M, L }, ctx.SqlList<long>("SELECT no_libtaille FROM dispotaille WHERE no_critmod = {0} ORDER BY no_libtaille", Critmod).ToArray());
                Assert.Equal(2L, Compter(ctx, "SELECT count(*) FROM critcode cc JOIN code c USING (no_code) JOIN dispotaille d USING (no_dispotaille) WHERE cc.no_critmod = {0} AND c.type = {1} AND d.no_libtaille = cc.no_libtaille", Critmod, (int)TTypeDeCode.CodeBarre));
            }
        }

        [Fact]
        public void UnCodeBarresSeRangeSurLaTailleDonnee()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                JeuDEssai(ctx);
                const string Gencod = "3700000000017";
                Func<string, long, NoReturns> envoyer = (code, taille) => ctx.SendToReplicateur(new InstGencodMagic(
                    new Fields { new MagicField("no_code"), new Field("code", code), new Field("type", (int)TTypeDeCode.CB) },
                    new MagicField("no_critmod", Critmod.ToString(), 0u), taille));
                const string Lien = "SELECT cc.no_libtaille FROM code c JOIN critcode cc USING (no_code) WHERE c.code = {0} AND cc.no_dispotaille = (SELECT no_dispotaille FROM dispotaille WHERE no_critmod = cc.no_critmod AND no_libtaille = cc.no_libtaille)";

                // sur la taille S, qui a sa dispotaille
                envoyer(Gencod, S);
                Assert.Equal(new[] { S }, ctx.SqlList<long>(Lien, Gencod).ToArray());
                // le même code porté sur L, qui n'a pas de dispotaille : l'ancien code est remplacé, la taille ouverte
                envoyer(Gencod, L);
                Assert.Equal(new[] { L }, ctx.SqlList<long>(Lien, Gencod).ToArray());
                Assert.Equal(1L, Compter(ctx, "SELECT count(*) FROM code WHERE code = {0}", Gencod));
                // le code désigné par son numéro, porté sur M qui n'a pas de dispotaille : son lien suit la taille
                long noCode = ctx.SqlGet<long>("SELECT no_code FROM code WHERE code = {0}", Gencod);
                ctx.SendToReplicateur(new InstGencodMagic(new Fields { new Field("no_code", noCode), new Field("code", Gencod), new Field("type", (int)TTypeDeCode.CB) },
                    new MagicField("no_critmod", Critmod.ToString(), 0u), M));
                Assert.Equal(new[] { M }, ctx.SqlList<long>("SELECT no_libtaille FROM critcode WHERE no_code = {0}", noCode).ToArray());
                // sans code, il est calculé
                envoyer("", M);
                Assert.StartsWith("200001", ctx.SqlGet<string>("SELECT c.code FROM code c JOIN critcode cc USING (no_code) WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} AND c.code <> {2}", Critmod, M, Gencod));
                // un critère-modèle magique que l'envoi ne crée pas est refusé
                Assert.ThrowsAny<Exception>(() => ctx.SendToReplicateur(new InstGencodMagic(
                    new Fields { new MagicField("no_code"), new Field("code", "3700000000024"), new Field("type", (int)TTypeDeCode.CB) }, new MagicField("no_critmod"), S)));
                Assert.Equal(0L, Compter(ctx, "SELECT count(*) FROM code WHERE code = '3700000000024'"));
            }
        }

        [Fact]
        public void LesNouveauxArticlesPrennentLesPrixDeSoldeDeLeurCritereModele()
        {
            Reglages reglages = Base.Reglages();
            reglages.TeteDeReseau = true;
            RepDaemon.ServiceReplication service = RepDaemon.Program.Creer(reglages);
            using (ContexteReplicateur ctx = service.Contexte())
            {
                JeuDEssai(ctx);
                const long Entete = 7245769, SoldeMag1 = 7262153, SoldeMag2 = 7278537, Article2 = 7294921;
                ctx.SqlExecute("DELETE FROM soldeprix WHERE no_article IN ({0}, {1}); DELETE FROM soldemagasin WHERE no_soldeentete = {2}; DELETE FROM soldeentete WHERE no_soldeentete = {2}", ArticleS, Article2, Entete);
                ctx.SqlExecute("INSERT INTO soldeentete (no_soldeentete) VALUES ({0})", Entete);
                ctx.SqlExecute("INSERT INTO soldemagasin (no_soldemagasin, no_soldeentete, no_magasin) VALUES ({0}, {2}, {3}), ({1}, {2}, {4})", SoldeMag1, SoldeMag2, Entete, Mag1, Mag2);
                ctx.SqlExecute("INSERT INTO soldeprix (no_soldeprix, no_soldemagasin, no_article, p1, pvs1) VALUES (7311305, {0}, {1}, 30, 35)", SoldeMag1, ArticleS);
                ctx.SqlExecute("INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, pva) VALUES ({0}, {1}, {2}, {3}, 50)", Article2, Critmod, Mag2, S);

                ctx.SendToReplicateur(new InsAddSolde(Critmod.ToString()).NewIdReplicateur());
                // le prix de solde de l'article du magasin 2 est mis en attente, pour son magasin
                string attente = ctx.SqlGet<string>("SELECT instruction FROM operations WHERE flag & 2 <> 0 AND instruction LIKE '%soldeprix%'");
                Assert.Contains(Article2.ToString(), attente);
                Assert.Contains(SoldeMag2.ToString(), attente);
                Assert.Matches("\"p1\" V=\"30(\\.0+)?\"", attente);
                Assert.Equal(0L, Compter(ctx, "SELECT count(*) FROM soldeprix WHERE no_article = {0}", Article2));
            }
        }

        [Fact]
        public void UnCodeAutomatiqueSuitSaReference()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            string t = "essai" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (ContexteReplicateur ctx = service.Contexte())
            {
                ctx.SqlExecute($"CREATE TABLE {t} (no_{t} bigint PRIMARY KEY, no_ref bigint, numero bigint)");
                try
                {
                    Func<long, InstructionInsert> ligne = reference =>
                    {
                        InsInsertMagic ins = new InsInsertMagic(t, new Field[] { new MagicField("no_" + t), new Field("no_ref", reference) });
                        ins.AutoCalCuls.Add(new AutoCode("numero", "no_ref"));
                        return ins;
                    };
                    Instructions envoi = new Instructions();
                    envoi.Add(ligne(1));
                    envoi.Add(ligne(1));
                    envoi.Add(ligne(2));
                    ctx.SendToReplicateur(envoi);
                    ctx.SendToReplicateur(ligne(1));
                    // numéros du service 1 : (n << 14) | 1, suivis par référence
                    Assert.Equal(new[] { 16385L, 32769L, 49153L }, ctx.SqlList<long>($"SELECT numero FROM {t} WHERE no_ref = 1 ORDER BY numero").ToArray());
                    Assert.Equal(new[] { 16385L }, ctx.SqlList<long>($"SELECT numero FROM {t} WHERE no_ref = 2").ToArray());
                }
                finally
                {
                    ctx.SqlExecute($"DROP TABLE {t}");
                }
            }
        }
    }
}
