using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Travaux de masse : mise à jour et quarantaine d'une liste de lignes, commande SQL sur une ligne,
    /// demande de resynchronisation générale.
    /// </summary>
    [Collection("Base")]
    public class TravauxDeMasseTests
    {
        [Fact]
        public void LesTravauxDeMasseTouchentLesLignesDeLeurListe()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            string t = "essai" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (ContexteReplicateur ctx = service.Contexte())
            {
                ctx.SqlExecute($"CREATE TABLE {t} (no_{t} bigint PRIMARY KEY, libelle text, qte integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0)");
                for (long i = 1; i <= 4; i++)
                    ctx.SqlExecute($"INSERT INTO {t} (no_{t}, libelle) VALUES ({{0}}, 'l' || {{0}}::text)", i);
                ctx.SqlExecute("DELETE FROM rep_sync; INSERT INTO rep_replicateur (no_rep_replicateur, repconf) VALUES (1, '<RepRemoteConfig/>') ON CONFLICT DO NOTHING");

                Instructions envoi = new Instructions();
                envoi.Add(new InstructionUpdateMasse(t, new Field[] { new UField("qte", 5, "+") }, new List<string> { "1", "3" }));
                envoi.Add(new InstQuarantaineMasse(t, new List<string> { "2", "3" }));
                envoi.Add(new InstCommande(t, $"UPDATE {t} SET libelle = 'commande' WHERE no_{t} = {{0}}", "4"));
                envoi.Add(new InstGeneralResync(true));
                ctx.SendToReplicateur(envoi);

                Assert.Equal(new[] { 5, 0, 5, 0 }, ctx.SqlList<int>($"SELECT qte FROM {t} ORDER BY no_{t}").ToArray());
                Assert.Equal(new[] { 0, 1, 1, 0 }, ctx.SqlList<int>($"SELECT quarantaine FROM {t} ORDER BY no_{t}").ToArray());
                Assert.Equal("commande", ctx.SqlGet<string>($"SELECT libelle FROM {t} WHERE no_{t} = 4"));
                Assert.Equal((int)RepSyncStates.RequestSync, ctx.SqlGet<int>("SELECT state FROM rep_sync WHERE no_rep_replicateur = 1"));
                ctx.SqlExecute($"DROP TABLE {t}");
            }
        }
    }
}
