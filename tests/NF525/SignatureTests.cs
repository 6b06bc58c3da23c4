using System;
using LoadResources;
using logger;
using RepDaemon;
using RepGestionBase;
using RepGestionBase.Replication;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.NF525
{
    /// <summary>
    /// Signature chaînée des ventes : le service signe chaque ticket avec sa clé, créée à son premier démarrage.
    /// </summary>
    [Collection("Base")]
    public class SignatureTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        [Fact]
        public void LesVentesSontSigneesEnChaineEtUneVenteModifieeNeSeVerifiePlus()
        {
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Crypte.DossierCles, Crypte.FichierClePrivee)));
            long premier = (1L << 14) + 1, second = (2L << 14) + 1;
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM ligvte; DELETE FROM tvavte");
                ctx.SqlExecute("INSERT INTO ligvte (no_ligvte, pvtttc, heure) VALUES ({0}, 12.5, '2026-12-18 10:00'), ({1}, 30, '2026-12-18 10:05')", premier, second);
                ctx.SqlExecute("INSERT INTO tvavte VALUES (1, {0}, 'T1', 20, 12.5), (2, {1}, 'T1', 20, 20), (3, {1}, 'T2', 5.5, 10)", premier, second);
                foreach (long no in new[] { premier, second })
                {
                    Instructions envoi = new Instructions();
                    envoi.Add(new InsSignerVente("ligvte", new MagicField("no_ligvte", no.ToString(), MagicNumber.CreateMagic())));
                    ctx.SendToReplicateur(envoi);
                }
                string[] sig1 = ctx.SqlGet<string>("SELECT signature FROM ligvte WHERE no_ligvte = {0}", premier).Split('\t');
                string[] sig2 = ctx.SqlGet<string>("SELECT signature FROM ligvte WHERE no_ligvte = {0}", second).Split('\t');
                Assert.Equal("O", sig1[0]);
                Assert.Equal("N", sig2[0]);
                Assert.Equal(sig1[2], sig2[1]);
                Assert.True(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, premier), sig1[2]));
                Assert.True(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, second), sig2[2]));

                ctx.SqlExecute("UPDATE tvavte SET pvtttc = 11 WHERE no_tvavte = 3");
                Assert.False(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, second), sig2[2]));
                Assert.True(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, premier), sig1[2]));
            }
        }

        [Fact]
        public void LesDuplicatasGrandsTotauxEtFacturesSontSignesEtUnGrandTotalModifieNeSeVerifiePlus()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Journee.Remplir(ctx);
                Func<string, string, string> signature = (table, cle) => ctx.SqlGet<string>("SELECT " + cle + " FROM " + table).Split('\t')[2];
                Assert.True(Crypte.Verifier(Signature.GetChaineDuplicataASigner(ctx, Journee.No), signature("duplicata", "signature")));
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTicketASigner(ctx, Journee.No), signature("grandticket", "signature")));
                Assert.True(Crypte.Verifier(Signature.GetChaineFactureASigner(ctx, Journee.No), signature("facture", "signature")));
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(ctx, Journee.Jour, 1), signature("grandtotal", "signature")));
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(ctx, Journee.Jour, 1, "_fac"), signature("grandtotal", "signature_fac")));
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeASigner(ctx, Journee.Jour, 1), signature("grandtotalperiode", "signature")));
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeExerciceASigner(ctx, Journee.Jour, 1, "_fac"), signature("grandtotalperiodeexercice", "signature_fac")));

                ctx.SqlExecute("UPDATE grandtotal SET gt = 13");
                Assert.False(Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(ctx, Journee.Jour, 1), signature("grandtotal", "signature")));
            }
        }
    }
}
