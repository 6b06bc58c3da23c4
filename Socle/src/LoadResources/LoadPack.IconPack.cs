/*
 * Pack d'icônes : les images nommées du programme, lues dans le dossier Images
 * placé à côté du programme (nom seul ou avec son extension). Une image absente
 * du pack est remplacée par une image vide (transparente) de la taille que son
 * nom indique (« Coche16 » : 16 pixels), 16 pixels sinon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;

namespace LoadResources
{
    public static partial class LoadPack
    {
        private static readonly string[] _ExtensionsImages = { ".png", ".ico", ".gif", ".bmp", ".jpg" };

        private static readonly Dictionary<string, Image> _CacheImages = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Dossier du pack d'icônes.
        /// </summary>
        public static string DossierImages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images");

        /// <summary>
        /// Image du pack ; une image vide si le pack ne l'a pas. L'image rendue est partagée : ne pas la libérer.
        /// </summary>
        public static Image GetImage(string Nom)
        {
            if (string.IsNullOrEmpty(Nom))
            {
                return null;
            }
            lock (_CacheImages)
            {
                Image image;
                if (!_CacheImages.TryGetValue(Nom, out image))
                {
                    image = _LireImage(Nom) ?? _ImageVide(Nom);
                    _CacheImages[Nom] = image;
                }
                return image;
            }
        }

        /// <summary>
        /// Image du pack (même chose que GetImage).
        /// </summary>
        public static Image Images(string Nom)
        {
            return GetImage(Nom);
        }

        private static Image _LireImage(string Nom)
        {
            var candidats = new List<string>();
            if (Path.HasExtension(Nom))
            {
                candidats.Add(Nom);
            }
            foreach (string extension in _ExtensionsImages)
            {
                candidats.Add(Nom + extension);
            }
            foreach (string candidat in candidats)
            {
                string chemin = Path.Combine(DossierImages, candidat);
                if (!File.Exists(chemin))
                {
                    continue;
                }
                try
                {
                    if (string.Equals(Path.GetExtension(chemin), ".ico", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var icone = new Icon(chemin))
                        {
                            return icone.ToBitmap();
                        }
                    }
                    // Copie en mémoire : le fichier n'est pas gardé ouvert.
                    using (var source = Image.FromFile(chemin))
                    {
                        return new Bitmap(source);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        private static Image _ImageVide(string Nom)
        {
            Match taille = Regex.Match(Path.GetFileNameWithoutExtension(Nom), @"(\d+)$");
            int cote = 16;
            if (taille.Success && int.TryParse(taille.Groups[1].Value, out int lu) && lu >= 8 && lu <= 256)
            {
                cote = lu;
            }
            return new Bitmap(cote, cote, PixelFormat.Format32bppArgb);
        }
    }
}
