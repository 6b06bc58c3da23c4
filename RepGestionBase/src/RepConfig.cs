/*
 * Réglages du service de réplication (dossier de zone, dossier des exécutables temporaires,
 * port d'écoute, proxy, configuration distante du service), les sessions que vise une
 * notification.
 */
using System;
using NetworkLayer.Utilitaires;
using RepClient.Utilitaires;

namespace RepGestionBase
{
    public class RepConfig
    {
        /// <summary>Dossier de travail du service (archives, journaux d'audit, pièces jointes).</summary>
        public string ZonePath = "";

        /// <summary>Dossier des exécutables et fichiers temporaires.</summary>
        public string TmpExePath = "";

        public int ListenPort;

        public VNWURL Proxy = new VNWURL();

        public RepRemoteConfig RemoteConfiguration = new RepRemoteConfig();
    }

    /// <summary>Les sessions que vise une notification du service.</summary>
    [Flags]
    public enum SessionType
    {
        Aucune = 0,
        Postes = 1,
        Services = 2,
        Toutes = Postes | Services,
    }
}
