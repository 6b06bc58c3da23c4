/*
 * Résumé d'un journal d'opération rendu par un traitement (plugin, mise à jour) :
 * le journal désigné (nom, identifiant de contexte), transmissible en XML.
 */
namespace TemplateObjet.API
{
    public class ULogInfo : SerializableXml<ULogInfo>
    {
        /// <summary>
        /// Nom du journal.
        /// </summary>
        public string Nom;

        /// <summary>
        /// Identifiant du journal dans le système de journaux (ULog.CtxLogId).
        /// </summary>
        public string CtxLogId;
    }
}
