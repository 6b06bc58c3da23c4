/*
 * Réglages d'une application cliente du service, rangés sous une clé de sa configuration.
 */
namespace RepCommon
{
    public interface IAppConfig
    {
        /// <summary>
        /// Nom de l'application qui porte ces réglages.
        /// </summary>
        string Nom { get; set; }
    }
}
