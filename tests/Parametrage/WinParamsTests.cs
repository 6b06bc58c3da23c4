using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AvForm;
using AvTextBox;
using LienSGBDM;
using LoadResources;
using Parametrage;
using Port;
using RepDaemon;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Parametrage
{
    /// <summary>
    /// La fenêtre des paramètres d'un magasin et d'un profil : un éditeur par type, l'enregistrement
    /// et le refus d'une valeur que l'éditeur n'accepte pas (sous Xvfb, service lancé).
    /// </summary>
    [Collection("Base")]
    public class WinParamsTests : IDisposable
    {
        private readonly ServiceReplication _Service;

        public WinParamsTests()
        {
            Reglages reglages = Base.Reglages();
            reglages.NoMagasin = "16385";
            _Service = Program.Creer(reglages);
            using (var ctx = _Service.Contexte())
            {
                ctx.SqlExecute("INSERT INTO rep_replicateur (no_rep_replicateur, repconf) VALUES (1, '<RepRemoteConfig/>') ON CONFLICT DO NOTHING");
                ctx.SqlExecute("INSERT INTO profil (no_profil, utilisateur, password) VALUES (16384, 'admin', 'secret') ON CONFLICT (no_profil) DO UPDATE SET utilisateur = 'admin', password = 'secret'");
                ctx.SqlExecute("INSERT INTO saison (no_saison, code_saison) VALUES (16385, 'ETE') ON CONFLICT DO NOTHING");
                ctx.SqlExecute("DELETE FROM params_magasin");
                ctx.SqlExecute("DELETE FROM params_magasin_profil");
            }
            _Service.Demarrer();
        }

        public void Dispose()
        {
            SGBDM.Deconnecter();
            _Service.Arreter();
        }

        private static System.Collections.Generic.IEnumerable<Control> _Tous(Control Parent)
        {
            foreach (Control c in Parent.Controls)
            {
                yield return c;
                foreach (Control e in _Tous(c))
                    yield return e;
            }
        }

        [Fact]
        public void LesParametresSAffichentParEditeurEtSEnregistrent()
        {
            ParamsSet set = Parametre.Params.Set;
            set.AddCategory(new ParamCategory("", "EssaiFenetre", "Essais", ""));
            object[] auto = { new Param.AutoConfigureHandler((v, p, m) => { p["EssaiDecimal"] = 2.5m; p["EssaiDemarrage"] = PluginMenuEntry.IconSize.Large; }) };
            set.AddParam(new Param("EssaiFenetre", "EssaiAuto", 1, "Auto", ParamType.TYP_AUTOPARAM, PluginMenuEntry.IconSize.Small, ParamLocation.Local, "", auto));
            set.AddParam(new Param("EssaiFenetre", "EssaiDemarrage", 2, "Démarrage", ParamType.UStart, PluginMenuEntry.IconSize.Medium, ParamLocation.Local, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiMenus", 3, "Menus", ParamType.UXMultiSelectTableD, "", ParamLocation.UserOnly, "", new[] { new PluginMenuEntry("Menu", new Bitmap(16, 16)) }));
            set.AddParam(new Param("EssaiFenetre", "EssaiClavier", 4, "Clavier", ParamType.TYP_CLAVIERSTACTILES, "", ParamLocation.Magasin, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiAfficheur", 5, "Afficheur", ParamType.TYP_AFFICHEUR, new RepCommon.Constantes.Afficheur.Commandes(), ParamLocation.Local, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiEtat", 6, "État", ParamType.TYP_CUSTOMREPORTDEF, "", ParamLocation.Magasin, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiEtiquette", 7, "Étiquette", ParamType.TYP_ETIQUETTE, "", ParamLocation.Magasin, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiEtiquetteClient", 8, "Étiquette client", ParamType.TYP_ETIQUETTECLIENT, "", ParamLocation.Magasin, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiGrille", 9, "Grille", ParamType.TYP_GRILLETAILLE, "", ParamLocation.Magasin, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiPlan", 10, "Plan d'achat", ParamType.TYP_PLANACHAT, "", ParamLocation.Magasin, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiPoint", 11, "Point", ParamType.TYP_POINT, new Point(0, 0), ParamLocation.UserOnly, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiPort", 12, "Port", ParamType.TYP_PORT, new SerialiseurOption(), ParamLocation.Local, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiSaison", 13, "Saison", ParamType.TYP_SAISON, "", ParamLocation.Magasin, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiSite", 14, "Site", ParamType.TYP_SITEINTERNET, "", ParamLocation.Magasin, ""));
            set.AddParam(new Param("EssaiFenetre", "EssaiDecimal", 15, "Décimal", ParamType.TYP_DECIMAL6, 1m, ParamLocation.MagasinProfil, ""));
            SGBDM.Connecter(new ProgressTraitment(LString.From("paramètres"), null, null), "127.0.0.1", _Service.ListeningPort, "admin", "secret", Base.Reglages().Base);

            Poste.Program.ChargerParametres();
            using (Poste.FenetrePrincipale principale = new Poste.FenetrePrincipale())
            {
                principale.Show();
                ToolStripMenuItem parametrage = principale.Menu.Items.Cast<ToolStripMenuItem>().Single(m => m.Text == "Paramétrage");
                parametrage.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Paramètres du logiciel").PerformClick();
                WinParams fenetre = Application.OpenForms.OfType<WinParams>().Single();
                ThemesTests.Attendre(() => fenetre.Controls.Find("EssaiFenetre", true).Length > 0);
                Control page = fenetre.Controls.Find("EssaiFenetre", true)[0];
                // Les paramètres de la vente, sans éditeur, ne sont pas listés.
                Assert.Empty(fenetre.Controls.Find("OptionVente", true));
                string[] editeurs = page.Controls.Cast<Control>().Select(c => (c.Tag ?? c).GetType().Name).ToArray();
                Assert.Equal(new[] { "CParamAutoParam", "CParamAutoParam", "CParamSortedMultiList", "CParamClaviersTactile", "CParamControlAfficheur", "CParamCustomReportDef", "CParamEtiquette", "CParamEtiquetteClient",
                                     "CParamGrilleTaille", "CParamPlanAchat", "CParamPoints", "CParamPort", "CParamSaison", "CParamSiteInternet", "CParamSpinDecimal6" }, editeurs.Select(n => n == "AutoConfigure" ? "CParamAutoParam" : n));
                // Sans licence, la liste des entrées de menu n'offre rien.
                Assert.Equal(0, _Tous(page.Controls[2]).OfType<Listes.BListView>().First().Items.Count);

                Button appliquer = (Button)fenetre.Controls.Find("vButtonTemplateApply", true)[0];
                Assert.False(appliquer.Enabled);
                // Un choix d'auto-configuration donne leurs valeurs aux paramètres liés ; un choix sans auto-configuration ne touche à rien.
                MethodInfo choisir = typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic);
                choisir.Invoke(page.Controls[0], new object[] { EventArgs.Empty });
                choisir.Invoke(page.Controls[1], new object[] { EventArgs.Empty });
                Assert.Equal(2.5m, _Tous(page.Controls[14]).OfType<NumericUpDown>().Single().Value);
                // la valeur poussée dans une autre liste d'auto-configuration y est choisie (puis remise à sa valeur par défaut)
                Assert.Equal(PluginMenuEntry.IconSize.Large, ((ComboBox)page.Controls[1]).SelectedItem);
                ((ComboBox)page.Controls[1]).SelectedItem = PluginMenuEntry.IconSize.Medium;
                _Tous(page.Controls[14]).OfType<NumericUpDown>().Single().Value = 3.5m;
                Assert.True(appliquer.Enabled);
                AvRechFile saison = _Tous(page.Controls[12]).OfType<AvRechFile>().Single();
                MethodInfo valider = typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic);
                saison.Text = "HIVER";
                valider.Invoke(saison, new object[] { EventArgs.Empty });
                Assert.Equal("", saison.Choix);
                Assert.Equal("", saison.Text);
                saison.Text = "ete";
                valider.Invoke(saison, new object[] { EventArgs.Empty });
                Assert.Equal("16385", saison.Choix);

                appliquer.PerformClick();
                using (var ctx = _Service.Contexte())
                {
                    ThemesTests.Attendre(() => ctx.SqlQueryScalar<long>("SELECT count(*) FROM params_magasin WHERE no_magasin = 16385 AND params_key = 'EssaiSaison' AND params_value = '16385'") == 1);
                    Assert.Equal("3.5", ctx.SqlQueryScalar<string>("SELECT params_value FROM params_magasin_profil WHERE no_magasin = 16385 AND no_profil = 16384 AND params_key = 'EssaiDecimal'"));
            }
            ThemesTests.Attendre(() => fenetre.Enabled && !appliquer.Enabled);
            ((Button)fenetre.Controls.Find("vButtonTemplateOk", true)[0]).PerformClick();
            ThemesTests.Attendre(() => fenetre.IsDisposed || !fenetre.Visible);
            Assert.True(principale.Enabled);
            }
        }
    }
}
