using System;
using System.Net.Mail;
using LoadResources;
using logger;
using System.Net.Security;

namespace RepGestionBase.Utilitaire.IMessage
{
    public abstract class UMessageHandler
    {
        [Flags]
        public enum Supports
        {
            None = 0,
            SmallAttachment = 1,
            BigAttachment = 2,
            SmallBody = 4,
            BigBody = 8,
            /// <summary>Un envoi par destinataire.</summary>
            ONETOONE = 16,
            /// <summary>Plusieurs destinataires dans un même envoi.</summary>
            ONETOMANY = 32,
            /// <summary>Les pièces jointes sont partagées entre les destinataires.</summary>
            SHARED = 64
        }

        public abstract string ID { get; }
        public abstract string SchemeName { get; }
        public abstract Supports Supporting { get; }

        public abstract bool Match(string recipient);
    }
}
