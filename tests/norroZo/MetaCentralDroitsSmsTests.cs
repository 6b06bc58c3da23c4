using System;
using System.Linq;
using IOLicence;
using norroZo;
using norroZo.Right;
using norroZo.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.norroZo
{
    /// <summary>
    /// Les étiquettes du Méta-central, le cache des droits des profils et les campagnes SMS, sur le service démarré.
    /// </summary>
    [Collection("Base")]
    public class MetaCentralDroitsSmsTests : IDisposable
    {
        private readonly RepDaemon.ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        [Fact]
        public void LEtatDuServeurEtLesEtiquettesSuiventLaLicence()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM internaldatas WHERE data_name = 'IDMETA'; INSERT INTO internaldatas (data_name, data_value) VALUES ('IDMETA', 'LIC-A')");
                ctx.SqlExecute("DELETE FROM ligvte WHERE no_ligvte IN (901, 902); INSERT INTO ligvte (no_ligvte, tagmeta) VALUES (901, 'lic-b+00000000007'), (902, 'lic-b+00000000012')");
                ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin IN (16385, 32769); INSERT INTO magasin (no_magasin, tagmeta) VALUES (16385, NULL), (32769, 'lic-b+00000000003')");

                MetaCentral.EtatServeur etat = MetaCentral.RechercheEtatServeur(ctx, new MetaCentral.MetaComportement { Nom = "caisse" }, "LIC-B");
                Assert.Equal("lic-a", etat.ServeurLicenceID);
                Assert.Equal("lic-b+00000000012", etat.TagVente);
                Assert.Equal("lic-b+00000000000", etat.TagMouvement);
                Assert.Equal(MetaCentral.Version, etat.MetaComportement.Version);
                Assert.False(etat.IsolatedMode);

                string tag = MetaCentral.GetTagKeyTlr(16385, "LIC-A");
                Assert.Equal("lic-a+00000016385", tag);
                Assert.Equal(16385, MetaCentral.GetKeytlr(tag, "lic-a"));
                Assert.Throws<ArgumentException>(() => MetaCentral.GetNo(tag, "lic-b"));
                Assert.Equal("lic-a+5", MetaCentral.GetTag(5, "LIC-A"));
                Assert.False(MetaCentral.TagExiste(""));
                Assert.Equal(16385L, MetaCentral.GetNoInterne(ctx, tag, "magasin", ""));
                Assert.Equal(32769L, MetaCentral.GetNoInterne(ctx, "lic-b+00000000003", "magasin", ""));
                Assert.Null(MetaCentral.GetNoInterne(ctx, "lic-b+00000000004", "magasin", "tag {0} inconnu"));
                ctx.SqlExecute("UPDATE magasin SET keytlr = 7 WHERE no_magasin = 32769");
                Assert.Equal(32769L, MetaCentral.GetNoInterneKeytlr(ctx, MetaCentral.GetTagKeyTlr(7, "LIC-A"), "magasin", ""));
                ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin IN (16385, 32769)");
            }
        }

        [Fact]
        public void LesDroitsDUnProfilSontBornesParLaLicence()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM profil WHERE no_profil = 32768; DELETE FROM groupe_profils_composition; DELETE FROM groupe_profils");
                ctx.SqlExecute("INSERT INTO profil (no_profil, utilisateur, rights, type_prog) VALUES (32768, 'vendeur', '*', {0})", (int)TokenKind.Rensaren);
                ctx.SqlExecute("INSERT INTO groupe_profils (no_groupe_profils, nom, rights) VALUES (1, 'caisses', '*'); INSERT INTO groupe_profils_composition (no_groupe_profils_composition, no_groupe_profils, no_profil) VALUES (1, 1, 32768)");

                // Sans licence installée, la licence n'accorde rien : le profil n'a aucun droit ; l'administrateur les a tous.
                Rights droits = MetierParametreRight.GetCacheRights(ctx, 32768L);
                Assert.Empty(droits);
                Assert.Same(droits, MetierParametreRight.GetCacheRights(ctx, "32768"));
                // Une opération qui écrit dans profil fait relire le cache.
                ctx.SendToReplicateur(new Instructions { new InstructionUpdate("profil", new Field("utilisateur", "vendeuse"), "32768") });
                Assert.NotSame(droits, MetierParametreRight.GetCacheRights(ctx, "32768"));
                Assert.Equal(new Rights(true).Count, MetierParametreRight.GetCacheRights(ctx, 16384L).Count);
                Assert.Empty(MetierParametreRight.GetCacheRights(ctx, (long?)null));
                Assert.ThrowsAny<Exception>(() => MetierParametreRight.GetCacheRights(ctx, 99L));
            }
        }

        [Fact]
        public void SansLicenceLeServiceSmsRefuseLeCompte()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                SendSMS sms = new SendSMS(ctx);
                Exception refus = Assert.ThrowsAny<Exception>(() => sms.GetSoldeSMS(ctx));
                Assert.Equal(401, Assert.IsType<Zalvaren.RensarenMailing.ApiException>(refus.InnerException).StatusCode);
                Assert.ThrowsAny<Exception>(() => sms.GetObtenirHistorique(ctx, DateTime.Today.AddMonths(-1), DateTime.Today));
            }
        }
    }
}
