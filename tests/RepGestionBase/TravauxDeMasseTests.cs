using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.API;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Travaux de masse : mise à jour et quarantaine d'une liste de lignes, commande SQL sur une ligne,
    /// demande de resynchronisation générale, tâche confiée à un greffon d'instructions.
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
        /// <summary>Greffon d'instructions des tests : il rend une commande SQL qui pose son argument.</summary>
        public class Greffon : IInstructionPlugin
        {
            public ULogInfo ULogInfo { get; } = new ULogInfo { Nom = "greffon" };

            public string GetTraitmentName() => "greffon de test";

            public Instructions Run(Operation Operation, Instruction Instruction, params object[] Arg)
            {
                Instructions i = new Instructions();
                i.Add(new InstSQL(string.Format("UPDATE internaldatas SET data_value = '{0}' WHERE data_name = 'TACHE'", Arg[0])));
                return i;
            }
        }

        [Fact]
        public void UneTacheConfieeAUnGreffonEcritSesInstructions()
        {
            using (ContexteReplicateur ctx = Base.Service().Contexte())
            {
                ctx.SqlExecute("INSERT INTO internaldatas VALUES ('TACHE', '') ON CONFLICT (data_name) DO UPDATE SET data_value = ''");
                Instructions envoi = new Instructions();
                envoi.Add(new InstructionTache(typeof(Greffon).FullName, "fait"));
                NoReturns retours = ctx.SendToReplicateur(envoi);
                Assert.Equal("fait", ctx.SqlGet<string>("SELECT data_value FROM internaldatas WHERE data_name = 'TACHE'"));
                Assert.Contains("greffon", retours[retours.Count - 1].Tag);

                envoi = new Instructions();
                envoi.Add(new InstructionTache("Greffon.Inconnu"));
                Assert.ThrowsAny<Exception>(() => ctx.SendToReplicateur(envoi));
            }
        }
    }
}
