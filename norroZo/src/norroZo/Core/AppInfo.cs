/*
 * Une application externe que l'on peut ouvrir à un appareil ou à un prestataire : son
 * identifiant (qui nomme aussi son panneau de configuration), son titre, sa description, sa
 * sorte, si elle peut vivre dans le lanceur d'applications, et la limite que la licence lui
 * donne (une option numérotée, et/ou des options particulières nommées, séparées par des virgules).
 */
namespace norroZo.Core
{
    public class AppInfo
    {
        public enum AppType
        {
            /// <summary>Application d'un appareil (terminal), la sorte par défaut.</summary>
            TEE = 0,
            Api,
            /// <summary>Accès ouvert à un prestataire.</summary>
            Simple,
            /// <summary>Application web du service sur un appareil, réglée par les droits du profil.</summary>
            Invest,
            Any
        }

        public string Id = "";
        public string Title = "";
        public string Description = "";
        public AppType Type;
        public bool SupportLauncherMode;
        /// <summary>Option de la licence (IOLicenceOptions) qui compte les places, 0 : aucune.</summary>
        public int RestrictByLicence;
        /// <summary>Options particulières de la licence qui limitent aussi les places, séparées par des virgules.</summary>
        public string RestrictByLicenceOption = "";

        public override string ToString()
        {
            return Title;
        }
    }
}
