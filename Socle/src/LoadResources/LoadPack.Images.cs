/*
 * Ressources du programme : son nom de produit et les outils d'image
 * (réduction à une taille, enregistrement en haute qualité).
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LoadResources
{
    public static partial class LoadPack
    {
        /// <summary>
        /// Nom du produit : l'attribut AssemblyProduct du programme lancé, sinon son nom d'assemblage.
        /// </summary>
        public static string ProductName
        {
            get
            {
                Assembly programme = Assembly.GetEntryAssembly();
                if (programme == null)
                {
                    return "Gestion";
                }
                var produit = programme.GetCustomAttribute<AssemblyProductAttribute>();
                return string.IsNullOrEmpty(produit?.Product) ? programme.GetName().Name : produit.Product;
            }
        }

        /// <summary>
        /// Version du programme lancé (« 1.2.3.4 »).
        /// </summary>
        public static string ProductVersionToString()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }

        /// <summary>
        /// Durée écrite en heures, minutes et secondes (« 1 h 02 min 03 s », « 4 min 05 s », « 6 s »).
        /// </summary>
        public static string FormatDuration(TimeSpan Duree)
        {
            if (Duree.TotalHours >= 1)
                return string.Format("{0} h {1:00} min {2:00} s", (int)Duree.TotalHours, Duree.Minutes, Duree.Seconds);
            if (Duree.TotalMinutes >= 1)
                return string.Format("{0} min {1:00} s", Duree.Minutes, Duree.Seconds);
            return string.Format("{0} s", Duree.Seconds);
        }

        /// <summary>
        /// Copie de l'image réduite pour tenir dans un carré de Taille pixels (proportions gardées).
        /// </summary>
        public static Image RetailImg(Image Source, int Taille)
        {
            double echelle = Math.Min(1.0, Math.Min((double)Taille / Source.Width, (double)Taille / Source.Height));
            int largeur = Math.Max(1, (int)Math.Round(Source.Width * echelle));
            int hauteur = Math.Max(1, (int)Math.Round(Source.Height * echelle));
            var reduite = new Bitmap(largeur, hauteur, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(reduite))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.DrawImage(Source, 0, 0, largeur, hauteur);
            }
            return reduite;
        }

        /// <summary>
        /// Enregistre l'image dans le flux au format donné (PNG si le format n'a pas de codec
        /// d'enregistrement, ou pour un bitmap) ; sans paramètres, le JPEG est enregistré en qualité 95.
        /// </summary>
        /// <summary>
        /// Octets de l'image enregistrée comme HiResSaveImg l'écrit dans un flux.
        /// </summary>
        public static byte[] HiResSaveImg(Image Image, ImageFormat Format, EncoderParameters Parametres)
        {
            using (MemoryStream flux = new MemoryStream())
            {
                HiResSaveImg(Image, Format, flux, Parametres);
                return flux.ToArray();
            }
        }

        public static void HiResSaveImg(Image Image, ImageFormat Format, Stream Destination, EncoderParameters Parametres)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == Format.Guid);
            if (codec == null || Format.Guid == ImageFormat.Bmp.Guid || Format.Guid == ImageFormat.MemoryBmp.Guid)
            {
                codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Png.Guid);
            }
            if (Parametres == null && codec.FormatID == ImageFormat.Jpeg.Guid)
            {
                Parametres = new EncoderParameters(1);
                Parametres.Param[0] = new EncoderParameter(Encoder.Quality, 95L);
            }
            Image.Save(Destination, codec, Parametres);
        }
    }
}
