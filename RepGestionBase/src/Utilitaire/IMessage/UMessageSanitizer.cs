/*
 * Fills gaps in a UMessageModele with defaults given to the constructor. Sanitize copies the model
 * through an XML round trip, so the caller's object is left untouched, then sets Subject, BigBody
 * and AttachmentName only where they are null or empty.
 */
namespace RepGestionBase.Utilitaire.IMessage
{
    public class UMessageSanitizer
    {
        string _Subject;
        string _BigBody;

        /// <summary>
        /// Nom de la PJ
        /// </summary>
        string _AttachmentName;

        public bool ProduceAttachment { get { return this._AttachmentName != null && this._AttachmentName != ""; } }


        public UMessageSanitizer(string subject, string bigBody = null, string smallBody = null, string attachmentName = null, bool produceBigAttachment = false)
        {
            this._Subject = subject;
            this._BigBody = bigBody;
            this._AttachmentName = attachmentName;
        }


        /// <summary>
        /// Genere un nouveau UMessageModele harmonisé par les valeurs du métier
        /// </summary>
        /// <param name="messageModele"></param>
        /// <returns></returns>
        public UMessageModele Sanitize(UMessageModele messageModele)
        {
            UMessageModele ret = null;

            // Example: a model with an empty Subject and a sanitizer built with the subject
            // Rapport give a copy whose Subject is Rapport; a null model starts from the defaults.
            if (messageModele == null)
                ret = new UMessageModele();
            else
                ret = TemplateObjet.SerializableXml<UMessageModele>.LoadFromXML(messageModele.ToXml());

            if (ret.Subject == null || ret.Subject == "")
                ret.Subject = this._Subject;

            if (ret.BigBody == null || ret.BigBody == "")
                ret.BigBody = this._BigBody;

            if (ret.AttachmentName == null || ret.AttachmentName == "")
                ret.AttachmentName = this._AttachmentName;

            return ret;
        }
    }
}
