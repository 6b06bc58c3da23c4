/*
 * Serializable attachment record holding a name and base64 content; GetBuffer decodes that content
 * back to bytes.
 */
using System;

namespace RepGestionBase.Utilitaire.IMessage.Compatibilty
{
    [Serializable]
    public class RensarenMsgAttachment
    {
        public string Name = "";
        public string B64Encoded = "";

        [Obsolete("Ne pas utiliser RensarenMsgAttachment, utilisez MetierMsgAttachment")]
        public RensarenMsgAttachment()
        {
        }

        public Byte[] GetBuffer()
        {
            // Invalid base64 text makes FromBase64String throw FormatException.
            return Convert.FromBase64String(B64Encoded);
        }
    }
}
