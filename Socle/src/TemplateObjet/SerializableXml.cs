/*
 * Objet sérialisable en XML : ToXml écrit l'objet, LoadFromXML le relit. Un objet qui
 * écrit et lit lui-même son XML implémente ISerializerData.
 */
using System.IO;
using System.Text;
using System.Xml;
using TemplateObjet.Serialization;

namespace TemplateObjet
{
    public class SerializableXml<T> where T : SerializableXml<T>
    {
        /// <summary>
        /// L'objet écrit et lit lui-même son XML (ReadXml, WriteXml).
        /// </summary>
        public interface ISerializerData : System.Xml.Serialization.IXmlSerializable
        {
        }

        /// <summary>
        /// Texte XML de l'objet.
        /// </summary>
        public string ToXml()
        {
            var sortie = new StringBuilder();
            var reglages = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = false };
            using (var ecrivain = XmlWriter.Create(new StringWriter(sortie), reglages))
            {
                XmlSerialiseurs.Pour(GetType()).Serialize(ecrivain, this);
            }
            return sortie.ToString();
        }

        /// <summary>
        /// Relit un objet depuis son texte XML ; un texte vide ou null donne null.
        /// </summary>
        public static T LoadFromXML(string Xml)
        {
            if (string.IsNullOrWhiteSpace(Xml))
            {
                return null;
            }
            using (var lecteur = new StringReader(Xml))
            {
                return (T)XmlSerialiseurs.Pour(typeof(T)).Deserialize(lecteur);
            }
        }
    }
}
