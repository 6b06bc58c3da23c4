/*
 * Réglages de norroZo : adresse du service d'envoi de SMS Rensaren Mailing (client Zalvaren.RensarenMailing).
 */
namespace norroZo.Properties
{
    internal sealed partial class Settings
    {
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5380/")]
        public string RensarenMailingUrl
        {
            get { return ((string)(this["RensarenMailingUrl"])); }
        }
    }
}
