using System;
using System.Collections.Generic;
using evroBex;
using norteRo.QueVeuxTu;
using RepCommon;
using RepDaemon;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Mise à jour des ventes et clôture (MAJJourneeNF525) : le stock suit les lignes vendues de la période, les
    /// journées se clôturent, le stock négatif laissé par les ventes est couvert par transfert depuis les magasins qui
    /// en ont, dans la collection par défaut du magasin du service ; le service la lance comme sa tâche planifiée.
    /// </summary>
    [Collection("Base")]
    public class MiseAJourVentesTests : IDisposable
    {
        private const long Magasin2 = Magasin.No + 16384 * 2, Magasin3 = Magasin.No + 16384 * 3;

        private readonly ServiceReplication _Service = Base.ServiceDemarre(Magasin.No);

        public void Dispose()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                Journee.Vider(ctx);
            _Service.Arreter();
        }

        /// <summary>Douze chemises vendues (dix en stock), pas encore mises à jour ; le magasin de code 2 en doit déjà deux, celui de code 3 en a trois.</summary>
        private static MetierJourneeVente _Vente(ContexteReplicateur Ctx)
        {
            Magasin.Remplir(Ctx);
            Ctx.SqlExecute("INSERT INTO magasin (no_magasin, code_magasin, libelle, no_monnaies) VALUES ({0}, '2', 'Lyon', {2}), ({1}, '3', 'Nantes', {2})", Magasin2, Magasin3, Magasin.No);
            Ctx.SqlExecute("INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, pva, stock) VALUES ({0}, {2}, {0}, {2}, 30, -2), ({1}, {2}, {1}, {2}, 30, 3)", Magasin2, Magasin3, Magasin.No);
            MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(Ctx, Magasin.Jour, Magasin.No, 1, true, true);
            MetierDebit debit = journee.CreateDebit(Ctx, Magasin.Vendeur, false);
            debit.AddDetail(Ctx, Magasin.Code1, TAction.Vente, 12);
            debit.AddModReg("es", 360m);
            debit.Sauvegarde(Ctx);
            // la vente telle qu'elle arrive d'une caisse : ligne pas encore comptée dans le stock
            Ctx.SqlExecute("UPDATE detvte SET maj = 0; UPDATE article SET stock = 10 WHERE no_article = {0}", Magasin.No);
            return journee;
        }

        private static ParameCaisse _Parametres()
        {
            return new ParameCaisse
            {
                DateDeb = Magasin.Jour,
                DateFin = Magasin.Jour,
                ListMagasin = new List<string> { Magasin.No.ToString(), Magasin2.ToString() },
                ListMagasinTra = new List<int> { 3 },
                OptionAuto = ParameCaisse.TOptionAuto.TRANSFERT,
                Cloture = true
            };
        }

        [Fact]
        public void LeStockSuitLesVentesLaJourneeSeClotureEtLeStockNegatifEstTransfere()
        {
            _Service.GarderComportement(new LocalComportement { CollectionDefaut = "Été", NoCollectionDefaut = Magasin.No });
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                MetierJourneeVente journee = _Vente(ctx);
                Assert.Equal(10m, ctx.SqlGet<decimal>("SELECT stock FROM article WHERE no_article = {0}", Magasin.No));
                // un débit resté en attente au magasin 2, signalé au journal avec son magasin
                ctx.SqlExecute("INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse) VALUES ({0}, {1}, {2}, 1); INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, flag) VALUES ({0}, {0}, 7, 1)",
                    Magasin.No + 16384 * 9, Magasin2, Magasin.Jour);

                System.IO.StringWriter journal = new System.IO.StringWriter();
                System.IO.TextWriter sortie = logger.ULog.Sortie;
                logger.ULog.Sortie = journal;
                try
                {
                    new MAJJourneeNF525(_Parametres()).MettreAJour(ctx);
                }
                finally
                {
                    logger.ULog.Sortie = sortie;
                }

                Assert.Equal(2, ctx.SqlGet<int>("SELECT maj FROM detvte"));
                Assert.True(ctx.SqlGet<bool>("SELECT cloture FROM entvte WHERE no_entvte = {0}", journee.GetEntVteNoEntVte()));
                // 2 + 2 manquent, le magasin 3 n'en a que 3 à céder : 2 au magasin des ventes, 1 au magasin 2
                Assert.Equal(0m, ctx.SqlGet<decimal>("SELECT stock FROM article WHERE no_article = {0}", Magasin.No));
                Assert.Equal(-1m, ctx.SqlGet<decimal>("SELECT stock FROM article WHERE no_article = {0}", Magasin2));
                Assert.Equal(0m, ctx.SqlGet<decimal>("SELECT stock FROM article WHERE no_article = {0}", Magasin3));
                // les transferts sont dans la collection par défaut, dont le nom est au journal
                Assert.Equal(new[] { Magasin.No }, ctx.SqlList<long>("SELECT DISTINCT no_collection FROM entmvt WHERE no_magasin = {0}", Magasin3).ToArray());
                Assert.Contains("dans la collection Été", journal.ToString());
                Assert.Contains("caisse 2 - Lyon débit 7 : Débit en attente", journal.ToString());
            }
        }

        private static string _Xml(ParameCaisse Parametres)
        {
            var texte = new System.IO.StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(ParameCaisse)).Serialize(texte, Parametres);
            return texte.ToString();
        }

        [Fact]
        public void LaTacheDuServiceEstRefuseeSansLicence()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                _Vente(ctx);
                ctx.SqlExecute("DELETE FROM crontab; DELETE FROM messagerie");
                ctx.SqlExecute("INSERT INTO crontab (no_crontab, no_profil, no_rep_replicateur, libelle, operation, args, send_report_to) VALUES (16385, 16384, 1, 'ventes', 'RepDaemon|RepDaemon.TachesCron.MAJVentes', {0}, 'admin')",
                    _Xml(_Parametres()));

                Assert.Equal(1, _Service.ExecuterTachesCron());

                Assert.Contains("0x02000095", ctx.SqlGet<string>("SELECT corps FROM messagerie WHERE no_profil = 16384"));
                Assert.Equal(0, ctx.SqlGet<int>("SELECT maj FROM detvte"));
                ctx.SqlExecute("DELETE FROM crontab; DELETE FROM messagerie");
            }
        }
    }
}
