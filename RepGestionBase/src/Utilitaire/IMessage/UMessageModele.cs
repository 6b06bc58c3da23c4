/*
 * Holds an outgoing message for XML serialization: recipients, subject, HTML or text bodies,
 * attachment name, priority, zip flag, encoding and advertising flag. A process-wide, thread-safe
 * registry maps handler IDs to UMessageHandler instances. GetScheme asks each registered handler
 * whether it matches an address and falls back to imsg. Recipient strings are split on ';' when
 * added and joined with '; ' by GetRecipients, so the two round-trip.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using TemplateObjet;
using LoadResources;
using System.Collections.Concurrent;

namespace RepGestionBase.Utilitaire.IMessage
{
    public class UMessageModele : SerializableXml<UMessageModele>
    {
        /// <summary>
        /// Static, so it is shared by every instance and thread; ConcurrentDictionary enumeration
        /// order is unspecified, so when several handlers match an address, the one GetScheme
        /// returns does not follow registration order.
        /// </summary>
        static readonly ConcurrentDictionary<string, UMessageHandler> _SupportedSchemes = new ConcurrentDictionary<string, UMessageHandler>();

        /// <summary>
        /// With force, an existing handler with the same ID is replaced and true is returned;
        /// without force, a taken ID keeps the old handler and returns false.
        /// </summary>
        public static bool RegisterScheme(UMessageHandler scheme, bool force = false)
        {
            if (force)
            {
                _SupportedSchemes.AddOrUpdate(scheme.ID, scheme, (o, n) => { return scheme; });
                return true;
            }
            else
                return _SupportedSchemes.TryAdd(scheme.ID, scheme);
        }

        public static UMessageHandler[] GetSupportedSchemes()
        {
            return _SupportedSchemes.Values.ToArray();
        }

        /// <summary>
        /// Returns null for a scheme that is not registered.
        /// </summary>
        public static UMessageHandler GetSchemeHandler(string scheme)
        {
            UMessageHandler handler = null;
            if (_SupportedSchemes.TryGetValue(scheme, out handler))
                return handler;
            return null;
        }

        /// <summary>
        /// Destinataire du courrier
        /// </summary>
        /// <remarks>
        /// Passe par la liste
        /// </remarks>
        [XmlElement("recipients")]
        public string[] Recipients
        {
            // Returns a copy, so changing the array does not change the recipients; setting null
            // clears them.
            get { return _Recipients.ToArray(); }
            set
            {
                _Recipients = new List<string>();
                if (value != null)
                    _Recipients.AddRange(value);
            }
        }

        List<string> _Recipients = new List<string>();

        public static string SepareRecipientWith = ";";
        public static char SepareRecipientWithChar = ';';

        /// <summary>
        /// The address is trimmed and lower-cased before matching, so ' User@Host ' is tested as
        /// 'user@host'. An unmatched address containing :// throws, and any other unmatched address
        /// is classed as imsg.
        /// </summary>
        public static string GetScheme(string address)
        {
            address = address.Trim().ToLower();

            foreach (var kv in _SupportedSchemes)
                if (kv.Value.Match(address))
                    return kv.Key;

            if (address.Contains("://"))
                throw new Exception(LoadResources.LoadPack.Translate("Adresse de type inconnue"));

            return "imsg";
        }


        /// <summary>
        /// Null or empty input gives an empty set; the set collapses duplicate schemes, so two
        /// plain addresses that both fall back to imsg yield one entry.
        /// </summary>
        public static HashSet<string> GetSchemes(string addresses)
        {
            HashSet<string> ret = new HashSet<string>();

            if (addresses != null && addresses != "")
            {
                string[] sps = addresses.Split(SepareRecipientWithChar);

                foreach (string ad in sps) { ret.Add(GetScheme(ad)); }
            }

            return ret;
        }

        public HashSet<string> GetSchemes()
        {
            HashSet<string> ret = new HashSet<string>();

            foreach (string ad in _Recipients) { ret.Add(GetScheme(ad)); }

            return ret;
        }

        /// <summary>
        /// Joins with ';' plus a space: a and b give 'a; b', which AddRecipients(string) splits and
        /// trims back to a and b.
        /// </summary>
        public string GetRecipients()
        {
            StringBuilder msg = new StringBuilder();

            foreach (string ad in _Recipients)
            {
                if (msg.Length > 0)
                    msg.Append(SepareRecipientWith + " ");
                msg.Append(ad);
            }

            return msg.ToString();
        }

        public void AddRecipients(string[] recipients)
        {
            if (recipients == null)
                return;

            foreach (string ad in recipients)
            {
                this.AddRecipient(ad);
            }
        }

        public void AddRecipients(string recipients)
        {
            if (recipients == null || recipients == "")
                return;

            string[] sps = recipients.Split(SepareRecipientWithChar);

            foreach (string ad in sps)
            {
                this.AddRecipient(ad);
            }
        }

        /// <summary>
        /// Null or empty input is ignored, but whitespace-only input is trimmed and stored as an
        /// empty string; duplicates are kept.
        /// </summary>
        public void AddRecipient(string recipient)
        {
            if (recipient == null || recipient == "")
                return;

            recipient = recipient.Trim();
            _Recipients.Add(recipient);
        }



        /// <summary>
        /// XmlSerializer omits the element when the value equals the DefaultValue, and the field
        /// starts true, so a missing element reads back as true.
        /// </summary>
        [XmlElement("bigbody-html")]
        [DefaultValue(true)]
        public bool BigBodyIsHTML { get { return _BigBodyIsHTML; } set { _BigBodyIsHTML = value; } }

        /// <summary>
        /// Starts null, while subject and bodies start empty; UMessageSanitizer treats both null
        /// and empty as missing.
        /// </summary>
        string _AttachmentName;

        /// <summary>
        /// Sujet du mail
        /// </summary>
        public string Subject { get { return _Subject; } set { _Subject = value; } }

        /// <summary>
        /// Texte intégral au format HTML
        /// </summary>
        public string BigBody { get { return _BigBody; } set { _BigBody = value; } }

        /// <summary>
        /// Bref résumé au format texte simple
        /// </summary>
        public string SmallBody { get { return _SmallBody; } set { _SmallBody = value; } }

        string _Subject = "";
        string _BigBody = "";
        string _SmallBody = "";

        /// <summary>
        /// Nom du fichier renseignant les données
        /// </summary>
        [XmlElement("attachment-name")]
        public string AttachmentName
        {
            get { return _AttachmentName; }
            set { _AttachmentName = value; }
        }

        /// <summary>
        /// Priorité du courriel
        /// </summary>
        public IMailPriorities Priority { get { return _Priority; } set { _Priority = value; } }

        /// <summary>
        /// Zippage du fichier
        /// </summary>
        [XmlElement("zip")]
        public bool ZipAttachement
        {
            get { return _ZipAttachment; }
            set { _ZipAttachment = value; }
        }


        /// <summary>
        /// Encodage des caractères du courriel
        /// </summary>
        [XmlElement("content-encoding")]
        [DefaultValue(null)]
        public Encoding Encoding { get { return _Encoding; } set { _Encoding = value; } }

        public bool Advertising { get { return _Advertising; } set { _Advertising = value; } }

        IMailPriorities _Priority = IMailPriorities.Medium;
        bool _BigBodyIsHTML = true;
        bool _Advertising = false;
        Encoding _Encoding = null;
        bool _ZipAttachment = false;

        /// <summary>
        /// Constructeur rapide
        /// </summary>
        public UMessageModele()
        {
        }
    }
}
