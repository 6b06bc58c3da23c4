using System;
using System.Collections.Generic;
using evroBex;
using norroZo;
using RepDaemon;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Ventes
{
    /// <summary>
    /// Synchronisation des ventes avec le Méta-Central : les tickets numérotés TLR des magasins suivis partent comme
    /// objets Ticket (lignes, règlements, étiquette Méta-Central), et un Ticket reçu s'enregistre une seule fois comme vente.
    /// </summary>
    [Collection("Base")]
    public class MetaCentralVentesTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Journee.Vider(ctx);
                ctx.SqlExecute("DELETE FROM internaldatas WHERE data_name = 'IDMETA'");
            }
            _Service.Arreter();
        }

        [Fact]
        public void UnTicketExporteSeReimporteUneSeuleFoisCommeVente()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Magasin.Remplir(ctx, true);
                ctx.SqlExecute("UPDATE code SET type = 1");
                // le numéro Méta-Central du service (sans licence installée)
                ctx.SqlExecute("DELETE FROM internaldatas WHERE data_name = 'IDMETA'; INSERT INTO internaldatas (data_name, data_value) VALUES ('IDMETA', 'LIC-A')");
                Magasin.Vente(ctx);
                MetierDebit.CalculTLRKey(ctx);
                long keytlr = ctx.SqlGet<long>("SELECT keytlr FROM ligvte");

                var etat = new MetaCentral.EtatServeur { AppelLicenceID = "central" };
                etat.MetaComportement.Magasins = new List<int> { 1 };
                var tickets = new List<MetierDebit.Ticket>();
                MetierDebit.Ticket.Export(ctx, etat, tickets.Add);

                MetierDebit.Ticket ticket = Assert.Single(tickets);
                Assert.Equal(MetaCentral.GetTagKeyTlr(keytlr, "central"), ticket.TagMeta);
                Assert.Equal(1, ticket.CodeMagasin);
                Assert.Equal(new[] { Magasin.Code1, Magasin.Code2 }, ticket.Details.ConvertAll(d => d.CodeBarre));
                Assert.Equal(60m, ticket.Details[0].PVT);
                Assert.Equal("ES", ticket.Reglements[0].Type.ToUpper());
                Assert.Equal(105.5m, ticket.Reglements[0].Rg);

                // reçu d'une autre caisse du Méta-Central
                ticket.TagMeta = "caisse2+00000000001";
                ticket.Caisse = 2;
                var comportement = new MetaCentral.MetaComportement { Nom = "meta", NoCaisse = Magasin.Vendeur };
                MetierDebit.Ticket.Importation(ctx, comportement, ticket);
                MetierDebit.Ticket.Importation(ctx, comportement, ticket);

                long no = ctx.SqlGet<long>("SELECT no_ligvte FROM ligvte WHERE tagmeta = 'caisse2+00000000001'");
                Assert.Equal(1, ctx.SqlGet<long>("SELECT count(*) FROM ligvte WHERE tagmeta = 'caisse2+00000000001'"));
                Assert.Equal(105.5m, ctx.SqlGet<decimal>("SELECT pvtttc FROM ligvte WHERE no_ligvte = {0}", no));
                Assert.Equal("2", ctx.SqlGet<string>("SELECT e.caisse FROM ligvte AS l JOIN entvte AS e USING(no_entvte) WHERE l.no_ligvte = {0}", no));
                Assert.Equal(3m, ctx.SqlGet<decimal>("SELECT sum(qt_vte) FROM detvte WHERE no_ligvte = {0}", no));

                // un ticket déséquilibré n'est pas enregistré et ne laisse pas sa transaction ouverte sur le contexte
                ticket.TagMeta = "caisse2+00000000002";
                ticket.Reglements[0].Rg = 100m;
                MetierDebit.Ticket.Importation(ctx, comportement, ticket);
                Assert.False(ctx.IsTransaction);
            }
        }
    }
}
