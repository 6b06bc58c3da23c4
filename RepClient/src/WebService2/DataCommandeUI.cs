/*
 * Commande qu'une application web du service envoie à la fenêtre qui l'accueille : l'action
 * demandée (societe, mail, entmvt, opn, filtre, refresh...) et ses références.
 */
using TemplateObjet;

namespace RepDaemon.WebService2.ConnecteurWebFrom
{
    public class DataCommandeUI : SerializableJSON<DataCommandeUI>
    {
        public string Action { get; set; } = "";

        public string[] ActionRef { get; set; } = new string[0];
    }
}
