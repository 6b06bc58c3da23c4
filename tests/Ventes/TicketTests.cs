using System;
using System.Linq;
using evroBex;
using norteRo.QueVeuxTu;
using norroZo.Parametre;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Les travaux d'un ticket enregistré : le relire par son numéro, son tag ou un de ses règlements, l'annuler, ses
    /// aides d'impression, son image pour l'API et la numérotation TLR.
    /// </summary>
    [Collection("Base")]
    public class TicketTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        [Fact]
        public void UnTicketEnregistreSeRelitParSonNumeroSonTagEtSonReglement()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long no = Magasin.Vente(ctx).GetLigVteNoLigVte().Value;
                ctx.SqlExecute("UPDATE ligvte SET tag = 'web-12', tagmeta = 'meta-12' WHERE no_ligvte = {0}", no);

                MetierDebit relu = MetierDebit.LoadLigVte(ctx, no);
                Assert.Equal(2, relu.GetDetVtes().Count);
                Assert.Equal(105.5m, relu.GetTotalDetail());
                Assert.Equal(105.5m, relu.GetTotalReg());
                Assert.Equal("ES", relu.GetModRegs().Single().Type_Reg);
                Assert.Equal(no, MetierDebit.LoadTag(ctx, "web-%").Single().GetLigVteNoLigVte());
                Assert.Equal(no, MetierDebit.LoadTagMeta(ctx, "meta-12").Single().GetLigVteNoLigVte());
                long noModReg = ctx.SqlGet<long>("SELECT no_modreg FROM modreg WHERE no_ligvte = {0}", no);
                Assert.Equal(no, MetierDebit.LoadModReg(ctx, noModReg).GetLigVteNoLigVte());
            }
        }

        [Fact]
        public void UnTicketAnnuleEstRembourseEtUnTicketModifieAnnuleLOriginal()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierDebit debit = Magasin.Vente(ctx);
                long no = debit.GetLigVteNoLigVte().Value;

                MetierDebit annulation = MetierDebit.LoadLigVte(ctx, no).Annulation(ctx, "Erreur de caisse", null);
                annulation.Sauvegarde(ctx);
                Assert.True(ctx.SqlGet<bool>("SELECT annulation FROM ligvte WHERE no_ligvte = {0}", no));
                Assert.Equal(-105.5m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvteann = {0}", no));
                Assert.Equal(2, ctx.SqlGet<int>("SELECT typevente FROM ligvte WHERE no_ligvteann = {0}", no));
                Assert.Equal(-3m, ctx.SqlGet<decimal>("SELECT sum(qt_vte) FROM detvte AS d JOIN ligvte AS l USING(no_ligvte) WHERE l.no_ligvteann = {0}", no));
                Assert.Equal(-105.5m, ctx.SqlGet<decimal>("SELECT sum(rg) FROM modreg AS m JOIN ligvte AS l USING(no_ligvte) WHERE l.no_ligvteann = {0}", no));
                // l'original, annulé après sa signature, et le ticket d'annulation se vérifient ; un montant changé ne se vérifie plus
                Func<long, bool> verifie = n => logger.Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, n), ctx.SqlGet<string>("SELECT signature FROM ligvte WHERE no_ligvte = {0}", n).Split('\t')[2]);
                Assert.True(verifie(no));
                Assert.True(verifie(annulation.GetLigVteNoLigVte().Value));
                ctx.SqlExecute("UPDATE ligvte SET pvtttc = 1 WHERE no_ligvte = {0}", no);
                Assert.False(verifie(no));

                long no2 = Magasin.Vente(ctx).GetLigVteNoLigVte().Value;
                MetierDebit modification = MetierDebit.LoadLigVte(ctx, no2);
                modification.CloneNew(ctx, "Quantité corrigée");
                modification.Sauvegarde(ctx);
                Assert.True(ctx.SqlGet<bool>("SELECT annulation FROM ligvte WHERE no_ligvte = {0}", no2));
                Assert.Equal(105.5m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvtemodif = {0}", no2));
                Assert.Equal(-105.5m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvteann = {0}", no2));
            }
        }

        [Fact]
        public void LesAidesDuTicketImprimeEtSonImagePourLApi()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                ctx.UserParams.LocalComportement.OptionVente.OpenTiroirListeReglement = "ch ES";
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 2);
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);
                debit.AddModReg("es", 50m);

                MetierDebit.TicketApi api = debit.GetTicketApi(ctx);
                Assert.Equal(2, api.Details.Count);
                Assert.Equal(60m, api.Details[0].PVT);
                Assert.Equal(7, api.Details[0].CodeVendeur);
                Assert.Equal(50m, api.Reglement.Single().Rg);
                Assert.False(api.IsSauve);
                Assert.True(debit.IsOpenTiroir());

                debit.AddModReg("es", 105.5m);
                Assert.Equal(105.5m, debit.GetModRegs().Single().Rg);
                Assert.True(debit.GetTicketApi(ctx).IsSauve);
                debit.Sauvegarde(ctx);

                MetierDebit relu = MetierDebit.LoadLigVte(ctx, debit.GetLigVteNoLigVte().Value);
                string info = relu.InfoVente().ToString();
                Assert.Contains("|" + Magasin.Code1 + "|", info);
                Assert.Contains("|ES|", info);
                Assert.Equal(17.58m, relu.GetTVAVtes().Single().TVA);
                string signature = ctx.SqlGet<string>("SELECT signature FROM ligvte WHERE no_ligvte = {0}", debit.GetLigVteNoLigVte());
                Assert.Equal(logger.Crypte.CodeCleDebit(signature.Split('\t')[2]), relu.GetCodeCleDebit());
                relu.ImpressionEmail(ctx, true);
                Assert.True(ctx.SqlGet<bool>("SELECT tiketmail FROM ligvte WHERE no_ligvte = {0}", debit.GetLigVteNoLigVte()));
                relu.CompteTicket();
                relu.CompteTicket();
                Assert.Equal(2, relu.GetLigVteTicket());
            }
        }

        [Fact]
        public void LesTicketsPrennentUnNumeroTlrParLotJusquAZero()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                Magasin.Vente(ctx);
                Magasin.Vente(ctx);
                Assert.Equal(2, MetierDebit.CalculTLRKey(ctx));
                Assert.Equal(0, MetierDebit.CalculTLRKey(ctx));
                Assert.Equal(2, ctx.SqlGet<long>("SELECT count(DISTINCT keytlr) FROM ligvte"));
                Assert.Equal(ctx.SqlGet<long>("SELECT max(keytlr) FROM ligvte"), ctx.SqlGet<long>("SELECT max_no_interne FROM maxtable WHERE nomtable = 'keytlrligvte'"));
            }
        }

        [Fact]
        public void LeTotalAfficheEstLeResteAPayerPuisLaMonnaieRendue()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                // les paramètres que déclare piu-Ventes, sans réglage : deux décimales
                MetierParametre parametres = new MetierParametre(_Service.ParamsSet, null, Magasin.No.ToString(), "16384") { SystemCache = ctx.UserParams.SystemCache };
                ctx.ChangeParams(parametres);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 1);
                debit.AddModReg("es", 1.30m);
                Assert.Equal(string.Format("{0:n2} €", 28.70m), debit.GetTicketApi(ctx).TotalAfficher);

                debit.AddModReg("es", 31.30m);
                debit.AddModReg("es", -1.30m); // la monnaie rendue
                debit.Sauvegarde(ctx);
                Assert.Equal(string.Format("Précédent rendu {0:n2} €", 1.30m), MetierDebit.LoadLigVte(ctx, debit.GetLigVteNoLigVte().Value).GetTicketApi(ctx).TotalAfficher);
            }
        }
    }
}
