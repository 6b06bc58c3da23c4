/*
 * Objet écrit et relu en JSON (Newtonsoft.Json), comme SerializableXml l'est en XML.
 */
using Newtonsoft.Json;

namespace TemplateObjet
{
    public abstract class SerializableJSON<T>
    {
        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static T LoadFromJSON(string Json)
        {
            return JsonConvert.DeserializeObject<T>(Json);
        }
    }
}
