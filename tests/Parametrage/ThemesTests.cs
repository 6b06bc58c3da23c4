using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using norroZo.Parametre;
using Parametrage;
using RepDaemon;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Parametrage
{
    /// <summary>
    /// Les thèmes : enregistrés dans un fichier, relus, appliqués puis gardés ou défaits (sous Xvfb, service lancé).
    /// </summary>
    [Collection("Base")]
    public class ThemesTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            SGBDM.Deconnecter();
            SGBDM.Parametres = new ParametresParDefaut();
            _Service.Arreter();
        }

        internal static void Attendre(Func<bool> Condition, Func<string> Etat = null)
        {
            DateTime limite = DateTime.Now.AddSeconds(20);
            while (!Condition() && DateTime.Now < limite)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(Condition(), Etat?.Invoke());
        }

        private static void Cliquer(Form Fenetre, string Nom)
        {
            ((Button)Fenetre.Controls.Find(Nom, true)[0]).PerformClick();
        }

        [Fact]
        public void UnThemeSEnregistreSAppliqueEtSeGardeOuSeDefait()
        {
            ProgressTraitment tt = new ProgressTraitment(LString.From("thème"), null, null);
            SGBDM.Connecter(tt, "127.0.0.1", _Service.ListeningPort, "admin", "secret", Base.Reglages().Base);
            using (var ctx = _Service.Contexte())
                ctx.SqlExecute("DELETE FROM params_profil");
            ParamsSet set = Parametre.Params.Set;
            set.AddCategory(new ParamCategory("", "Theme", "Thème", ""));
            set.AddCategory(new ParamCategory("Theme", "ThemeFenetres", "Fenêtres", ""));
            set.AddParam(new Param("ThemeFenetres", "ThemeOrigine", "Origine", ParamType.TYP_POINT, new Point(0, 0), ParamLocation.UserOnly, ""));
            MetierParametre valeurs;
            using (ContexteFrontEnd c = new ContexteFrontEnd(tt))
                valeurs = MetierParametre.LoadFromAllMagasinProfil(c, null, set, "", "16384");
            SGBDM.Parametres = valeurs;

            valeurs.SetValue("ThemeOrigine", new Point(1, 2));
            string fichier = Path.GetTempFileName();
            ThemesFichier.Enregistrer(fichier);
            Assert.Contains("<element key=\"ThemeOrigine\">1, 2</element>", File.ReadAllText(fichier));
            valeurs.SetValue("ThemeOrigine", new Point(5, 5));
            using (Form parent = new Form())
            {
                parent.Show();
                Form choix = ThemesFichier.Appliquer(fichier, parent);
                Assert.Equal(new Point(1, 2), valeurs.GetValue("ThemeOrigine"));
                Cliquer(choix, "vButtonTemplateCancel");
                Assert.Equal(new Point(5, 5), valeurs.GetValue("ThemeOrigine"));

                choix = ThemesFichier.Appliquer(fichier, parent);
                Cliquer(choix, "vButtonOK");
                Attendre(() => choix.IsDisposed);
            }
            using (var ctx = _Service.Contexte())
                Assert.Equal("1, 2", ctx.SqlQueryScalar<string>("SELECT params_value FROM params_profil WHERE no_profil = 16384 AND params_key = 'ThemeOrigine'"));
            File.Delete(fichier);
        }
    }
}
