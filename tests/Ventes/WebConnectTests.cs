using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using evroBex;
using LoadResources;
using norroZo;
using ralrifen_Clients;
using RepCommon;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Commandes du site marchand (WebConnect) : une commande devient un ticket enregistré avec son client, se
    /// retrouve par sa référence extérieure, n'est pas importée deux fois ; un règlement réservé à la caisse est refusé. Un nouveau client du site ou
    /// d'un ticket du Méta-Central reçoit une carte du type de son magasin, par laquelle le ticket le porte. Sur les seules lignes fixes du schéma
    /// (groupe de taxes 16384, modes de règlement des remises), un code inconnu est une ligne à zéro et la commande enregistrée se relit.
    /// </summary>
    [Collection("Base")]
    public class WebConnectTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                Journee.Vider(ctx);
            _Service.Arreter();
        }

        private static readonly WebConnectConfig _Config = new WebConnectConfig { Nom = "site", Prefix = "WEB", NoMagasin = Magasin.No, CodeCaisse = 90, CodeCaissier = 7 };

        private static MetierDebit.WebConnectVenteUpdateable _Commande(string Reglement)
        {
            return new MetierDebit.WebConnectVenteUpdateable
            {
                RefExt = "C-1001",
                Details = new List<MetierDebit.WebConnectDetailVente> { new MetierDebit.WebConnectDetailVente { SKU = Magasin.Code1, Qte = 2 } },
                Reglements = new List<MetierDebit.WebConnectReglement> { new MetierDebit.WebConnectReglement { Code = Reglement, Montant = 60, TransactionId = "T-77" } },
                Client = new MetierClient.WebConnectClientMinimal { Mail = "lea@exemple.fr", Nom = "Durand", Prenom = "Léa", Ville = "Lyon" }
            };
        }

        [Fact]
        public void UneCommandeDevientUnTicketEnregistreAvecSonClientEtSeRetrouve()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                MetierDebit.WebConnectVenteUpdateable commande = _Commande("es");
                commande.Details.Add(new MetierDebit.WebConnectDetailVente { SKU = Magasin.Code2, Qte = 0 }); // ligne à quantité nulle, ignorée

                long no = commande.CreateMetierDebit(ctx, _Config, true).GetLigVteNoLigVte().Value;

                Assert.Equal("WEB-C-1001", ctx.SqlGet<string>("SELECT tag FROM ligvte WHERE no_ligvte = {0}", no));
                Assert.Equal("90", ctx.SqlGet<string>("SELECT e.caisse FROM ligvte AS l JOIN entvte AS e USING(no_entvte) WHERE l.no_ligvte = {0}", no));
                Assert.Equal(60m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvte = {0}", no));
                Assert.Equal("T-77", ctx.SqlGet<string>("SELECT transacid FROM modreg WHERE no_ligvte = {0}", no));
                Assert.Equal("Durand", ctx.SqlGet<string>("SELECT nom FROM membre WHERE mail1 = 'lea@exemple.fr'"));
                Assert.Equal("es", commande.Reglements[0].Code);
                Assert.Equal(20m, commande.Details[0].TauxTVA);

                Assert.Equal(no, new MetierDebit.WebConnectVenteId { RefExt = "C-1001" }.GetMetierDebit(ctx, "WEB").GetLigVteNoLigVte());
                Assert.Equal(no, new MetierDebit.WebConnectVenteId { NoTicket = no }.GetMetierDebit(ctx, "WEB").GetLigVteNoLigVte());
                Assert.Equal(no, _Commande("es").CreateMetierDebit(ctx, _Config, true).GetLigVteNoLigVte());
                Assert.Equal(1, ctx.SqlGet<long>("SELECT count(*) FROM ligvte"));
            }
        }

        [Fact]
        public void UnNouveauClientDuSiteOuDuMetaCentralEstLieAuTicketParSaCarte()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                ctx.SqlExecute("DELETE FROM typecarte; DELETE FROM typecartemagasin; INSERT INTO typecarte (no_typecarte, libelle) VALUES ({0}, 'Paris'); INSERT INTO typecartemagasin (no_typecarte, no_magasin) VALUES ({0}, {0})", Magasin.No);

                long no = _Commande("es").CreateMetierDebit(ctx, _Config, true).GetLigVteNoLigVte().Value;
                Assert.Equal("lea@exemple.fr", ctx.SqlGet<string>("SELECT m.mail1 FROM ligvte AS l JOIN carte AS c USING(no_carte) JOIN membre AS m USING(no_membre) WHERE l.no_ligvte = {0}", no));

                ctx.SqlExecute("UPDATE code SET type = 1");
                MetierDebit.Ticket ticket = new MetierDebit.Ticket { TagMeta = "caisse2+00000000001", CodeMagasin = 1, Caisse = 2, DateValeur = Magasin.Jour, Client = new MetierClient.Client { Nom = "Martin" } };
                ticket.Cles.Add("meta-77");
                ticket.Client.Cles.Add("meta-77");
                ticket.Details.Add(new MetierDebit.Ticket.Detail { CodeBarre = Magasin.Code1, Qte = 1 });
                ticket.Reglements.Add(new MetierDebit.Ticket.Reglement { Type = "es", Rg = 30 });
                MetierDebit.Ticket.Importation(ctx, new MetaCentral.MetaComportement { Nom = "meta", NoCaisse = Magasin.Vendeur, GestionClient = true, NoMagasinClient = Magasin.No }, ticket);
                Assert.Equal("Martin", ctx.SqlGet<string>("SELECT m.nom FROM ligvte AS l JOIN carte AS c USING(no_carte) JOIN membre AS m USING(no_membre) WHERE l.tagmeta = 'caisse2+00000000001'"));
            }
        }

        [Fact]
        public void SurLesLignesFixesDuSchemaUnCodeInconnuEstUneLigneAZeroEtLaCommandeSeRelit()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                ctx.SqlExecute("DELETE FROM groupe_taxe");
                _LignesDuSchema(ctx, "groupe_taxe", "sous_famille", "rev_reglement", "reglement");
                MetierDebit.WebConnectVenteUpdateable commande = _Commande("es");
                commande.Details.Add(new MetierDebit.WebConnectDetailVente { SKU = "4000000000017", Qte = 1 });

                MetierDebit relue = commande.CreateMetierDebit(ctx, _Config, true);
                Assert.Equal(60m, relue.GetTotalDetail());
                Assert.Equal(0m, ctx.SqlGet<decimal>("SELECT pvtttc FROM detvte WHERE no_ligvte = {0} AND code = '4000000000017'", relue.GetLigVteNoLigVte()));
            }
        }

        /// <summary>Remet les lignes que schema/schema.sql livre dans ces tables (le magasin de test les efface).</summary>
        private static void _LignesDuSchema(ContexteReplicateur Ctx, params string[] Tables)
        {
            string dossier = Path.GetDirectoryName(typeof(WebConnectTests).Assembly.Location);
            while (!File.Exists(Path.Combine(dossier, "schema", "schema.sql")))
                dossier = Path.GetDirectoryName(dossier);
            foreach (string ligne in File.ReadLines(Path.Combine(dossier, "schema", "schema.sql")))
                if (Tables.Any(t => ligne.StartsWith("INSERT INTO " + t + " ")))
                    Ctx.SqlExecute(ligne);
        }

        [Fact]
        public void UnReglementReserveALaCaisseEstRefuse()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx);
                Assert.Throws<LException>(() => _Commande("rf").CreateMetierDebit(ctx, _Config, true));
                Assert.Equal(0, ctx.SqlGet<long>("SELECT count(*) FROM ligvte"));
            }
        }
    }
}
