/*
 * Médias des articles : tailles des vignettes des photos (cache web du service,
 * téléchargement depuis le service superviseur) et usage d'une photo.
 */
namespace RepCommon
{
    public enum PhotoSize
    {
        SIZE_ORIGINAL = 0,
        SIZE_64x64 = 1,
        SIZE_128x128 = 2,
        SIZE_256x256 = 3,
        SIZE_512x512 = 4,
        SIZE_1024x1024 = 5
    }

    /// <summary>
    /// Usage d'une photo (colonne photo.typemedia).
    /// </summary>
    public enum TypeMedia
    {
        None = 0,
        Web = 1,
        Achat = 2
    }
}
