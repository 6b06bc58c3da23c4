using System;
using System.Linq;
using System.Windows.Forms;
using AvControl;
using IOLicence;
using Listes;
using Poste;
using Tests.RepGestionBase;
using Xunit;
using ZalvarenControl;

namespace Tests.Controles
{
    /// <summary>
    /// Les droits d'un profil depuis le menu du poste : sans licence installée, aucun droit n'est accordable.
    /// </summary>
    [Collection("Base")]
    public class DroitsTests
    {
        [Fact]
        public void LesDroitsDUnProfilSeMontrentEnArbreGrisesSansLicenceEtSEnregistrent()
        {
            using (PosteOuvert poste = new PosteOuvert())
            {
                using (var ctx = poste.Service.Contexte())
                    ctx.SqlExecute("DELETE FROM groupe_profils_composition; DELETE FROM groupe_profils; DELETE FROM profil WHERE no_profil IN (900001, 900002); " +
                                   "INSERT INTO profil (no_profil, utilisateur, password, rights, type_prog) VALUES (900001, 'caisse', 'x', 'RC_ESPECES;sys_ModRights', 2), (900002, 'modele', 'x', 'MODIF_REMISE', 2); " +
                                   "INSERT INTO groupe_profils (no_groupe_profils, groupname, rights) VALUES ('g1', 'Caisses', 'RC_PRIVE'); INSERT INTO groupe_profils_composition (no_groupe_profils_composition, no_groupe_profils, no_profil) VALUES (1, 'g1', 900001)");
                FenetreDroits fenetre = poste.Ouvrir<FenetreDroits>("Outils", "Droits des profils");
                ListeAvecBouton arbre = PosteOuvert.Controle<ListeAvecBouton>(fenetre.Droits, "bListViewRights");
                fenetre.Profil.Text = "caisse";
                fenetre.Charger.PerformClick();
                PosteOuvert.Attendre(() => arbre.Items.ListTree.Any(l => (string)l.data[0].donnee == "Règlement en espèces"));

                Assert.Equal(new[] { "Droits divers", "Gestion de stock", "Import - Export", "Réplication", "Système", "Ventes" },
                             arbre.Items.ListTree.Where(l => l.Niveau == 0).Select(l => (string)l.data[0].donnee));
                BListViewItem especes = arbre.Items.ListTree.Single(l => (string)l.data[0].donnee == "Règlement en espèces");
                Assert.Equal(2, especes.Niveau);
                Assert.Equal(2, especes.data[0].Apparence);
                Assert.Equal(CheckState.Unchecked, especes.data[0].Check);
                Assert.True(PosteOuvert.Controle<VLabel>(fenetre.Droits, "vLabel10").Visible);
                Assert.False(fenetre.Droits.UserRights.Contains(CSTRights.RC_ESPECES));

                PosteOuvert.Controle<VButton>(fenetre.Droits, "vButton1").PerformClick();
                CopyRights copie = Application.OpenForms.OfType<CopyRights>().Single();
                copie.Profil.Text = "modele";
                ((Button)copie.AcceptButton).PerformClick();
                Assert.Equal("MODIF_REMISE", copie.LoadedRights);
                Assert.False(fenetre.Droits.UserRights.Contains(CSTRights.MODIF_REMISE));

                fenetre.Enregistrer.PerformClick();
                PosteOuvert.Attendre(() => poste.Messages.Contains("Droits enregistrés"));
                using (var ctx = poste.Service.Contexte())
                    Assert.True(Rights.FromString(ctx.SqlGet<string>("SELECT rights FROM profil WHERE no_profil = 900001"), true).SetEquals(new[] { CSTRights.AUCUN, CSTRights.ACCES }));
            }
        }

        [Fact]
        public void LesDroitsSEcriventEnTexteEtSansLicenceRienNEstAccorde()
        {
            Rights droits = Rights.FromString("RC_ESPECES; MODIF_REMISE;inconnu", false);
            Assert.True(droits.SetEquals(new[] { CSTRights.RC_ESPECES, CSTRights.MODIF_REMISE }));
            Assert.Equal("MODIF_REMISE;RC_ESPECES", droits.SaveToString());
            Assert.Throws<FormatException>(() => Rights.FromString("inconnu", true));
            Assert.Equal("*", new Rights(true).SaveToString());
            Assert.True(Rights.FromString("*", true).ContainsAll(CSTRights.sys_ModRights, CSTRights.RC_PRIVE));
            Assert.Empty(OriginalToken.GetMasterRights(new IOLicence.IOLicence(), TokenKind.Rensaren));
        }
    }
}
