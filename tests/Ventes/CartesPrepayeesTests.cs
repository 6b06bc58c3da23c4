using System;
using System.Linq;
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
    /// Les cartes prépayées : vendue au ticket (une ligne de l'article du paramétrage à zéro et sa charge en règlement négatif, la carte créée à sa valeur),
    /// puis payant un ticket suivant dans la limite de sa valeur ; les deux règlements désignent la carte. Sa valeur en base baisse de ce qu'elle paie,
    /// monte de ce qu'on y charge, et l'annulation du ticket la rétablit.
    /// </summary>
    [Collection("Base")]
    public class CartesPrepayeesTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute("DELETE FROM cp_param; DELETE FROM cp_magasin; DELETE FROM cp_carte");
            _Service.Arreter();
        }

        [Fact]
        public void UneCarteVendueAuTicketPaieLeTicketSuivant()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long param = Magasin.No, carteCritMod = Magasin.No + 16384;
                ctx.SqlExecute(@"DELETE FROM cp_param; DELETE FROM cp_magasin; DELETE FROM cp_carte;
                    INSERT INTO cp_param (no_cp_param, no_critmod) VALUES ({0}, {1}); INSERT INTO cp_magasin (no_cp_param, no_magasin) VALUES ({0}, {0});
                    INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, libellecourt, no_monnaies, flag) VALUES ({2}, 'cpp', 'Carte prépayée', 'cpp', {0}, {3}), ({4}, 'rpp', 'Charge', 'rpp', {0}, {5});
                    INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag) SELECT no_rev_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag FROM rev_reglement WHERE no_rev_reglement IN ({2}, {4})",
                    param, carteCritMod, Magasin.No + 16384 * 10, (int)(ComportementReglement.CpCarte | ComportementReglement.Valider),
                    Magasin.No + 16384 * 11, (int)(ComportementReglement.Paye | ComportementReglement.Valider));
                const string Codes = "SELECT count(*) FROM code WHERE type IN ({0}, {1})";
                long codes = ctx.SqlGet<long>(Codes, (int)TTypeDeCode.Carte, (int)TTypeDeCode.Bon);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit vente = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                Assert.Equal(0m, vente.AddCPCarte(ctx, new RetourCarteInterne { No_CP_Param = param, Valeur = 45.5m }).PVT);
                Assert.Equal(-45.5m, vente.RechercherReg("rpp").Rg); // la carte se paie par une ligne de charge négative
                vente.AddModReg("es", 45.5m);
                vente.Sauvegarde(ctx);
                Assert.Equal(45.5m, ctx.SqlGet<decimal>("SELECT valeur FROM cp_carte"));
                string code = ctx.SqlGet<string>("SELECT c.code FROM cp_carte JOIN code AS c USING(no_code)");
                Assert.Equal(13, code.Length);

                MetierDebit suivant = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                suivant.AddDetail(ctx, Magasin.Code1, TAction.Vente, 2);
                Assert.Equal(45.5m, suivant.AddRegCPCarte(ctx, code).Rg);
                suivant.AddModReg("es", 14.5m);
                suivant.Sauvegarde(ctx);
                Assert.Equal(new[] { -45.5m, 45.5m }, ctx.SqlList<decimal>("SELECT m.rg FROM modreg AS m JOIN cp_carte AS c USING(no_cp_carte) ORDER BY m.rg").ToArray());
                // seule la carte vendue a un nouveau code : les règlements ne font que lire leur carte et leur bon
                Assert.Equal(codes + 1, ctx.SqlGet<long>(Codes, (int)TTypeDeCode.Carte, (int)TTypeDeCode.Bon));
            }
        }

        [Fact]
        public void UneCarteRechargeableSeRechargeAvecSonBonus()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long carte = Magasin.No;
                MetierCPParam.TOptionCP options = new MetierCPParam.TOptionCP { Rechargeable = true, ActiverBonus = true, P100 = 10 };
                ctx.SqlExecute(@"DELETE FROM cp_param; DELETE FROM cp_magasin; DELETE FROM cp_carte;
                    INSERT INTO cp_param (no_cp_param, no_critmod, optioncp) VALUES ({0}, {0}, {1}); INSERT INTO cp_magasin (no_cp_param, no_magasin) VALUES ({0}, {0});
                    INSERT INTO code (no_code, code, type) VALUES ({2}, '2930000000013', {3});
                    INSERT INTO cp_carte (no_cp_carte, no_cp_param, no_code, valeur, date_depart, vendue) VALUES ({0}, {0}, {2}, 10, {4}, true);
                    INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, libellecourt, no_monnaies, flag) VALUES ({5}, 'rpp', 'Charge', 'rpp', {0}, {6});
                    INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag) SELECT no_rev_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag FROM rev_reglement WHERE no_rev_reglement = {5}",
                    carte, options.ToXml(), Magasin.No + 16384 * 5, (int)TTypeDeCode.Carte, Magasin.Jour.AddDays(-1), Magasin.No + 16384 * 11, (int)(ComportementReglement.Paye | ComportementReglement.Valider));
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit vente = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                vente.AddDetail(ctx, Magasin.Code1, TAction.Vente, 1);
                Assert.Equal(-20m, vente.AddRechargeCPCarte(ctx, "2930000000013", 20m).Rg); // le montant chargé est un règlement négatif
                vente.AddModReg("es", 50m);
                vente.Sauvegarde(ctx);
                Assert.Equal(-20m, ctx.SqlGet<decimal>("SELECT rg FROM modreg WHERE no_cp_carte = {0}", carte));
                Assert.Equal(32m, ctx.SqlGet<decimal>("SELECT valeur FROM cp_carte")); // 10 + 20 chargés + 10 % de bonus sur le chargement
                // rechargée par son numéro de carte, le montant chargé est aussi un règlement négatif
                Assert.Equal(-20m, journee.CreateDebit(ctx, Magasin.Vendeur, false).AddRechargeCPCarte(ctx, carte, 20m).Rg);
            }
        }

        [Fact]
        public void UneCarteBaisseDeCeQuElleAPayeEtLAnnulationDuTicketLeLuiRend()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long carte = Magasin.No;
                ctx.SqlExecute(@"DELETE FROM cp_param; DELETE FROM cp_magasin; DELETE FROM cp_carte;
                    INSERT INTO cp_param (no_cp_param) VALUES ({0}); INSERT INTO cp_magasin (no_cp_param, no_magasin) VALUES ({0}, {0});
                    INSERT INTO code (no_code, code, type) VALUES ({1}, '2930000000013', {2});
                    INSERT INTO cp_carte (no_cp_carte, no_cp_param, no_code, valeur, date_depart, vendue) VALUES ({0}, {0}, {1}, 50, {3}, true);
                    INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, libellecourt, no_monnaies, flag) VALUES ({4}, 'cpp', 'Carte prépayée', 'cpp', {0}, {5});
                    INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag) SELECT no_rev_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag FROM rev_reglement WHERE no_rev_reglement = {4}",
                    carte, Magasin.No + 16384 * 5, (int)TTypeDeCode.Carte, Magasin.Jour.AddDays(-1), Magasin.No + 16384 * 10, (int)(ComportementReglement.CpCarte | ComportementReglement.Valider));
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit vente = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                vente.AddDetail(ctx, Magasin.Code1, TAction.Vente, 1);
                Assert.Equal(30m, vente.AddRegCPCarte(ctx, "2930000000013").Rg);
                vente.Sauvegarde(ctx);
                Assert.Equal(20m, ctx.SqlGet<decimal>("SELECT valeur FROM cp_carte"));

                MetierDebit suivant = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                suivant.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);
                Assert.Equal(20m, suivant.AddRegCPCarte(ctx, "2930000000013").Rg); // plafonné à ce qui lui reste
                MetierDebit.LoadLigVte(ctx, vente.GetLigVteNoLigVte().Value).Annulation(ctx, "Erreur de caisse", null).Sauvegarde(ctx);
                Assert.Equal(50m, ctx.SqlGet<decimal>("SELECT valeur FROM cp_carte"));
            }
        }
    }
}
