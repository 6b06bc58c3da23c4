using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Numérotation automatique : codes-barres d'un masque, tenus dans maxcodebarre.
    /// </summary>
    [Collection("Base")]
    public class NumerotationTests
    {
        [Fact]
        public void LesCodesBarresSuiventLeurCompteurEtSautentLesCodesPris()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM code; DELETE FROM maxcodebarre");
                // le premier code du compteur est déjà pris : il est sauté
                string pris = "200001000001" + AutoCodeBarres.Cle("200001000001");
                ctx.SqlExecute("INSERT INTO code (no_code, code, type) VALUES (99, {0}, {1})", pris, (int)TTypeDeCode.CCB2);

                string[] codes = new string[2];
                for (int i = 0; i < 2; i++)
                {
                    MagicField cle = new MagicField("no_code");
                    InsInsertMagic ins = new InsInsertMagic("code", new Field[] { cle, new Field("code", ""), new Field("type", (int)TTypeDeCode.CB) });
                    ins.AutoCalCuls.Add(new AutoCodeBarres("20<id>______<key>", TTypeDeCode.CB, TTypeDeCode.CCB2));
                    Instructions envoi = new Instructions();
                    envoi.Add(ins);
                    string no = ctx.SendToReplicateur(envoi).ListMagic.Single(m => m.Magic == cle.MagicID).Valeur;
                    codes[i] = ctx.SqlGet<string>("SELECT code FROM code WHERE no_code = {0}", long.Parse(no));
                }
                Assert.Equal("200001000002" + AutoCodeBarres.Cle("200001000002"), codes[0]);
                Assert.Equal("200001000003" + AutoCodeBarres.Cle("200001000003"), codes[1]);
                Assert.Equal(3L, ctx.SqlGet<long>("SELECT max_code FROM maxcodebarre WHERE type = {0}", (int)TTypeDeCode.CB));
                Assert.Equal(1, AutoCodeBarres.Cle("400638133393"));
                Assert.Equal(4, AutoCodeBarres.Cle("9638507"));
            }
        }
    }
}
