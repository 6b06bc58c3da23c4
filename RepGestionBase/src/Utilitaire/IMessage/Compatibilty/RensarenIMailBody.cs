using System;
using TemplateObjet;

namespace RepGestionBase.Utilitaire.IMessage.Compatibilty
{
    /// <summary>
    /// Ne pas utiliser RensarenIMailBody, utilisez MetierMsgBodyContent
    /// </summary>
    [Serializable]
    public class RensarenIMailBody : SerializableXml<RensarenIMailBody>
    {
        public RensarenMsgAttachment[] RawAttachments;
        public string RawBody = "";
    }
}
