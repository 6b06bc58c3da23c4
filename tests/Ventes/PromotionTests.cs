using System;
using evroBex;
using norteRo.QueVeuxTu;
using RepCommon;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Promotions NF525 : la journée lit les promotions datées de son magasin (filtres XML des articles), le ticket
    /// reçoit la meilleure combinaison sur sa remise de fin de ticket, répartie sur ses lignes.
    /// </summary>
    [Collection("Base")]
    public class PromotionTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                Journee.Vider(ctx);
            _Service.Arreter();
        }

        private static string _Filtre(long No_CritMod)
        {
            return "<filters><filter key=\"critmod\"><value mode=\"Include\">" + No_CritMod + "</value></filter></filters>";
        }

        /// <summary>Un groupe de promotion du plan du magasin (les colonnes données), et ses unités (quantité, critère-modèle).</summary>
        private static void _Promo(ContexteReplicateur Ctx, long No, string Colonnes, string Valeurs, params long[] QteCritMod)
        {
            Ctx.SqlExecute("INSERT INTO lotplan (no_lotplan, datedebut, datefin) VALUES ({0}, {1}, {2}) ON CONFLICT DO NOTHING", 1L, Magasin.Jour.AddDays(-1), Magasin.Jour.AddDays(1));
            Ctx.SqlExecute("INSERT INTO lotplanmagasin (no_lotplan, no_magasin) SELECT 1, {0} WHERE NOT EXISTS (SELECT 1 FROM lotplanmagasin)", Magasin.No);
            Ctx.SqlExecute(string.Format("INSERT INTO promogroup (no_promogroup, no_lotplan, libelle, {0}) VALUES ({1}, 1, 'Promo {1}', {2})", Colonnes, No, Valeurs));
            for (int i = 0; i < QteCritMod.Length; i += 2)
                Ctx.SqlExecute("INSERT INTO promounite (no_promounite, no_promogroup, qte, filtrexml) VALUES ({0}, {1}, {2}, {3})", No * 10 + i, No, (int)QteCritMod[i], _Filtre(QteCritMod[i + 1]));
        }

        private static MetierDebit _Ticket(ContexteReplicateur Ctx, int Qte1, int Qte2)
        {
            MetierDebit debit = MetierJourneeVente.AutoCreateVente(Ctx, Magasin.Jour, Magasin.No, 1, true, true).CreateDebit(Ctx, Magasin.Vendeur, false);
            debit.AddModReg("rfin", 0m);
            if (Qte1 > 0)
                debit.AddDetail(Ctx, Magasin.Code1, TAction.Vente, Qte1);
            if (Qte2 > 0)
                debit.AddDetail(Ctx, Magasin.Code2, TAction.Vente, Qte2);
            return debit;
        }

        [Fact]
        public void LaMeilleurePromotionDuMagasinVaSurLaRemiseDeFinDeTicketEtSesLignes()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                Journee.AjouterRemiseFin(ctx);
                // 20 % sur deux chemises, 10 % sur une : les deux chemises à 20 % valent mieux
                _Promo(ctx, 1, "pourcentage", "0.2", 2, Magasin.No);
                _Promo(ctx, 2, "pourcentage", "0.1", 1, Magasin.No);
                MetierDebit debit = _Ticket(ctx, 2, 1);

                MetierDebit.ModReg remise = debit.RechercherRemise(ComportementReglement.ModeRemiseFin);
                Assert.Equal(12m, remise.Rg);
                Assert.Equal(12m, debit.GetDetVtes()[0].RemiseAutoRu);
                debit.AddModReg("es", debit.GetTotalDetail() - remise.Rg);
                debit.Sauvegarde(ctx);
                Assert.Equal(12m, ctx.SqlGet<decimal>("SELECT rg FROM modreg WHERE no_reglement = {0}", Journee.RemiseFin));
            }
        }

        [Fact]
        public void LeDernierArticleEstLeMoinsCherDeToutesLesUnitesDuGroupe()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                Journee.AjouterRemiseFin(ctx);
                // une chemise (30) et un pantalon (45,50) : le moins cher des deux à moitié prix
                _Promo(ctx, 1, "isdernier, pourcentage", "true, 0.5", 1, Magasin.No, 1, Magasin.No + 16384);
                MetierDebit debit = _Ticket(ctx, 1, 1);

                Assert.Equal(15m, debit.RechercherRemise(ComportementReglement.ModeRemiseFin).Rg);
            }
        }

        [Fact]
        public void UnBonSurLArticleLePlusCherEnPrendSonPourcentage()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                Journee.AjouterRemiseFin(ctx);
                int flag = (int)(ComportementReglement.RemiseBonretour | ComportementReglement.Valider);
                ctx.SqlExecute(@"DELETE FROM bon; INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, no_monnaies, flag) VALUES ({0}, 'bf', 'Bon fidélité', {1}, {2});
                    INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag) VALUES ({0}, {0}, 'bf', 'Bon fidélité', {1}, {2});
                    INSERT INTO code (no_code, code, type) VALUES ({0}, '2900000000017', {3});
                    INSERT INTO bon (no_bon, no_code, type_bon, montant, pourcentage, pluscher, no_monnaies, date_emis) VALUES ({0}, {0}, {4}, 0, 10, true, {1}, {5})",
                    Journee.RemiseFin + 16384, Magasin.No, flag, (int)TTypeDeCode.Bon, (int)TemplateObjet.TType_Bon.FIDELITE, Magasin.Jour.AddDays(-3));
                MetierDebit debit = _Ticket(ctx, 1, 1);

                Assert.Equal(4.55m, debit.AddBonModReg(ctx, "2900000000017").Rg);
            }
        }

        [Fact]
        public void UnSeuilDeMontantPrendLesArticlesQuiLAtteignentHorsCeuxDejaEnPromotion()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                Journee.AjouterRemiseFin(ctx);
                // le pantalon à 10 %, puis 5 € dès 50 € de chemises
                _Promo(ctx, 1, "pourcentage", "0.1", 1, Magasin.No + 16384);
                _Promo(ctx, 2, "remisemontant, montantbase, montantremise", "true, 50, 5", 1, Magasin.No);
                MetierDebit debit = _Ticket(ctx, 2, 1);

                Assert.Equal(9.55m, debit.RechercherRemise(ComportementReglement.ModeRemiseFin).Rg);
                Assert.Equal(5m, debit.GetDetVtes()[0].RemiseAutoRu);
                Assert.Equal(4.55m, debit.GetDetVtes()[1].RemiseAutoRu);
            }
        }
    }
}
