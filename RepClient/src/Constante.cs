/*
 * Commandes du service de réplication que les postes envoient par leur nom : l'import d'un
 * schéma de réplication (le schéma exporté, en XML, dans le corps de la requête).
 */
namespace RepClient
{
    public static class Constante
    {
        public const string strToken_importschrep = "IMPORTSCHREP";
    }
}
