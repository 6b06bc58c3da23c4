using System;
using System.Threading;
using System.Windows.Forms;
using LienSGBDM;
using Xunit;

namespace Tests.IHM
{
    /// <summary>
    /// Un travail d'écran (SGBDM.Action) hors du fil de l'interface, sa fin et son erreur (sous Xvfb).
    /// </summary>
    [Collection("Base")]
    public class ActionTests
    {
        private static void Attendre(Func<bool> Condition)
        {
            DateTime limite = DateTime.Now.AddSeconds(10);
            while (!Condition() && DateTime.Now < limite)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(Condition());
        }

        [Fact]
        public void UnTravailSeFaitEnFondEtRendSonErreur()
        {
            Form fenetre = new Form();
            fenetre.Show();
            int filInterface = Thread.CurrentThread.ManagedThreadId, filTravail = 0, filFin = 0;
            SGBDM.Action(fenetre, c => filTravail = Thread.CurrentThread.ManagedThreadId, t => filFin = Thread.CurrentThread.ManagedThreadId, null, true);
            Attendre(() => filFin != 0);
            Assert.NotEqual(filInterface, filTravail);
            Assert.Equal(filInterface, filFin);

            Exception vue = null;
            bool fini = false;
            SGBDM.Action(fenetre, c => { throw new InvalidOperationException("panne"); }, t => fini = true, (t, e) => { vue = e; return true; }, true);
            Attendre(() => vue != null);
            Assert.Equal("panne", (vue.InnerException ?? vue).Message);
            Assert.False(fini);
            fenetre.Close();
        }
    }
}
