/*
 * Ressources servies par le serveur HTTP embarqué : vignette d'une image (réduite dans
 * la taille donnée, au format de l'original) et extension d'un type de contenu.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace EmbeddedHttpServer.Core
{
    public static class HttpResource
    {
        /// <summary>
        /// Écrit dans Destination la vignette de Source, réduite pour tenir dans Taille (jamais agrandie),
        /// en au plus DelaiSecondes.
        /// </summary>
        public static Task BuildThumbnailAsync(string Source, string Destination, Size Taille, CancellationToken Annulation, int DelaiSecondes)
        {
            CancellationTokenSource delai = CancellationTokenSource.CreateLinkedTokenSource(Annulation);
            delai.CancelAfter(TimeSpan.FromSeconds(DelaiSecondes));
            return Task.Run(() =>
            {
                using (Image original = Image.FromFile(Source))
                {
                    double echelle = Math.Min(1.0, Math.Min((double)Taille.Width / original.Width, (double)Taille.Height / original.Height));
                    int largeur = Math.Max(1, (int)(original.Width * echelle)), hauteur = Math.Max(1, (int)(original.Height * echelle));
                    using (Bitmap vignette = new Bitmap(largeur, hauteur))
                    {
                        using (Graphics g = Graphics.FromImage(vignette))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.DrawImage(original, 0, 0, largeur, hauteur);
                        }
                        delai.Token.ThrowIfCancellationRequested();
                        Directory.CreateDirectory(Path.GetDirectoryName(Destination));
                        vignette.Save(Destination, original.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : original.RawFormat);
                    }
                }
            }, delai.Token).ContinueWith(t => { delai.Dispose(); t.GetAwaiter().GetResult(); });
        }

        /// <summary>
        /// Extension de fichier (sans point) d'un type de contenu image ; « bin » pour un type inconnu.
        /// </summary>
        public static string GetExtensionFromContentType(string ContentType)
        {
            switch ((ContentType ?? "").Split(';')[0].Trim().ToLowerInvariant())
            {
                case "image/jpeg":
                case "image/jpg": return "jpg";
                case "image/png": return "png";
                case "image/gif": return "gif";
                case "image/bmp": return "bmp";
                case "image/tiff": return "tiff";
                default: return "bin";
            }
        }
    }
}
