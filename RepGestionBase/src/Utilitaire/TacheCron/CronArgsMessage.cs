/*
 * XML-serializable arguments of a scheduled message task: the text and a whole-network flag.
 */
using NetworkLayer;

namespace RepGestionBase.Utilitaire.TacheCron
{
    public class CronArgsMessage : TemplateObjet.SerializableXml<CronArgsMessage>
    {
        public bool SendToAllNetwork = false;
        public string Message = "";
    }
}
