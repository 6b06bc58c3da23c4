using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Transactions des clients, aides SQL du contexte, valeurs internes, statistiques et numéros d'opérations.
    /// </summary>
    [Collection("Base")]
    public class ContexteTests : IDisposable
    {
        private readonly RepDaemon.ServiceReplication _Demon = Base.Service();
        private readonly ContexteReplicateur _Ctx;
        private readonly string _T = "essai" + Guid.NewGuid().ToString("N").Substring(0, 6);

        public ContexteTests()
        {
            _Ctx = _Demon.Contexte();
            _Ctx.SqlExecute($"CREATE TABLE {_T} (no_{_T} bigint PRIMARY KEY, libelle text, qte integer, quarantaine integer NOT NULL DEFAULT 0)");
        }

        public void Dispose()
        {
            _Ctx.SqlExecute($"DROP TABLE {_T}");
            _Ctx.Dispose();
        }

        private Instructions Insertion(string libelle)
        {
            Instructions i = new Instructions();
            i.Add(new InsInsertMagic(_T, new Field[] { new MagicField("no_" + _T), new Field("libelle", libelle) }));
            return i;
        }

        [Fact]
        public void UneTransactionAppliqueToutOuRien()
        {
            _Ctx.Transaction();
            _Ctx.SendToReplicateur(Insertion("a"));
            _Ctx.SendToReplicateur(Insertion("b"));
            Assert.Equal(0, _Ctx.SqlGet<long>($"SELECT count(*) FROM {_T}"));
            _Ctx.Commit();
            Assert.Equal(new[] { "a", "b" }, _Ctx.SqlList<string>($"SELECT libelle FROM {_T} ORDER BY libelle"));

            _Ctx.Transaction();
            _Ctx.SendToReplicateur(Insertion("c"));
            _Ctx.RollBack();
            Assert.False(_Ctx.IsTransaction);
            Assert.Equal(2, _Ctx.SqlGet<long>($"SELECT count(*) FROM {_T}"));
        }

        [Fact]
        public void LesAidesSqlPrennentDesParametres()
        {
            for (int i = 1; i <= 3; i++)
                Assert.Equal(1, _Ctx.SqlExecute($"INSERT INTO {_T} (no_{_T}, libelle, qte) VALUES ({{0}}, {{1}}, {{2}})", (long)i, "l'article " + i, i == 2 ? (object)null : i * 10));
            Assert.Equal("l'article 2", _Ctx.SqlGet<string>($"SELECT libelle FROM {_T} WHERE no_{_T} = {{0}}", 2L));
            Assert.Equal(0, _Ctx.SqlGet<int>($"SELECT qte FROM {_T} WHERE no_{_T} = {{0}}", 2L));
            _Ctx.SqlForEach($"SELECT qte, no_{_T} FROM {_T} WHERE no_{_T} = {{0}}", r => { Assert.Equal("", r.GetString(0)); Assert.Equal("2", r.GetString(1)); }, 2L);
            Assert.Equal(new[] { 10, 30 }, _Ctx.SqlList<int>($"SELECT qte FROM {_T} WHERE no_{_T}::text IN {{0}} AND qte IS NOT NULL ORDER BY 1", new[] { 1L, 2L, 3L }));
            Dictionary<long, string> carte = _Ctx.SqlMap<long, string>($"SELECT no_{_T}, libelle FROM {_T} WHERE qte > {{0}}", 5);
            Assert.Equal(new long[] { 1, 3 }, carte.Keys.OrderBy(k => k));
            int lignes = 0;
            _Ctx.SqlForEach($"SELECT libelle FROM {_T}", r => lignes++);
            Assert.Equal(3, lignes);
            Assert.Equal(40L, Convert.ToInt64(_Ctx.SQLReader($"SELECT SUM(qte) FROM {_T}")));
            Assert.Equal(0, _Ctx.SqlGet<int>($"SELECT SUM(qte) FROM {_T} WHERE qte < 0"));
            Assert.True(_Ctx.SqlTableExists(_T));
            Assert.False(_Ctx.SqlTableExists(_T + "_absente"));
            string tronque = _Ctx.TruncField(new string('a', 70), "maxtable", "nomtable");
            Assert.Equal(64, tronque.Length);
            Assert.EndsWith("…", tronque);
            Assert.Equal(0, _Ctx.SqlExecute($"UPDATE {_T} SET qte = 1 WHERE no_{_T} = {{0}}", 99L));
        }

        [Fact]
        public void ValeursInternesStatistiquesEtOperationsStockees()
        {
            _Demon.InitInternalValuesAsync(_Ctx).Wait();
            _Demon.SetInternalValue(_Ctx, InternalDataTypes.PARAM_REVISION, "12");
            RepDaemon.ServiceReplication autre = Base.Service();
            using (ContexteReplicateur ctx2 = autre.Contexte())
                autre.InitInternalValuesAsync(ctx2).Wait();
            Assert.Equal("12", autre.GetInternalValue(InternalDataTypes.PARAM_REVISION));
            Assert.Equal("x", autre.GetInternalValue(InternalDataTypes.UPGRADEDB, "x"));

            _Ctx.SendToReplicateur(Insertion("a"));
            _Ctx.SendToReplicateur(Insertion("b"));
            List<long> ops = _Ctx.SqlList<long>("SELECT op_id FROM operations ORDER BY pk_id DESC LIMIT 2");
            Assert.All(ops, op => Assert.Equal(1, op & 16383));
            Assert.True(ops[0] > ops[1]);

            // une opération gardée pour plus tard se relit depuis la base
            RepJob job = new RepJob(Insertion("différée")) { Priority = RepPriorities.Normal };
            job.StoreForLater(_Ctx.ProgressTraitment, _Ctx.RepEnvironment, _Ctx.SqlConnection);
            RepJob relu = RepJob.LoadFromBase(_Ctx.ProgressTraitment, _Ctx.SqlConnection, job.Id);
            Assert.Equal(OperationFlag.Differered, relu.F & OperationFlag.Differered);
            Assert.Equal("différée", ((InstructionIU)relu.Instructions[0]).Fields.ValeurChamp("libelle"));
            Assert.True(relu.Exists(_Ctx.ProgressTraitment, _Demon, _Ctx.SqlConnection));
            Assert.Null(RepJob.LoadFromBase(_Ctx.ProgressTraitment, _Ctx.SqlConnection, 12345));

            _Demon.RefreshDbStatsAsync(_Ctx).Wait();
            RepDbStats stats = _Demon.PeekQueueStats();
            Assert.True(stats.DBSize > 0);
            Assert.Equal(_Ctx.SqlGet<long>("SELECT count(*) FROM operations"), (long)stats.OpQueue.Nb);

            // après une remise à zéro des caches, les numéros continuent au-delà de ceux de la base
            _Demon.ReInitializeOPIDCache(_Ctx.ProgressTraitment, _Ctx.SqlConnection);
            _Ctx.SendToReplicateur(Insertion("c"));
            Assert.True(_Ctx.SqlGet<long>("SELECT op_id FROM operations ORDER BY pk_id DESC LIMIT 1") > ops[0]);
        }
    }
}
