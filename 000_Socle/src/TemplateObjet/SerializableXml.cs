/*
 * Objet sérialisable en XML : ToXml écrit l'objet, LoadFromXML le relit.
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
