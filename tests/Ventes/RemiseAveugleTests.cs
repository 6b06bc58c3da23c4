using System;
using System.Linq;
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
    /// Remise en banque à l'aveugle : la journée donne un montant à compter par mode de règlement soumis au contrôle ;
    /// un montant faux est refusé jusqu'au nombre d'erreurs permis, le montant juste s'enregistre avec son journal.
    /// </summary>
    [Collection("Base")]
    public class RemiseAveugleTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                Journee.Vider(ctx);
            _Service.Arreter();
        }

        [Fact]
        public void LeMontantCompteParModeDeReglementEstControleEtEnregistre()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                // espèces (fond de caisse 50, 20 déjà remis) et chèques (aucun ce jour) soumis au contrôle
                ctx.SqlExecute("UPDATE reglement SET remiseaveugle = true, no_monnaies = NULL");
                ctx.SqlExecute("INSERT INTO reglement (no_reglement, type_reg, libelle, flag, remiseaveugle) VALUES ({0}, 'ch', 'Chèques', {1}, true)",
                    Journee.RemiseFin, (int)(RepCommon.ComportementReglement.Cheque | RepCommon.ComportementReglement.Valider));
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 2);
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);
                debit.AddModReg("es", 105.5m);
                debit.Sauvegarde(ctx);
                ctx.SqlExecute("INSERT INTO gestioncaisse (no_gestioncaisse, no_entvte, no_monnaies, fondcaisse, remiseespece) VALUES (1, {0}, 16384, 50, 20)", journee.GetEntVteNoEntVte());

                MetierRBAvengle rb = journee.LoadRBAvengle(ctx);
                MetierRBAvengle.RemiseAvengle especes = rb.GetRemiseAvengles().Single(r => r.Libelle == "Espèces");
                MetierRBAvengle.RemiseAvengle cheques = rb.GetRemiseAvengles().Single(r => r.Libelle == "Chèques");
                especes.Montant = 100;
                Assert.Throws<LException>(() => rb.Sauvegarde(ctx));
                Assert.Equal("(Espèces)", rb.ReglementErreur);
                Assert.Equal(2, rb.GetValeurCptReste());

                especes.Montant = 135.5m;
                Assert.True(cheques.IsCorrecte());
                rb.Sauvegarde(ctx);
                Assert.Equal(135.5m, ctx.SqlGet<decimal>("SELECT montant FROM remiseaveugle WHERE no_reglement = {0}", Magasin.No));
                Assert.Equal(0m, ctx.SqlGet<decimal>("SELECT montant FROM remiseaveugle WHERE no_reglement = {0}", Journee.RemiseFin));
                Assert.Equal(5, rb.LogImpression.Count); // début, une erreur, deux règlements, fin
            }
        }

        [Fact]
        public void UnMontantFauxPasseQuandLesErreursPermisesSontEpuisees()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                ctx.SqlExecute("UPDATE reglement SET remiseaveugle = true, no_monnaies = NULL");
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierRBAvengle rb = journee.LoadRBAvengle(ctx);
                rb.GetRemiseAvengles().Single().Montant = 10;

                Assert.Throws<LException>(() => rb.Sauvegarde(ctx));
                Assert.Throws<LException>(() => rb.Sauvegarde(ctx));
                rb.Sauvegarde(ctx);
                Assert.Equal(10m, ctx.SqlGet<decimal>("SELECT montant FROM remiseaveugle"));
            }
        }
    }
}
