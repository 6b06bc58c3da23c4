using System;
using System.Linq;
using evroBex;
using norteRo.QueVeuxTu;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Les bons d'un ticket : un avoir remis en règlement (par son code ou son numéro, une seule fois) est marqué revenu à l'enregistrement.
    /// </summary>
    [Collection("Base")]
    public class BonsTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        [Fact]
        public void UnAvoirRemisEnReglementEstMarqueRevenu()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                ctx.SqlExecute(@"DELETE FROM bon; INSERT INTO code (no_code, code, type) VALUES ({4}, '2900000000017', {1});
                    INSERT INTO bon (no_bon, no_code, type_bon, montant, no_monnaies, date_emis) VALUES ({0}, {4}, {2}, 20, {0}, {3})",
                    Magasin.No, (int)RepCommon.TTypeDeCode.Bon, (int)TemplateObjet.TType_Bon.AVOIR, Magasin.Jour.AddDays(-3), Magasin.No + 16384 * 3);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 1);
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);

                Assert.Null(debit.AddBonModReg(ctx, "2900000000000"));
                MetierDebit.ModReg avoir = debit.AddBonModReg(ctx, "2900000000017");
                Assert.Equal(20m, avoir.Rg);
                debit.AddBonModReg(ctx, Magasin.No);
                Assert.Single(debit.GetModRegs());
                debit.AddModReg("es", 55.5m);
                debit.Sauvegarde(ctx);
                Assert.Equal(1, ctx.SqlGet<int>("SELECT n_retour FROM bon WHERE no_bon = {0}", Magasin.No));
                Assert.Equal(Magasin.No, ctx.SqlGet<long>("SELECT no_bon FROM modreg WHERE rg = 20"));
            }
        }

        [Fact]
        public void UnTicketAuPalierEmetSonChequeCadeauDeFinDeTicket()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                TOptionChAuto option = new TOptionChAuto { TypeChAuto = TypeChAuto.Remise, CalculChAuto = CalculChAuto.All, DFNJour = 30 };
                option.Paliers.Add(new TOptionChAuto.Palier { Seuil = 50m, Remise = 5m });
                option.Paliers.Add(new TOptionChAuto.Palier { Seuil = 100m, Remise = 10m });
                System.IO.StringWriter xml = new System.IO.StringWriter();
                TemplateObjet.Serialization.XmlSerialiseurs.Pour(typeof(TOptionChAuto)).Serialize(xml, option);
                ctx.SqlExecute("DELETE FROM bon; DELETE FROM paramchauto; INSERT INTO paramchauto (no_paramchauto, no_magasin, optionchauto) VALUES (1, {0}, {1})", Magasin.No, xml.ToString());

                long no = Magasin.Vente(ctx).GetLigVteNoLigVte().Value;
                ctx.SqlExecute("DELETE FROM paramchauto");
                Assert.Equal(10m, ctx.SqlGet<decimal>("SELECT montant FROM bon WHERE no_ligvte = {0} AND type_bon = {1}", no, (int)TemplateObjet.TType_Bon.Cadeau));
                Assert.Equal(Magasin.Jour.AddDays(30), ctx.SqlGet<DateTime>("SELECT date_validite FROM bon WHERE no_ligvte = {0}", no));
            }
        }
    }
}
