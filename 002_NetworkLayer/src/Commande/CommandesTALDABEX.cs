/*
 * Noms des commandes TALDABEX envoyées aux services de réplication.
 */
namespace NetworkLayer.Commande
{
    public static class CommandesTALDABEX
    {
        /// <summary>
        /// Requête en direct sur la base du service (LiveQuery).
        /// </summary>
        public const string LIVEQUERY = "LIVEQUERY";
    }
}
