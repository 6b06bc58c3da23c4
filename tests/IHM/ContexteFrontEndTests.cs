using System;
using System.Linq;
using LienSGBDM;
using LoadResources;
using norroZo.Right;
using RepDaemon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.IHM
{
    /// <summary>
    /// Le contexte d'un poste connecté au service de réplication : ses envois passent par la liaison.
    /// </summary>
    [Collection("Base")]
    public class ContexteFrontEndTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();
        private readonly string _T = "essai" + Guid.NewGuid().ToString("N").Substring(0, 6);

        public ContexteFrontEndTests()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute($"CREATE TABLE {_T} (no_{_T} bigint PRIMARY KEY, libelle text)");
            SGBDM.Connecter(new ProgressTraitment(LString.From("poste"), null, null), "127.0.0.1", _Service.ListeningPort, "admin", "secret", Base.Reglages().Base);
        }

        public void Dispose()
        {
            SGBDM.Deconnecter();
            _Service.Arreter();
            using (ContexteReplicateur ctx = _Service.Contexte())
                ctx.SqlExecute($"DROP TABLE {_T}");
        }

        private Instructions Insertion(MagicField Cle, string Libelle)
        {
            Instructions i = new Instructions();
            i.Add(new InsInsertMagic(_T, new Field[] { Cle, new Field("libelle", Libelle) }));
            return i;
        }

        [Fact]
        public void LesEnvoisDuPostePassentParLeService()
        {
            Assert.Equal("16384", SGBDM.Replicateur.CurrentUser.No_Profil);
            Assert.Equal(1, SGBDM.Replicateur.CurrentService.NUR);
            using (ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment(LString.From("poste"), null, null)))
            {
                MagicField cle = new MagicField("no_" + _T);
                NoReturns retours = ctx.SendToReplicateur(Insertion(cle, "bonnet"));
                string no = retours.ListMagic.Single(m => m.Magic == cle.MagicID).Valeur;
                Assert.Equal("bonnet", ctx.SqlGet<string>($"SELECT libelle FROM {_T} WHERE no_{_T} = {{0}}", long.Parse(no)));

                ctx.Transaction();
                ctx.SendToReplicateur(Insertion(new MagicField("no_" + _T), "gants"));
                Assert.Equal(1, ctx.SqlGet<long>($"SELECT count(*) FROM {_T}"));
                ctx.Commit();
                Assert.Equal(2, ctx.SqlGet<long>($"SELECT count(*) FROM {_T}"));

                ctx.Transaction();
                ctx.SendToReplicateur(Insertion(new MagicField("no_" + _T), "cagoule"));
                ctx.RollBack();
                Assert.Equal(2, ctx.SqlGet<long>($"SELECT count(*) FROM {_T}"));

                Instructions fautive = new Instructions();
                fautive.Add(new InstructionUpdate(_T, new Field[] { new Field("libelle", "x") }, "999"));
                Assert.Throws<RepException>(() => ctx.SendToReplicateur(fautive));
            }
        }

        [Fact]
        public void UneTransactionDuPosteFaitRelireLesCachesDuService()
        {
            using (ContexteReplicateur service = _Service.Contexte())
            using (ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment(LString.From("poste"), null, null)))
            {
                service.SqlExecute("DELETE FROM profil WHERE no_profil = 32770; INSERT INTO profil (no_profil, utilisateur, rights) VALUES (32770, 'caissiere', '')");
                Assert.Empty(MetierParametreRight.GetCacheRights(service, "32770"));
                ctx.Transaction();
                ctx.SendToReplicateur(new Instructions { new InstructionDelete("profil", "32770") });
                ctx.Commit();
                // Le profil supprimé n'est plus servi par le cache.
                Assert.ThrowsAny<Exception>(() => MetierParametreRight.GetCacheRights(service, "32770"));
            }
        }
    }
}
