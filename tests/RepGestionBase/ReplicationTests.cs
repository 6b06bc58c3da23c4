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
        private readonly RepDaemon.ServiceReplication _Demon = Base.Service();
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
        [Fact]
        public void LesInstructionsSeRelisentDeLeurXml()
        {
            Instructions envoi = new Instructions();
            envoi.Add(new InsInsertMagic("a", new Field[] { new MagicField("no_a", "", 7u), new Field("libelle", "l'été <b>"), new Field("prix", 1.5m) }));
            envoi.Add(new InsUpdateMagic("a", new Field[] { new UField("qte", 2, "-"), new Field("nul", (object)null) }, "16385"));
            envoi.Add(new InstructionUpdateWithCondition("a", new Field[] { new Field("x", 1) }, "no_a = '{0}'", new Field[] { new Field("no_a", 3) }));
            envoi.Add(new InstInsToUpdate("a", new[] { "code" }, new Field[] { new Field("code", "C1") }));
            envoi.Add(new InstructionQuarantaine("a", "5", TypeQuarantaine.Quarantaine));
            envoi.Add(new InstructionDelete("a", "6"));
            envoi.Add(new InstSQL("SELECT 1"));
            envoi[0].Instructions.Add(new InstructionInsert("b", new Field[] { new Field("no_a", "1") }));

            Instructions relu = Instructions.LoadFromXMLWithError(envoi.ToXml());
            Assert.Equal(envoi.Select(i => i.GetType()), relu.Select(i => i.GetType()));
            InstructionIU premiere = (InstructionIU)relu[0];
            Assert.Equal(7u, ((MagicField)premiere.Fields.ReturnObject("no_a")).MagicID);
            Assert.Equal("l'été <b>", premiere.Fields.ValeurChamp("libelle"));
            Assert.Equal("1.5", premiere.Fields.ValeurChamp("prix"));
            Assert.Equal("-", ((UField)((InstructionIU)relu[1]).Fields.ReturnObject("qte")).Action);
            Assert.Null(((InstructionIU)relu[1]).Fields.ValeurChampNull("nul"));
            Assert.Equal(new[] { "code" }, ((InstInsToUpdate)relu[3]).Keys);
            Assert.Equal("6", ((InstructionDelete)relu[5]).Numero);
            Assert.Equal("b", relu[0].Instructions[0].Table);
            Assert.Throws<System.Xml.XmlException>(() => Instructions.LoadFromXMLWithError("<Instructions><pas-une-instruction/>"));
        }
    }
}
