using System;
using System.IO;
using System.Linq;
using System.Threading;
using LoadResources;
using NetworkLayer.Comm;
using RepClient;
using RepClient.RepMessaging;
using RepCommon;
using RepDaemon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaires;
using TemplateObjet;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.ServiceRepDaemon
{
    /// <summary>
    /// Le service de réplication démarré sur la base de test, et des postes qui s'y connectent par RepStream.
    /// </summary>
    [Collection("Base")]
    public class ServiceTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();
        private readonly ProgressTraitment _tt = new ProgressTraitment(LString.From("poste"), null, null);

        public void Dispose()
        {
            _Service.Arreter();
        }

        private RepStream Connecter(string Utilisateur = "admin", string MotDePasse = "secret")
        {
            RepStream poste = new RepStream();
            poste.Open(_tt, "127.0.0.1", Utilisateur, MotDePasse, new OpenConfig(), _Service.ListeningPort);
            return poste;
        }

        [Fact]
        public void LeServiceDemarreEcouteEtSArrete()
        {
            Assert.True(_Service.Connected);
            Connecter().Close();
            _Service.Arreter();
            Assert.False(_Service.Connected);
            Assert.ThrowsAny<Exception>(() => Connecter());

            string reglages = Path.GetTempFileName();
            File.WriteAllText(reglages, "<Reglages><Base>Host=127.0.0.1;Port=1;Username=postgres;Database=gestion;Timeout=2</Base><Port>0</Port></Reglages>");
            Assert.Equal(2, Program.Main(new[] { reglages }));
            File.Delete(reglages);
        }

        [Fact]
        public void UnPosteConnecteEnvoieUneOperation()
        {
            Assert.Throws<UnauthorizedAccessException>(() => Connecter("admin", "faux"));
            RepStream poste = Connecter();
            Assert.Equal(ErrorCodes.BadArgs, new RepStream().Let(p =>
            {
                p.Open(_tt, "127.0.0.1", "", "", new OpenConfig { LogInEmergencyMode = true }, _Service.ListeningPort);
                return p.Send(_tt, "OPERATION").AnswerCode;
            }));

            string table = "essai" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute($"CREATE TABLE {table} (no_{table} bigint PRIMARY KEY, libelle text)");
            MagicField cle = new MagicField("no_" + table);
            RepJob travail = new RepJob(new InsInsertMagic(table, new Field[] { cle, new Field("libelle", "écharpe") }));
            RepMessage reponse = poste.Send(_tt, TALDABEXPacket.BuildQuery("OPERATION", travail.ToXml()));
            Assert.Equal(ErrorCodes.Ok, reponse.AnswerCode);
            NoReturns retours = NoReturns.LoadFromXML(reponse.StrErr);
            string no = retours.ListMagic.Single(m => m.Magic == cle.MagicID).Valeur;
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Assert.Equal("écharpe", ctx.SqlGet<string>($"SELECT libelle FROM {table} WHERE no_{table} = {{0}}", long.Parse(no)));
                ctx.SqlExecute($"DROP TABLE {table}");
            }
            poste.Close();
        }

        [Fact]
        public void UneRequeteEnDirectRendLesLignesCalculeesParLeService()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute("DELETE FROM article; INSERT INTO article (no_article, no_magasin, stock) VALUES (11, 11, 3), (12, 11, 4)");
            RepStream poste = Connecter();
            LiveQuery.LiveResults resultats = new LiveQuery { TypeRequete = LiveQuery.Queries.StockTailleMagasin, Args = new[] { "11", "12" } }.Query(_tt, poste);
            Assert.Single(resultats.lignes);
            Assert.Equal("12", resultats.lignes[0][0]);
            poste.Close();
        }

        [Fact]
        public void LesRequetesEnDirectDesMembresEtDuStockRendentLeursLignes()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM detvte; DELETE FROM ligvte; DELETE FROM entvte; DELETE FROM modreg; DELETE FROM reglement; DELETE FROM article; DELETE FROM detcde; DELETE FROM ligcde; DELETE FROM entcde; DELETE FROM magasin WHERE no_magasin = 11");
                ctx.SqlExecute("INSERT INTO magasin (no_magasin, code_magasin, nom, t_symbole, t_nomsociete) VALUES (11, 'M11', 'Nantes', '€', 'Société')");
                ctx.SqlExecute("INSERT INTO entvte (no_entvte, no_magasin) VALUES (1, 11); INSERT INTO ligvte (no_ligvte, no_entvte, no_carte) VALUES (1, 1, 5); INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte) VALUES (1, 1, 12, 2)");
                ctx.SqlExecute("INSERT INTO reglement (no_reglement) VALUES (1); INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, rg) VALUES (1, 1, 1, 30)");
                ctx.SqlExecute("INSERT INTO article (no_article, no_critmod, no_magasin, stock, qrev, cde, qvt) VALUES (12, 3, 11, 4, 1, 6, 2); INSERT INTO entcde (no_entcde) VALUES (1)");
                ctx.SqlExecute("INSERT INTO ligcde (no_ligcde, no_entcde, date_liv) VALUES (1, 1, '2027-03-01'); INSERT INTO detcde (no_detcde, no_ligcde, no_article, qt_cde, qt_liv, qt_ann) VALUES (1, 1, 12, 5, 1, 1)");
            }
            RepStream poste = Connecter();
            Func<LiveQuery.Queries, string[], string[]> ligne = (requete, args) => new LiveQuery(requete, args).Query(_tt, poste).lignes.Single();
            Assert.Equal("Société", ligne(LiveQuery.Queries.AchatsMembre, new[] { "5" })[15]);
            Assert.Equal(30m, decimal.Parse(ligne(LiveQuery.Queries.ComptesMembre, new[] { "5" })[3]));
            string[] stock = ligne(LiveQuery.Queries.StockCdeCritMod, new[] { "3", "11" });
            Assert.Equal(new[] { 3m, 6m, 2m }, new[] { stock[4], stock[5], stock[7] }.Select(decimal.Parse));
            Assert.NotEqual("", stock[6]);
            poste.Close();
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin = 11");
        }

        [Fact]
        public void LaCompressionDeLaLiaisonSeRegleDansLaConfigurationDuService()
        {
            Assert.Equal(TALDABEXZipping.Never, _Service.Zipping);
            _Service.Arreter();
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute("UPDATE rep_replicateur SET repconf = '<RepRemoteConfig><EnableZipping>true</EnableZipping></RepRemoteConfig>' WHERE no_rep_replicateur = 1");
            ServiceReplication service = Base.ServiceDemarre();
            try
            {
                Assert.Equal(TALDABEXZipping.Auto, service.Zipping);
                RepStream poste = new RepStream();
                poste.Open(_tt, "127.0.0.1", "admin", "secret", new OpenConfig(), service.ListeningPort);
                Assert.Equal(ErrorCodes.Ok, poste.Send(_tt, "CTRLREP GETREPSSTATUS").AnswerCode);
                poste.Close();
            }
            finally
            {
                service.Arreter();
                using (ContexteReplicateur ctx = _Service.Contexte())
                    ctx.SqlExecute("UPDATE rep_replicateur SET repconf = '<RepRemoteConfig/>' WHERE no_rep_replicateur = 1");
            }
        }

        [Fact]
        public void LEtatDuServiceArriveParGREPSTAT()
        {
            RepStream poste = Connecter();
            RepState etat = null;
            ManualResetEvent recu = new ManualResetEvent(false);
            poste.InterceptNotice("GREPSTAT", (c, entete, donnees) => { etat = SerializableXml<RepState>.LoadFromXML(donnees); recu.Set(); return false; });
            Assert.Equal(ErrorCodes.Ok, poste.Send(_tt, "CTRLREP GETREPSSTATUS").AnswerCode);
            Assert.True(recu.WaitOne(5000));
            Assert.Equal(_Service.ListeningPort, etat.ServiceID.Port);
            Assert.Equal(RepState.SpecialAction.Aucune, etat.ActionInProgress);
            poste.Close();
        }

        private class Travail : RepQueuedWork
        {
            public DateTime? Execute;
            public override void Run(ProgressTraitment workingTraitment, TALDABEXDaemon parentDaemon, DateTime ExecutionDate) { Execute = DateTime.Now; }
        }

        [Fact]
        public void UnTravailEnFileSExecuteASaDate()
        {
            Travail travail = new Travail();
            DateTime date = DateTime.Now.AddSeconds(1.5);
            using (ContexteReplicateur ctx = _Service.Contexte())
                _Service.EnqueueWork(ctx, travail, date);
            Thread.Sleep(500);
            Assert.Null(travail.Execute);
            for (int i = 0; i < 50 && travail.Execute == null; i++)
                Thread.Sleep(100);
            Assert.True(travail.Execute >= date);
        }
    }

    internal static class Extensions
    {
        public static T Let<TS, T>(this TS Source, Func<TS, T> Fonction) => Fonction(Source);
    }
}
