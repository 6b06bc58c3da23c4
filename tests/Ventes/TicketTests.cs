using System;
using System.Linq;
using evroBex;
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
                Magasin.Remplir(ctx);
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
                Magasin.Remplir(ctx);
                MetierDebit debit = Magasin.Vente(ctx);
                long no = debit.GetLigVteNoLigVte().Value;

                MetierDebit annulation = MetierDebit.LoadLigVte(ctx, no).Annulation(ctx, "Erreur de caisse", null);
                annulation.Sauvegarde(ctx);
                Assert.True(ctx.SqlGet<bool>("SELECT annulation FROM ligvte WHERE no_ligvte = {0}", no));
                Assert.Equal(-105.5m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvteann = {0}", no));
                Assert.Equal(2, ctx.SqlGet<int>("SELECT typevente FROM ligvte WHERE no_ligvteann = {0}", no));
                Assert.Equal(-3m, ctx.SqlGet<decimal>("SELECT sum(qt_vte) FROM detvte AS d JOIN ligvte AS l USING(no_ligvte) WHERE l.no_ligvteann = {0}", no));
                Assert.Equal(-105.5m, ctx.SqlGet<decimal>("SELECT sum(rg) FROM modreg AS m JOIN ligvte AS l USING(no_ligvte) WHERE l.no_ligvteann = {0}", no));

                long no2 = Magasin.Vente(ctx).GetLigVteNoLigVte().Value;
                MetierDebit modification = MetierDebit.LoadLigVte(ctx, no2);
                modification.CloneNew(ctx, "Quantité corrigée");
                modification.Sauvegarde(ctx);
                Assert.True(ctx.SqlGet<bool>("SELECT annulation FROM ligvte WHERE no_ligvte = {0}", no2));
                Assert.Equal(105.5m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvtemodif = {0}", no2));
                Assert.Equal(-105.5m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvteann = {0}", no2));
            }
        }
    }
}
