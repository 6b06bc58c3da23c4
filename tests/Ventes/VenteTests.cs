using System;
using evroBex;
using LoadResources;
using norteRo.QueVeuxTu;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Une vente de bout en bout : la journée du magasin et de la caisse, un ticket, deux articles saisis par leur
    /// code, le règlement en espèces qui l'équilibre, l'enregistrement par le service.
    /// </summary>
    [Collection("Base")]
    public class VenteTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        [Fact]
        public void UnTicketRegleEnEspecesEstEnregistreAvecSesTaxesEtUnTicketDesequilibreEstRefuse()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 2);
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);
                Assert.Equal(105.5m, debit.GetTotalDetail());

                Assert.Throws<LException>(() => debit.Sauvegarde(ctx));

                debit.AddModReg("es", 105.5m);
                debit.Sauvegarde(ctx);

                long no = ctx.SqlGet<long>("SELECT no_ligvte FROM ligvte");
                Assert.Equal(105.5m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvte = {0}", no));
                Assert.Equal(87.92m, ctx.SqlGet<decimal>("SELECT pvtht FROM ligvte WHERE no_ligvte = {0}", no));
                Assert.Equal(2, ctx.SqlGet<long>("SELECT count(*) FROM detvte WHERE no_ligvte = {0}", no));
                Assert.Equal(60m, ctx.SqlGet<decimal>("SELECT pvt FROM detvte WHERE no_ligvte = {0} AND code = {1}", no, Magasin.Code1));
                Assert.Equal(17.58m, ctx.SqlGet<decimal>("SELECT tva FROM tvavte WHERE no_ligvte = {0}", no));
                Assert.Equal(105.5m, ctx.SqlGet<decimal>("SELECT rg FROM modreg WHERE no_ligvte = {0}", no));
                Assert.NotNull(ctx.SqlGet<string>("SELECT signature FROM ligvte WHERE no_ligvte = {0}", no));

                MetierDebit echec = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                echec.AddDetail(ctx, Magasin.Code1, TAction.Vente, 1);
                echec.AddModReg("es", 30m);
                echec.EvApresSauvegarde += (s, e) => throw new LException("échec après l'écriture");
                Assert.Throws<LException>(() => echec.Sauvegarde(ctx));
                Assert.Equal(1, ctx.SqlGet<long>("SELECT count(*) FROM ligvte"));
            }
        }
    }
}
