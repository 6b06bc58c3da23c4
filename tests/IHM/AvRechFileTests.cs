using System;
using System.Windows.Forms;
using AvTextBox;
using RepGestionSQL;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.IHM
{
    /// <summary>
    /// La zone de recherche d'une référence dans sa table (sous Xvfb, sur la base de test).
    /// </summary>
    [Collection("Base")]
    public class AvRechFileTests
    {
        [Fact]
        public void UnCodeEstRetrouveEtUnCodeInconnuRefuse()
        {
            using (var ctx = Base.Service().Contexte())
                ctx.SqlExecute("INSERT INTO profil (no_profil, utilisateur, password) VALUES (16384, 'admin', 'secret') ON CONFLICT (no_profil) DO UPDATE SET utilisateur = 'admin'");
            SqlConnectionsPool pool = new SqlConnectionsPool();
            pool.Configure(Base.Reglages().Base);
            AvRechFile.ListeConnexions = pool;
            AvRechFile zone = new AvRechFile { TableToUse = AvRechFile.table.Profil };
            Form fenetre = new Form();
            fenetre.Controls.Add(zone);
            fenetre.Show();

            zone.Text = "ADMIN";
            Assert.True(zone.CheckMustExist(false));
            Assert.Equal(16384, zone.ChoixNo);
            zone.Text = "l'inconnu";
            Assert.False(zone.CheckMustExist(true));
            Assert.Equal("", zone.Choix);
            zone.Choix = "16384";
            Assert.Equal("admin", zone.Text);
            fenetre.Close();
        }
    }
}
