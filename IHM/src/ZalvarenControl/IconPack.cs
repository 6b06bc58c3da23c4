/*
 * Images des contrôles lues dans le pack d'icônes (LoadPack.GetImage), réduites
 * à la taille d'icône demandée.
 */
using System.Drawing;
using LoadResources;

namespace ZalvarenControl
{
    internal static class IconPack
    {
        /// <summary>
        /// Image nommée du pack, réduite pour tenir dans Taille pixels (null pour un nom vide).
        /// </summary>
        public static Image Charger(string Nom, int Taille)
        {
            if (string.IsNullOrEmpty(Nom))
            {
                return null;
            }
            Image image = LoadPack.GetImage(Nom);
            if (image == null)
            {
                return null;
            }
            if (Taille > 0 && (image.Width > Taille || image.Height > Taille))
            {
                return LoadPack.RetailImg(image, Taille);
            }
            return new Bitmap(image);
        }
    }
}
