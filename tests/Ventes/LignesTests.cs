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
    /// Les lignes d'un ticket : ajout par article, par code, par modèle et taille, par sous-famille ; quantité,
    /// démarque, retrait ; retour lié à un ticket enregistré ; mise en attente et reprise du ticket.
    /// </summary>
    [Collection("Base")]
    public class LignesTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        [Fact]
        public void LesLignesSAjoutentSeDemarquentEtSeRetirent()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                MetierDebit.DetVte parArticle = debit.AddDetail(ctx, Magasin.No, TAction.Vente);
                MetierDebit.DetVte parModele = debit.AddDetail(ctx, Magasin.No + 16384, Magasin.No);
                MetierDebit.DetVte libre = debit.AddDetail(ctx, No_Sous_Famille: Magasin.No, Qte: 2, Pv: 12m, code: "X1", libelle: "Retouche");
                Assert.Equal(Magasin.No, parArticle.GetNoArticle());
                Assert.Equal(Magasin.Code2.TrimStart('0'), parModele.Code);
                Assert.Null(libre.GetNoArticle());
                Assert.Equal(30m + 45.5m + 24m, debit.GetTotalDetail());

                parArticle.SetFacteur(3);
                parModele.SetSolde(50, TAction.VSP);
                Assert.Equal(StatutVte.vsNormal, parArticle.Statut);
                Assert.Equal(22.75m, parModele.PVS);
                Assert.Equal(90m + 22.75m + 24m, debit.GetTotalDetail());

                libre.Remove();
                Assert.Equal(2, debit.GetDetVtes().Count);
                Assert.Equal(112.75m, debit.GetTotalDetail());

                // un modèle donné sans taille ni code s'ajoute quand même, en ligne sans code
                Assert.Equal("", debit.AddDetail(ctx, Magasin.No, No_LibTaille: null).Code);

                // magasin en prix HT : le total HT réel d'une ligne démarquée est le total démarqué
                ctx.SqlExecute("UPDATE magasin SET enpvht = true WHERE no_magasin = {0}", Magasin.No);
                MetierDebit enHT = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true).CreateDebit(ctx, Magasin.Vendeur, false);
                ctx.SqlExecute("UPDATE magasin SET enpvht = false WHERE no_magasin = {0}", Magasin.No);
                MetierDebit.DetVte ligneHT = enHT.AddDetail(ctx, No_Sous_Famille: Magasin.No, Qte: 2, Pv: 12m, code: "X2", libelle: "Retouche");
                ligneHT.SetSolde(50, TAction.VSP);
                Assert.Equal(12m, ligneHT.PVTHT_Reel);
            }
        }

        [Fact]
        public void UnRetourSeLieALaLigneDuTicketEnregistreUneSeuleFois()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierDebit vente = MetierDebit.LoadLigVte(ctx, Magasin.Vente(ctx).GetLigVteNoLigVte().Value);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit retour = journee.CreateDebit(ctx, Magasin.Vendeur, false);

                MetierDebit.DetVte ligne = retour.AddRetourLien(ctx, vente, Magasin.Code2);
                Assert.Equal(-1, ligne.QT_Vte);
                Assert.Equal(-45.5m, retour.GetTotalDetail());
                Assert.Null(retour.AddRetourLien(ctx, vente, Magasin.Code2));
                retour.AddModReg("es", -45.5m);
                retour.Sauvegarde(ctx);
                long noDetVte = vente.GetDetVtes().Single(d => d.Code == Magasin.Code2).GetNoDetVte().Value;
                Assert.Equal(1, ctx.SqlGet<int>("SELECT count(*) FROM ligvtelien WHERE no_detvte = {0}", noDetVte));
            }
        }

        [Fact]
        public void UnTicketMisEnAttenteEstGardeParLaJourneeEtJournalise()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                debit.AddDetail(ctx, Magasin.Code1, TAction.Vente);
                logger.ULog.AppLog.KeepLines = true;
                Func<string> audits = () => string.Join(" ", logger.ULog.AppLog.Lines.Where(l => l.Contains("Audit NF525 ") && !l.Contains("non écrit"))
                    .Select(l => l.Substring(l.IndexOf("Audit NF525 ") + 12, 3)));
                string avant = audits();

                debit.RecupeLog();
                Assert.Equal(avant, audits());
                debit.Pause();
                debit.SetMemAttente(true);
                debit.PauseLog();
                Assert.Same(debit, journee.DebitsEnPause.Single());
                debit.RecupeLog();
                Assert.Equal((avant + " 141 320 142").Trim(), audits());
            }
        }

        [Fact]
        public void UneLigneDeCodeInconnuPrendLesTaxesDeSaSousFamille()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                long livres = Magasin.No + 16384;
                ctx.SqlExecute(@"INSERT INTO groupe_taxe (no_groupe_taxe, taxe1, code_tva) VALUES ({0}, 1.055, 2);
                    INSERT INTO sous_famille (no_sous_famille, no_groupe_taxe, code_rfs, libelle) VALUES ({0}, {0}, 'LI', 'Livres')", livres);
                MetierParametre parametres = new MetierParametre(_Service.ParamsSet, null, Magasin.No.ToString(), "16384") { SystemCache = ctx.UserParams.SystemCache };
                parametres.SetValue("ParamsRFSInconnue", true);
                ctx.ChangeParams(parametres);
                MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, Magasin.Jour, Magasin.No, 1, true, true);
                MetierDebit debit = journee.CreateDebit(ctx, Magasin.Vendeur, false);
                MetierDebit.DetVte ligne = debit.AddDetail(ctx, No_Sous_Famille: null, Pv: 10m, code: "999001", libelle: "Livre");
                debit.AddModReg("es", 10m);
                Assert.Contains(20, debit.ListCheckData(ctx)); // la ligne d'un code inconnu attend sa sous-famille

                ligne.SetClassification(ctx, livres);
                Assert.Equal(livres, ligne.GetNoSousFamille());
                Assert.Equal(1.055m, ligne.Taxe1);
                Assert.DoesNotContain(20, debit.ListCheckData(ctx));
                ctx.SqlExecute("DELETE FROM sous_famille WHERE no_sous_famille = {0}; DELETE FROM groupe_taxe WHERE no_groupe_taxe = {0}", livres);
            }
        }
    }
}
