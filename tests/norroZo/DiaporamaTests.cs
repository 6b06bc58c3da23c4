using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using norroZo.Utilitaire;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.norroZo
{
    /// <summary>
    /// Le diaporama d'un article (MetierSequencePhoto sur la couche RepMetier) : enregistré par le service, relu, réordonné.
    /// </summary>
    [Collection("Base")]
    public class DiaporamaTests
    {
        private static Image Carre(Color Couleur)
        {
            Bitmap b = new Bitmap(8, 8);
            using (Graphics g = Graphics.FromImage(b))
                g.Clear(Couleur);
            return b;
        }

        [Fact]
        public void UnDiaporamaSEnregistreSeRelitEtSeReordonne()
        {
            RepDaemon.ServiceReplication service = Base.ServiceDemarre();
            try
            {
                using (ContexteReplicateur ctx = service.Contexte())
                {
                    ctx.SqlExecute("DELETE FROM listesequencephoto; DELETE FROM photo; DELETE FROM sequencephoto; DELETE FROM critmod WHERE no_critmod = 7");
                    ctx.SqlExecute("INSERT INTO critmod (no_critmod, no_modele) VALUES (7, 1)");

                    MetierSequencePhoto diaporama = new MetierSequencePhoto(ctx.UserParams);
                    diaporama.SetSequencePhotoNom("Vitrine ");
                    diaporama.AddPhoto(Carre(Color.Red), ImageFormat.Png);
                    diaporama.AddPhoto(Carre(Color.Blue), ImageFormat.Png);
                    diaporama.SetLien("critmod", "no_critmod", 7);
                    diaporama.Sauvegarde(ctx);

                    long no = diaporama.GetSequencePhotoNoSequencePhoto();
                    Assert.NotEqual(0, no);
                    Assert.Equal(no, ctx.SqlGet<long>("SELECT no_sequencephoto FROM critmod WHERE no_critmod = 7"));

                    MetierSequencePhoto relu = MetierSequencePhoto.LoadFromSequencePhoto(ctx, no);
                    Assert.Equal("vitrine", relu.GetSequencePhotoNom());
                    Assert.Equal(2, relu.CountPhoto());
                    long[] photos = relu.GetNoPhotos(global::RepCommon.TypeMedia.None).ToArray();
                    Assert.Equal(new[] { 0, 1 }, ctx.SqlList<int>("SELECT index FROM listesequencephoto WHERE no_sequencephoto = {0} ORDER BY no_photo = {1}", no, photos[1]));

                    // La deuxième passe en tête comme photo web, la première est retirée.
                    relu.Aligment(new[] { photos[1] }, new long[0]);
                    relu.DeletePhoto(photos[0]);
                    relu.Sauvegarde(ctx);

                    MetierSequencePhoto apres = MetierSequencePhoto.LoadFromSequencePhoto(ctx, no);
                    Assert.Equal(new[] { photos[1] }, apres.GetNoPhotos(global::RepCommon.TypeMedia.None).ToArray());
                    Assert.Equal(1, ctx.SqlGet<long>("SELECT count(*) FROM listesequencephoto WHERE no_sequencephoto = {0}", no));
                    Assert.Equal((int)global::RepCommon.TypeMedia.Web, ctx.SqlGet<int>("SELECT typemedia FROM photo WHERE no_photo = {0}", photos[1]));
                }
            }
            finally
            {
                service.Arreter();
            }
        }
    }
}
