using System;
using System.Drawing;
using System.IO;
using RepCommon;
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

        private static RepDaemon.ServiceReplication _Service(bool TeteDeReseau, string Superviseur)
        {
            RepDaemon.Reglages reglages = Base.Reglages();
            reglages.Zone = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            reglages.TeteDeReseau = TeteDeReseau;
            reglages.Superviseur = Superviseur;
            RepDaemon.ServiceReplication service = RepDaemon.Program.Creer(reglages);
            service.Demarrer();
            return service;
        }

        [Fact]
        public void UnePhotoSeLitDeLaBaseOuDuSuperviseurPuisSeRetaille()
        {
            string superviseur = Environment.GetEnvironmentVariable("MEDIAS_TEST_URL"), medias = Environment.GetEnvironmentVariable("MEDIAS_TEST_DOSSIER");
            Assert.False(string.IsNullOrEmpty(superviseur) || string.IsNullOrEmpty(medias), "MEDIAS_TEST_URL n'est pas défini : lancer les tests par la commande du README");
            byte[] png;
            using (Bitmap image = new Bitmap(300, 200))
            using (MemoryStream flux = new MemoryStream())
            {
                image.Save(flux, ImageFormat.Png);
                png = flux.ToArray();
            }
            Base.ServiceDemarre().Arreter();

            // Tête de réseau : l'original vient de la base (qui ne le garde plus), la vignette en est tirée.
            RepDaemon.ServiceReplication tete = _Service(true, "");
            try
            {
                using (ContexteReplicateur ctx = tete.Contexte())
                {
                    ctx.SqlExecute("DELETE FROM photo WHERE no_photo IN (16385, 16386)");
                    ctx.SqlExecute("INSERT INTO photo (no_photo, data) VALUES (16385, {0}), (16386, '')", Convert.ToBase64String(png));
                    string vignette = MetierSequencePhoto.GetPhotoFile(ctx, 16385, PhotoSize.SIZE_64x64);
                    Assert.StartsWith(Path.Combine(tete.Config.ZonePath, "web-cache", "medias", "photos", "64x64"), vignette);
                    using (Image image = Image.FromFile(vignette))
                        Assert.Equal(64, image.Width);
                    Assert.NotNull(MetierSequencePhoto.CheckPhotoFileExists(tete, 16385, PhotoSize.SIZE_ORIGINAL));
                    Assert.Equal("", ctx.SqlGet<string>("SELECT data FROM photo WHERE no_photo = 16385"));
                    Assert.Equal(vignette, MetierSequencePhoto.GetPhotoFile(ctx, 16385, PhotoSize.SIZE_64x64));
                }
            }
            finally
            {
                tete.Arreter();
            }

            // Un autre service télécharge la photo du superviseur.
            File.WriteAllBytes(Path.Combine(medias, "16386.png"), png);
            RepDaemon.ServiceReplication magasin = _Service(false, superviseur);
            try
            {
                using (ContexteReplicateur ctx = magasin.Contexte())
                    Assert.Equal(png, File.ReadAllBytes(MetierSequencePhoto.GetPhotoFile(ctx, 16386, PhotoSize.SIZE_128x128)));
            }
            finally
            {
                magasin.Arreter();
            }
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
                    // une photo reprise par son numéro puis retirée par ce numéro, derrière les nouvelles sans numéro
                    diaporama.AddPhoto(16390L);
                    diaporama.DeletePhoto(16390L);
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

                    // La deuxième passe en tête comme photo web, la première est retirée ; une photo ajoutée,
                    // pas encore enregistrée et donc sans numéro, ne gêne ni l'un ni l'autre, puis est retirée.
                    var ajout = relu.AddPhoto(Carre(Color.Green), ImageFormat.Png);
                    relu.Aligment(new[] { photos[1] }, new long[0]);
                    relu.DeletePhoto(photos[0]);
                    relu.DeletePhoto(ajout);
                    relu.Sauvegarde(ctx);

                    MetierSequencePhoto apres = MetierSequencePhoto.LoadFromSequencePhoto(ctx, no);
                    Assert.Equal(new[] { photos[1] }, apres.GetNoPhotos(global::RepCommon.TypeMedia.None).ToArray());
                    Assert.Equal(1, ctx.SqlGet<long>("SELECT count(*) FROM listesequencephoto WHERE no_sequencephoto = {0}", no));
                    Assert.Equal((int)global::RepCommon.TypeMedia.Web, ctx.SqlGet<int>("SELECT typemedia FROM photo WHERE no_photo = {0}", photos[1]));

                    // La copie remplace le diaporama du modèle : l'ancien, qui ne sert plus, passe en quarantaine.
                    MetierSequencePhoto copie = apres.Clone();
                    copie.SetLien("critmod", "no_critmod", 7);
                    copie.SetOldNoSequencePhoto(no);
                    copie.Sauvegarde(ctx);
                    Assert.NotEqual(no, copie.GetSequencePhotoNoSequencePhoto());
                    Assert.Equal(1, MetierSequencePhoto.LoadFromSequencePhoto(ctx, copie.GetSequencePhotoNoSequencePhoto()).CountPhoto());
                    Assert.Equal(copie.GetSequencePhotoNoSequencePhoto(), ctx.SqlGet<long>("SELECT no_sequencephoto FROM critmod WHERE no_critmod = 7"));
                    Assert.Equal(1, ctx.SqlGet<int>("SELECT quarantaine FROM sequencephoto WHERE no_sequencephoto = {0}", no));
                }
            }
            finally
            {
                service.Arreter();
            }
        }
    }
}
