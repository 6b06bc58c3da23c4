/*
 * Liste ordonnée d'instructions, sérialisée en XML avec le type réel de chaque instruction :
 * les types d'instructions de toutes les parties chargées sont reconnus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    public class Instructions : IEnumerable<Instruction>
    {
        private static XmlSerializer _Serializer;
        private static readonly object _SyncSerializer = new object();

        private readonly List<Instruction> _Liste = new List<Instruction>();

        public int Count
        {
            get { return _Liste.Count; }
        }

        public Instruction this[int Index]
        {
            get { return _Liste[Index]; }
        }

        public void Add(Instruction Instruction)
        {
            _Liste.Add(Instruction);
        }

        public void Add(Instructions Instructions)
        {
            if (Instructions != null)
                _Liste.AddRange(Instructions._Liste);
        }

        public void AddRange(IEnumerable<Instruction> Instructions)
        {
            _Liste.AddRange(Instructions);
        }

        public IEnumerator<Instruction> GetEnumerator()
        {
            return _Liste.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Liste.GetEnumerator();
        }

        /// <summary>
        /// Le sérialiseur, qui connaît tous les types d'instructions des assemblages chargés.
        /// </summary>
        private static XmlSerializer _GetSerializer()
        {
            lock (_SyncSerializer)
            {
                if (_Serializer == null)
                {
                    List<Type> types = new List<Type>();
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type[] ts;
                        try { ts = a.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { ts = e.Types.Where(t => t != null).ToArray(); }
                        types.AddRange(ts.Where(t => t.IsSubclassOf(typeof(Instruction)) && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsPublic));
                    }
                    _Serializer = new XmlSerializer(typeof(Instructions), types.ToArray());
                }
                return _Serializer;
            }
        }

        /// <summary>
        /// À appeler quand de nouveaux types d'instructions ont été chargés : le sérialiseur sera reconstruit.
        /// </summary>
        public static void AppeleMoiApresRestauration()
        {
            lock (_SyncSerializer)
                _Serializer = null;
        }

        public string ToXml()
        {
            using (StringWriter sortie = new StringWriter())
            {
                _GetSerializer().Serialize(sortie, this);
                return sortie.ToString();
            }
        }

        /// <summary>
        /// Relit une liste d'instructions ; une erreur dit la ligne et la position du XML fautif.
        /// </summary>
        public static Instructions LoadFromXMLWithError(string Xml)
        {
            try
            {
                using (StringReader entree = new StringReader(Xml))
                    return (Instructions)_GetSerializer().Deserialize(entree);
            }
            catch (InvalidOperationException e)
            {
                throw new XmlException(LoadResources.LoadPack.StringFormat("Instructions illisibles : {0}", (e.InnerException ?? e).Message), e);
            }
        }
    }
}
