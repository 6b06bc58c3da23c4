/*
 * Réglage d'un réplicateur distant (colonne rep_replicateur.repconf, en XML) :
 * son magasin, le filtrage des opérations par magasin, ses types de travaux, sa passerelle mail,
 * son nom, ses délais et limites (journaux, reconnexion, opérations, connexions, mots de passe),
 * sa mise à jour automatique, la compression, le relais pour la synchronisation et sa charge.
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

        /// <summary>
        /// Nom du service.
        /// </summary>
        public string RepAlias = "";

        public bool AutoUpdate;

        public bool EnableZipping;

        /// <summary>
        /// Délais (jours, secondes) et limites du service.
        /// </summary>
        public int LogKeepInDays = 365;

        public int SyncReconnectWait = 30;

        public int OperationTimeout = 300;

        public int LoginTimeOut = 30;

        public int BadPasswordDelay = 5;

        public int BadPasswordAccepted = 3;

        public int IdleTimeOut = 600;

        public int MaxConcurrentOperationsDispatch = 4;

        public int MaxSqlConnections { get; set; } = 20;

        /// <summary>
        /// Passer par le relais (proxy) pour la synchronisation quand il y en a un, sauf sur le réseau local si désactivé.
        /// </summary>
        public bool UseProxyForSyncIfAvailable;

        public bool DisableProxyForSyncOnLAN;

        /// <summary>
        /// Part (10 à 100 %) de la charge de réplication.
        /// </summary>
        public int ChargeReplication = 100;
    }
}
