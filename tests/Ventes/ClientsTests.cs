using System;
using System.Linq;
using evroBex;
using ralrifen_Clients;
using norteRo.QueVeuxTu;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Le client d'un ticket : sa carte (celle du magasin d'abord), sa remise et ses cadeaux de fidélité, puis ce que la caisse lit de lui : ses bons,
    /// ses tickets récents, ses cartes prépayées.
    /// </summary>
    [Collection("Base")]
    public class ClientsTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute("DELETE FROM membre; DELETE FROM carte; DELETE FROM typecarte; DELETE FROM typecartemagasin; DELETE FROM bon; DELETE FROM codecarte");
            _Service.Arreter();
        }

        [Fact]
        public void LaCarteDuMagasinEstPriseEtLeClientSeLit()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long membre = Magasin.No, autre = Magasin.No + 16384;
                ctx.SqlExecute(@"DELETE FROM membre; DELETE FROM carte; DELETE FROM typecarte; DELETE FROM typecartemagasin; DELETE FROM bon; DELETE FROM codecarte;
                    INSERT INTO membre (no_membre, nom, prenom) VALUES ({0}, 'Durand', 'Paul');
                    INSERT INTO typecarte (no_typecarte, libelle) VALUES ({0}, 'Ailleurs'), ({1}, 'Paris');
                    INSERT INTO typecartemagasin (no_typecarte, no_magasin) VALUES ({0}, 99), ({1}, {0});
                    INSERT INTO carte (no_carte, no_membre, no_typecarte) VALUES ({0}, {0}, {0}), ({1}, {0}, {1});
                    INSERT INTO code (no_code, code, type) VALUES ({2}, '2910000000015', {3}), ({5}, '2920000000014', {6});
                    INSERT INTO codecarte (no_codecarte, no_code, no_carte) VALUES ({5}, {5}, {1});
                    INSERT INTO bon (no_bon, no_code, type_bon, montant, no_monnaies, date_emis, no_membre) VALUES ({0}, {2}, 1, 12, {0}, {4}, {0})",
                    membre, autre, Magasin.No + 16384 * 3, (int)RepCommon.TTypeDeCode.Bon, Magasin.Jour, Magasin.No + 16384 * 4, (int)RepCommon.TTypeDeCode.Carte);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);

                Assert.Equal(autre, debit.AddCarte(ctx, No_Membre: membre).GetCarteNoCarte());
                Assert.True(debit.IsCarte());
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 1);
                debit.AddModReg("es", 30m);
                debit.Sauvegarde(ctx);
                Assert.Equal(autre, ctx.SqlGet<long>("SELECT no_carte FROM ligvte WHERE no_ligvte = {0}", debit.GetLigVteNoLigVte()));

                MetierDebit suivant = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                suivant.AddCarte(ctx, No_Membre: membre);
                Assert.Equal("2910000000015", suivant.LBons.Single().Code);
                Assert.Equal(debit.GetLigVteNoLigVte(), suivant.ListTicketRecent.Single().no_ligvte);
                Assert.Empty(suivant.LCPCarte);
            }
        }

        [Fact]
        public void LaCarteDeFideliteAccordeSaRemiseEtSesCadeauxAuPalierEtSeMetAJour()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierTypeCarteClient.Options options = new MetierTypeCarteClient.Options();
                options.Carte.ActionCarte = TypeCarte.tcrFidelite;
                options.Fidelite = new TFidelite { Declancheur = Declancheur.dclAch, Avantage = Avantage.maRepot };
                options.Fidelite.Paliers.Add(50m);
                options.Fidelite.ListPourcentage.Add(10m);
                ctx.SqlExecute(@"DELETE FROM membre; DELETE FROM carte; DELETE FROM typecarte; DELETE FROM codecarte;
                    INSERT INTO membre (no_membre, nom) VALUES ({0}, 'Durand');
                    INSERT INTO typecarte (no_typecarte, libelle, options) VALUES ({0}, 'Fidélité', {1});
                    INSERT INTO carte (no_carte, no_membre, no_typecarte, vente) VALUES ({0}, {0}, {0}, 200);
                    INSERT INTO code (no_code, code, type) VALUES ({2}, '2920000000014', {3});
                    INSERT INTO codecarte (no_codecarte, no_code, no_carte) VALUES ({2}, {2}, {0})",
                    Magasin.No, options.ToXml(), Magasin.No + 16384 * 4, (int)RepCommon.TTypeDeCode.Carte);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddCarte(ctx, CodeCarte: "2920000000014");
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente, 1);
                Assert.Null(debit.RechercherReg("rf"));
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);

                Assert.Equal(7.55m, debit.RechercherReg("rf").Rg);
                MetierDebit.DetVte cadeau = debit.AddCadeaux(ctx, new MetierCarteClient.InfoCadeaux { code_barre = Magasin.Code1, Point = 100 });
                Assert.Equal(0m, cadeau.PVT);
                debit.AddModReg("es", 75.5m - 7.55m);
                Assert.Contains(13, debit.ListCheckData(ctx)); // une carte de fidélité par paliers n'a pas de points à dépenser
                cadeau.InfoCadeaux.Point = 0;
                debit.Sauvegarde(ctx);
                Assert.Contains("<code_barre>" + Magasin.Code1 + "</code_barre>", ctx.SqlGet<string>("SELECT infovte FROM detvte WHERE no_ligvte = {0} AND pvt = 0", debit.GetLigVteNoLigVte()));
                Assert.Equal(7.55m, ctx.SqlGet<decimal>("SELECT rg FROM modreg AS m JOIN reglement AS r USING(no_reglement) WHERE r.type_reg = 'rf'"));
                Assert.Equal(0m, ctx.SqlGet<decimal>("SELECT vente FROM carte WHERE no_carte = {0}", Magasin.No)); // palier atteint : le cumul repart
            }
        }

        [Fact]
        public void LaCarteMultiCartePrendLeNiveauAcheteEtLeRendALAnnulation()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long niveau1 = Magasin.No + 16384; // le pantalon (Code2) vend le niveau 1
                MetierTypeCarteClient.Options options = new MetierTypeCarteClient.Options();
                options.Carte.ActionCarte = TypeCarte.tcrFidelite;
                options.Carte.PluginFID = PluginFID.FidCarteMultiCarte;
                options.Carte.NoCritmod1 = niveau1;
                options.Carte.NbJour = 365;
                options.Fidelite = new TFidelite { Declancheur = Declancheur.dclAch, Avantage = Avantage.maRepot };
                options.Fidelite.Paliers.Add(500m);
                options.Fidelite.ListPourcentage.Add(10m);
                ctx.SqlExecute(@"DELETE FROM membre; DELETE FROM carte; DELETE FROM typecarte; DELETE FROM codecarte;
                    INSERT INTO membre (no_membre, nom) VALUES ({0}, 'Durand');
                    INSERT INTO typecarte (no_typecarte, libelle, options, no_critmod) VALUES ({0}, 'Multi', {1}, {4});
                    INSERT INTO carte (no_carte, no_membre, no_typecarte) VALUES ({0}, {0}, {0});
                    INSERT INTO code (no_code, code, type) VALUES ({2}, '2920000000014', {3});
                    INSERT INTO codecarte (no_codecarte, no_code, no_carte) VALUES ({2}, {2}, {0})",
                    Magasin.No, options.ToXml(), Magasin.No + 16384 * 4, (int)RepCommon.TTypeDeCode.Carte, niveau1);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddCarte(ctx, CodeCarte: "2920000000014");
                debit.AddDetail(ctx, Magasin.Code2, TAction.Vente, 1);
                Assert.Equal(1, debit.MetierCarteClient.CarteIndex);
                debit.AddModReg("es", 45.5m);
                debit.Sauvegarde(ctx);
                Assert.Equal(1, ctx.SqlGet<int>("SELECT carteindex FROM carte WHERE no_carte = {0}", Magasin.No));
                Assert.Equal(Magasin.Jour.AddDays(365), ctx.SqlGet<DateTime>("SELECT date_validite FROM carte WHERE no_carte = {0}", Magasin.No));

                MetierDebit.LoadLigVte(ctx, debit.GetLigVteNoLigVte().Value).Annulation(ctx, "Erreur de caisse", null).Sauvegarde(ctx);
                Assert.Equal(0, ctx.SqlGet<int>("SELECT carteindex FROM carte WHERE no_carte = {0}", Magasin.No));
            }
        }

        [Fact]
        public void LaCarteAPointsOffreLesArticlesDeSonSelecteur()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierTypeCarteClient.Options options = new MetierTypeCarteClient.Options();
                options.Carte.ActionCarte = TypeCarte.tcrPoints;
                options.Point = new TPoint { Declancheur = Declancheur.dclAch, Cadeau = true };
                options.Selecteurs.Add(new MetierTypeCarteClient.Selecteur { Type = TypeSelecteur.Filtre, Donnee = 100 }); // sans filtre : tous les articles, pour 100 points
                ctx.SqlExecute(@"DELETE FROM membre; DELETE FROM carte; DELETE FROM typecarte; DELETE FROM codecarte;
                    INSERT INTO membre (no_membre, nom) VALUES ({0}, 'Durand');
                    INSERT INTO typecarte (no_typecarte, libelle, options) VALUES ({0}, 'Points', {1});
                    INSERT INTO carte (no_carte, no_membre, no_typecarte) VALUES ({0}, {0}, {0});
                    INSERT INTO code (no_code, code, type) VALUES ({2}, '2920000000014', {3});
                    INSERT INTO codecarte (no_codecarte, no_code, no_carte) VALUES ({2}, {2}, {0})",
                    Magasin.No, options.ToXml(), Magasin.No + 16384 * 4, (int)RepCommon.TTypeDeCode.Carte);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddCarte(ctx, CodeCarte: "2920000000014");

                Assert.True(debit.IsCarte());
                Assert.Equal(new long?[] { Magasin.No, Magasin.No + 16384 }, debit.MetierCarteClient.Cadeaux.Select(c => c.No_CritMod).OrderBy(n => n).ToArray());
                Assert.All(debit.MetierCarteClient.Cadeaux, c => Assert.Equal(100, c.Point));
                Assert.Contains("M1 (M)", debit.MetierCarteClient.Cadeaux.Select(c => c.Libelle));
            }
        }

        [Fact]
        public void LeMessageDeFinDeLaCarteAPointsDitSesCompteursEtLesPointsManquants()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierTypeCarteClient.Options options = new MetierTypeCarteClient.Options();
                options.Carte.ActionCarte = TypeCarte.tcrPoints;
                options.Carte.MessageFin = "<NombresPassages> passages, <MontantVentes>, <NombresPoints> points, <RestPointsPalier> avant le bon";
                options.Point = new TPoint { Declancheur = Declancheur.dclAch, Montant = true };
                options.Point.ListMontant.Add(new System.Collections.Generic.List<decimal> { 5m, 100m }); // 5 € pour 100 points
                ctx.SqlExecute(@"DELETE FROM membre; DELETE FROM carte; DELETE FROM typecarte; DELETE FROM codecarte; DELETE FROM cartepointflottant;
                    INSERT INTO membre (no_membre, nom) VALUES ({0}, 'Durand');
                    INSERT INTO typecarte (no_typecarte, libelle, options) VALUES ({0}, 'Points', {1});
                    INSERT INTO carte (no_carte, no_membre, no_typecarte, n_passage, vente) VALUES ({0}, {0}, {0}, 3, 120);
                    INSERT INTO cartepointflottant (no_cartepointflottant, no_carte, datecreation, point) VALUES ({0}, {0}, {4}, 40);
                    INSERT INTO code (no_code, code, type) VALUES ({2}, '2920000000014', {3});
                    INSERT INTO codecarte (no_codecarte, no_code, no_carte) VALUES ({2}, {2}, {0})",
                    Magasin.No, options.ToXml(), Magasin.No + 16384 * 4, (int)RepCommon.TTypeDeCode.Carte, Magasin.Jour);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddCarte(ctx, CodeCarte: "2920000000014");

                System.Globalization.NumberFormatInfo format = journee.GetNumberFormatInfo();
                Assert.Equal(string.Format(format, "3 passages, {0:c}, 40 points, 60 avant le bon", 120m), debit.GetTextTicketFidelite(format));
                ctx.SqlExecute("DELETE FROM cartepointflottant");
            }
        }
    }
}
