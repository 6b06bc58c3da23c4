/*
 * Résumé d'un journal d'opération rendu par un traitement (plugin, mise à jour) :
 * le journal désigné (nom, identifiant de contexte), transmissible en XML ; lien vers un
 * journal dans un rapport ; empreinte MD5.
 */
using System.Security.Cryptography;
using System.Web;

namespace TemplateObjet.API
{
    /// <summary>
    /// Lien vers un journal, à placer dans un rapport HTML.
    /// </summary>
    public static class SUlogInfo
    {
        public static string GetLien(logger.ULog Log)
        {
            return string.Format("<a href=\"ulog://{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(Log.CtxLogId), HttpUtility.HtmlEncode(Log.Name));
        }

        /// <summary>
        /// Le résumé du journal rendu par un traitement.
        /// </summary>
        public static ULogInfo GetUlogInfo(logger.ULog Log)
        {
            return new ULogInfo { Nom = Log.Name, CtxLogId = Log.CtxLogId };
        }
    }

    public static class Md5Hash
    {
        /// <summary>
        /// Empreinte MD5 des octets, en hexadécimal minuscule.
        /// </summary>
        public static string HexaHash(byte[] Octets)
        {
            using (MD5 md5 = MD5.Create())
                return System.BitConverter.ToString(md5.ComputeHash(Octets)).Replace("-", "").ToLowerInvariant();
        }
    }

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
