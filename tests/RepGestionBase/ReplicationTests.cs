using System;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Envois d'instructions au service (ContexteReplicateur.SendToReplicateur) sur la base de test.
    /// </summary>
    [Collection("Base")]
    public class ReplicationTests : IDisposable
    {
        private readonly DemonDeTest _Demon = new DemonDeTest();
        private readonly ContexteReplicateur _Ctx;
        private readonly string _T = "essai" + Guid.NewGuid().ToString("N").Substring(0, 6);

        public ReplicationTests()
        {
            _Ctx = _Demon.Contexte();
            _Ctx.SqlExecute($"CREATE TABLE {_T} (no_{_T} bigint PRIMARY KEY, libelle text, qte integer, quarantaine integer NOT NULL DEFAULT 0)");
            _Ctx.SqlExecute($"CREATE TABLE {_T}_lien (no_{_T}_lien bigint PRIMARY KEY, no_{_T} bigint, quarantaine integer NOT NULL DEFAULT 0)");
        }

        public void Dispose()
        {
            _Ctx.SqlExecute($"DROP TABLE {_T}; DROP TABLE {_T}_lien");
            _Ctx.Dispose();
        }

        private long Compter(string condition)
        {
            return _Ctx.SqlGet<long>($"SELECT count(*) FROM {condition}");
        }

        [Fact]
        public void UnEnvoiEstAppliqueEnUneTransaction()
        {
            MagicField cle = new MagicField("no_" + _T);
            Instructions envoi = new Instructions();
            envoi.Add(new InsInsertMagic(_T, new Field[] { cle, new Field("libelle", "pull"), new Field("qte", 1) }));
            envoi.Add(new InsInsertMagic(_T + "_lien", new Field[] { new MagicField("no_" + _T, "", cle.MagicID) }));
            envoi.Add(new InstSQL($"UPDATE {_T} SET qte = qte + 10"));
            long operations = Compter("operations");
            NoReturns retours = _Ctx.SendToReplicateur(envoi);

            string no = retours.ListMagic.Single(m => m.Magic == cle.MagicID).Valeur;
            Assert.Equal(1, long.Parse(no) & 16383);
            Assert.Equal(11, _Ctx.SqlGet<int>($"SELECT qte FROM {_T} WHERE no_{_T} = {{0}}", long.Parse(no)));
            Assert.Equal(no, _Ctx.SqlGet<string>($"SELECT no_{_T}::text FROM {_T}_lien"));
            Assert.Equal(no, _Ctx.SqlGet<string>("SELECT max_no_interne::text FROM maxtable WHERE nomtable = {0}", _T));
            Assert.Equal(operations + 1, Compter("operations"));
            Assert.Equal(3, retours.Count);

            envoi = new Instructions();
            envoi.Add(new InstructionUpdate(_T, new Field[] { new Field("libelle", "gilet") }, no));
            envoi.Add(new InstructionQuarantaine(_T, no));
            _Ctx.SendToReplicateur(envoi);
            Assert.Equal("gilet", _Ctx.SqlGet<string>($"SELECT libelle FROM {_T} WHERE quarantaine = 1"));

            // une instruction qui échoue annule tout l'envoi
            envoi = new Instructions();
            envoi.Add(new InstructionDelete(_T, no));
            envoi.Add(new InstructionUpdate(_T, new Field[] { new Field("libelle", "x") }, "999"));
            Assert.ThrowsAny<Exception>(() => _Ctx.SendToReplicateur(envoi));
            Assert.Equal(1, Compter(_T));
            Assert.Equal(operations + 2, Compter("operations"));
        }
    }
}
