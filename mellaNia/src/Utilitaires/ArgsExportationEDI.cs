/*
 * Arguments de la tâche d'exportation EDI : les commandes (message EANCOM D96A ORDERS)
 * envoyées par l'émetteur (GLN de l'acheteur) au destinataire (GLN du fournisseur), le
 * contact de l'acheteur, les applications émettrice et destinataire (groupe UNG, facultatif),
 * le mot de passe du destinataire, et l'adresse où déposer le fichier.
 */
using NetworkLayer.Utilitaires;

namespace Referencier.Utilitaires
{
    public class ArgsExportationEDI : TemplateObjet.SerializableXml<ArgsExportationEDI>
    {
        public string Emetteur = "";
        public string Destinataire = "";
        public string Contact = "";
        public string ApplicationEmetteur = "";
        public string ApplicationDestinataire = "";
        public string MotDePasse = "";
        public string NomFichier = "ORDERS-{0:yyyyMMddHHmmss}.edi";
        public VNWURL Destination = new VNWURL();
    }
}
