/*
 * Cache des XmlSerializer par type : un sérialiseur XML coûte cher à construire,
 * il est créé une fois par type puis partagé.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace TemplateObjet.Serialization
{
    public static class XmlSerialiseurs
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> _Serialiseurs = new ConcurrentDictionary<Type, XmlSerializer>();

        /// <summary>
        /// Sérialiseur XML du type donné.
        /// </summary>
        public static XmlSerializer Pour(Type Type)
        {
            return _Serialiseurs.GetOrAdd(Type, t => new XmlSerializer(t));
        }
    }
}
