using System;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Utilitaire;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Le balayage : les lignes en quarantaine et les codes-barres qui ne servent plus sont supprimés.
    /// </summary>
    [Collection("Base")]
    public class BalaiTests
    {
        private static InfoTable Table(string Nom, params string[] Champs)
        {
            InfoTable t = new InfoTable(Nom, TypeTable.Normal);
            foreach (string c in Champs)
                t.Champs.Add(new InfoChamp(c));
            return t;
        }

        [Fact]
        public void LeBalayageSupprimeLaQuarantaineEtLesCodesOrphelins()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM critcode; DELETE FROM code; DELETE FROM critmod; DELETE FROM modele");
                ctx.SqlExecute("INSERT INTO modele (no_modele, quarantaine) VALUES (1, 0), (2, 1)");
                ctx.SqlExecute("INSERT INTO critmod (no_critmod, no_modele, quarantaine) VALUES (10, 1, 0), (11, 1, 1)");
                ctx.SqlExecute("INSERT INTO code (no_code, code, type) VALUES (100, '2010000011', {0}), (101, '2010000028', {0}), (102, 'X', {1})", (int)TTypeDeCode.CB, (int)TTypeDeCode.Bon);
                ctx.SqlExecute("INSERT INTO critcode (no_critmod, no_libtaille, no_code) VALUES (10, 1, 100)");

                InfoTables schema = new InfoTables();
                schema.Add(Table("critmod", "no_critmod", "quarantaine"));
                schema.Add(Table("modele", "no_modele", "quarantaine"));
                schema.Add(Table("maxtable", "nomtable"));
                int supprimees = new Balai().Balayage(ctx.ProgressTraitment, ctx.SqlConnection, ctx.RepEnvironment, schema);

                Assert.Equal(2, supprimees);
                Assert.Equal(new long[] { 10 }, ctx.SqlList<long>("SELECT no_critmod FROM critmod").ToArray());
                Assert.Equal(new long[] { 1 }, ctx.SqlList<long>("SELECT no_modele FROM modele").ToArray());
                Assert.Equal(new long[] { 100 }, ctx.SqlList<long>("SELECT no_code FROM code ORDER BY no_code").ToArray());
            }
        }
    }
}
