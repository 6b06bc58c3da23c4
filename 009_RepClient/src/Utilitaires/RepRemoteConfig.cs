/*
 * Réglage d'un réplicateur distant (colonne rep_replicateur.repconf, en XML) :
 * son magasin, le filtrage des opérations par magasin, ses types de travaux et sa passerelle mail.
 */
using RepCommon.Constantes;
using TemplateObjet;

namespace RepClient.Utilitaires
{
    public class RepRemoteConfig : SerializableXml<RepRemoteConfig>
    {
        public string NoMagasin = "";

        /// <summary>
        /// Si vrai, le réplicateur ne reçoit que les opérations de ses magasins.
        /// </summary>
        public bool RepFiltreMagasin;

        public JobTypes JobType = JobTypes.Default;

        /// <summary>
        /// Passerelle mail du service (SMTP) et son compte.
        /// </summary>
        public string SmtpHost = "";

        public int SmtpPort = 25;

        public bool SmtpSSL;

        public string SmtpUser = "";

        public string SmtpPassword = "";
    }
}
