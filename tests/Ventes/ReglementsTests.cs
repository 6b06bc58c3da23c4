using System;
using System.Linq;
using evroBex;
using IOLicence;
using norteRo.QueVeuxTu;
using RepCommon;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Les règlements d'un ticket : par code, par comportement (un même mode garde une ligne), rendu de monnaie à part, retrait ; l'équilibre et les
    /// contrôles du ticket ; la remise manuelle en pourcentage et le droit qu'elle demande au-delà du plafond ; les commandes client servies par le ticket ; un règlement en devise ; la détaxe.
    /// </summary>
    [Collection("Base")]
    public class ReglementsTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        private static MetierDebit _Ticket(ContexteReplicateur Ctx)
        {
            MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(Ctx, Magasin.Jour, Magasin.No, 1, true, true);
            return journee.CreateDebit(Ctx, Magasin.Vendeur, false);
        }

        [Fact]
        public void LesReglementsSAjoutentParModeEtLeTicketSEquilibre()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierDebit debit = _Ticket(ctx);
                Assert.Equal(new[] { 3 }, debit.ListCheckData(ctx));
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 2);
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);

                Assert.Null(debit.AddModReg("xx", 10m));
                MetierDebit.ModReg cheque = debit.AddModReg("ch", 50m);
                debit.AddModReg(ComportementReglement.Espece, 40m);
                debit.AddModReg("es", 60m); // remplace les 40 en espèces
                Assert.Equal(2, debit.GetModRegs().Count);
                Assert.False(debit.IsEquilibrer());
                Assert.Equal(new[] { 2 }, debit.ListCheckData(ctx));

                debit.AddModReg("es", -4.5m);
                Assert.Equal(3, debit.GetModRegs().Count);
                Assert.True(debit.IsEquilibrer());
                Assert.Empty(debit.ListCheckData(ctx));

                debit.Remove(cheque);
                Assert.Equal(55.5m, debit.GetTotalReg());

                // magasin canadien : les espèces s'arrondissent aux 5 cents, 0,04 donne 0,05
                ctx.SqlExecute("UPDATE magasin SET pays = 'CA' WHERE no_magasin = {0}", Magasin.No);
                MetierDebit canada = _Ticket(ctx);
                ctx.SqlExecute("UPDATE magasin SET pays = 'FR' WHERE no_magasin = {0}", Magasin.No);
                Assert.Equal(0.05m, canada.AddModReg("es", 0.04m).Rg);
            }
        }

        [Fact]
        public void UneRemiseManuelleAuDelaDuPlafondDemandeUnDroit()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                ctx.UserParams.LocalComportement.OptionVente.BP100Remise = true;
                ctx.UserParams.LocalComportement.OptionVente.P100Remise = 15;
                MetierDebit debit = _Ticket(ctx);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 2);
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);

                MetierDebit.ModReg remise = debit.AddModReg("rb", null, 10m);
                Assert.Equal(10.55m, remise.Rg);
                Assert.DoesNotContain(debit.GetDroit(), d => d.P100Remise != -1);

                remise.SetP100Remise(0.2m);
                Assert.Equal(21.1m, remise.Rg);
                Assert.Equal(20m, debit.GetDroit().Single(d => d.P100Remise != -1).P100Remise);
            }
        }

        [Fact]
        public void UnTicketSeLieAuxCommandesQuIlSertEtSonReglementALaSienne()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                ctx.SqlExecute("DELETE FROM si_entcdecli; DELETE FROM si_lienvte; INSERT INTO si_entcdecli (no_si_entcdecli) VALUES ({0}), ({1})", Magasin.No, Magasin.No + 16384);
                MetierDebit debit = _Ticket(ctx);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 1);
                debit.AddCdeClis(Magasin.No);
                debit.AddCdeClis(Magasin.No + 16384);
                debit.AddCdeClis(Magasin.No);
                debit.AddModReg("es", 30m).SetSiEntCdeCli(ctx, Magasin.No + 16384);
                debit.Sauvegarde(ctx);

                long no = debit.GetLigVteNoLigVte().Value;
                Assert.Equal(new[] { Magasin.No, Magasin.No + 16384 }, ctx.SqlList<long>("SELECT no_si_entcdecli FROM si_lienvte WHERE no_ligvte = {0} ORDER BY 1", no).ToArray());
                Assert.Equal(Magasin.No + 16384, ctx.SqlGet<long>("SELECT no_si_entcdecli FROM modreg WHERE no_ligvte = {0}", no));
            }
        }

        [Fact]
        public void UnReglementEnDeviseSeConvertitAuTauxDeSaMonnaie()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long usd = Magasin.No + 16384;
                ctx.SqlExecute(@"INSERT INTO monnaies (no_monnaies, code_int_a, parite, symbole, libelle) VALUES ({0}, 'USD', 1.1, '$', 'Dollar');
                    INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, libellecourt, no_monnaies, flag) VALUES ({1}, 'usd', 'Dollars', 'usd', {0}, {2});
                    INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag) VALUES ({1}, {1}, 'usd', 'Dollars', {0}, {2})",
                    usd, Magasin.No + 16384 * 12, (int)(ComportementReglement.Devise | ComportementReglement.Valider));
                MetierDebit debit = _Ticket(ctx);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 2);
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);

                MetierDebit.ModReg dollars = debit.AddModReg("usd", 0m);
                dollars.SetDevise(55m);
                Assert.Equal(50m, dollars.Rg);
                Assert.Equal(55m, dollars.ValeurDevise);
                debit.AddModReg("es", 55.5m);
                Assert.True(debit.IsEquilibrer());
            }
        }

        [Fact]
        public void LaDetaxeRendLaTvaDuTicketEtSuitSesLignes()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long detaxe = Magasin.No + 16384 * 13;
                ctx.SqlExecute(@"INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, libellecourt, no_monnaies, flag) VALUES ({0}, 'dtx', 'Détaxe', 'dtx', {1}, {2});
                    INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag) VALUES ({0}, {0}, 'dtx', 'Détaxe', {1}, {2})",
                    detaxe, Magasin.No, (int)(ComportementReglement.DetaxeC | ComportementReglement.Valider));
                MetierDebit debit = _Ticket(ctx);
                MetierDebit.DetVte ligne = debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 2);
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);

                Assert.Equal(17.58m, debit.AddModReg("dtx").Rg);
                ligne.SetFacteur(1);
                debit.AddModReg("es", 50m);
                Assert.Equal(12.58m, debit.RechercherReg("dtx").Rg);
            }
        }
    }
}
