/*
 * Travail mis en file par un service de réplication : à la mise en file
 * (OnEnqueue, qui peut le refuser) puis à son exécution (Run) à la date prévue.
 * Il s'écrit en XML avec son type réel (attribut work-type), pour être relu tel quel.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Xml;
using TemplateObjet.Serialization;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepCommon
{
    public abstract class RepQueuedWork
    {
        /// <summary>
        /// Appelé à la mise en file, sur la connexion du contexte qui l'envoie ; faux refuse le travail.
        /// </summary>
        public virtual bool OnEnqueue(ProgressTraitment traitment, DbConnection sqlConnection, TALDABEXDaemon daemon)
        {
            return true;
        }

        /// <summary>
        /// Exécute le travail.
        /// </summary>
        public abstract void Run(ProgressTraitment workingTraitment, TALDABEXDaemon parentDaemon, DateTime ExecutionDate);

        /// <summary>
        /// Nombre de travaux de ce type que la file exécute à la fois.
        /// </summary>
        public virtual int MaxProcessOfThisType
        {
            get { return 1; }
        }

        /// <summary>
        /// Type du travail pour la file (les travaux d'un même type se partagent MaxProcessOfThisType).
        /// </summary>
        public virtual string ProcessType
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// Titre du travail dans les journaux.
        /// </summary>
        public virtual string GetWorkTitle()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Le travail en XML, son type réel dans l'attribut work-type.
        /// </summary>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            using (XmlWriter ecrivain = doc.CreateNavigator().AppendChild())
                XmlSerialiseurs.Pour(GetType()).Serialize(ecrivain, this);
            doc.DocumentElement.SetAttribute("work-type", GetType().AssemblyQualifiedName);
            return doc.OuterXml;
        }

        /// <summary>
        /// Relit un travail écrit par ToXml ; un texte illisible donne null.
        /// </summary>
        public static RepQueuedWork LoadFromXML(string Xml)
        {
            try
            {
                return LoadFromXMLWithError(Xml);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Relit un travail écrit par ToXml ; un texte illisible lève son erreur.
        /// </summary>
        public static RepQueuedWork LoadFromXMLWithError(string Xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Xml);
            Type type = Type.GetType(doc.DocumentElement.GetAttribute("work-type"), true);
            if (!typeof(RepQueuedWork).IsAssignableFrom(type))
                throw new InvalidOperationException(type.FullName + " n'est pas un travail");
            using (StringReader lecteur = new StringReader(Xml))
                return (RepQueuedWork)XmlSerialiseurs.Pour(type).Deserialize(lecteur);
        }
    }
}
