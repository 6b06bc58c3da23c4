/*
 * Erreurs numérotées de la couche SQL levées par UEG_Exception ; le message
 * montre le nom de l'erreur et ses arguments.
 */
namespace logger
{
    public enum USqlError
    {
        /// <summary>
        /// Fin (commit ou annulation) d'une transaction qui n'est pas ouverte.
        /// </summary>
        FIN_TRANSACTION_IMPOSSIBLE = 1
    }
}
