/*
 * Remplaçant de la bibliothèque S22.Imap, qui n'est pas servie : seuls les membres
 * qu'appelle FtpClient (IMAP utilisé comme dépôt de fichiers), écrits sur MailKit.
 * Les messages sont convertis entre MimeKit et System.Net.Mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace S22.Imap
{
    public enum AuthMethod
    {
        Auto,
        Login,
        Plain
    }

    public enum MessageFlag
    {
        Seen,
        Answered,
        Flagged,
        Deleted,
        Draft,
        Recent
    }

    public enum ContentType
    {
        Text,
        Multipart,
        Message,
        Application,
        Image,
        Audio,
        Video,
        Other
    }

    public enum ContentDispositionType
    {
        Unknown,
        Inline,
        Attachment
    }

    /// <summary>
    /// Disposition d'une partie : attachée ou en ligne, et son nom de fichier.
    /// </summary>
    public class BodypartDisposition
    {
        public ContentDispositionType Type;
        public string Filename;
    }

    /// <summary>
    /// Une partie d'un message, examinée avant d'être téléchargée.
    /// </summary>
    public class Bodypart
    {
        public ContentType Type;
        public string Id;
        public long Size;
        public BodypartDisposition Disposition = new BodypartDisposition();
        public Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Dit si une partie doit être récupérée.
    /// </summary>
    public delegate bool ExaminePartDelegate(Bodypart part);

    /// <summary>
    /// Critère de recherche des messages d'une boîte.
    /// </summary>
    public class SearchCondition
    {
        internal readonly MailKit.Search.SearchQuery Query;

        private SearchCondition(MailKit.Search.SearchQuery Query)
        {
            this.Query = Query;
        }

        public static SearchCondition All()
        {
            return new SearchCondition(MailKit.Search.SearchQuery.All);
        }

        public static SearchCondition Unseen()
        {
            return new SearchCondition(MailKit.Search.SearchQuery.NotSeen);
        }
    }

    public static class MailMessageExtensions
    {
        /// <summary>
        /// La date d'envoi portée par l'en-tête Date du message, ou null.
        /// </summary>
        public static DateTime? Date(this MailMessage Message)
        {
            string valeur = Message.Headers["Date"];
            DateTimeOffset date;
            if (valeur != null && MimeKit.Utils.DateUtils.TryParse(valeur, out date))
            {
                return date.LocalDateTime;
            }
            return null;
        }
    }

    /// <summary>
    /// Client IMAP connecté et authentifié dès sa construction.
    /// </summary>
    public class ImapClient : IDisposable
    {
        private readonly MailKit.Net.Imap.ImapClient _Client = new MailKit.Net.Imap.ImapClient();

        public ImapClient(string Hostname, int Port, string Username, string Password, AuthMethod Method, bool Ssl)
        {
            _Client.ServerCertificateValidationCallback = (s, c, h, e) => true;
            _Client.Connect(Hostname, Port, Ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable);
            _Client.Authenticate(Username, Password);
        }

        public bool Authed
        {
            get { return _Client.IsConnected && _Client.IsAuthenticated; }
        }

        private IMailFolder Ouvrir(string Mailbox, FolderAccess Acces)
        {
            IMailFolder dossier = string.IsNullOrEmpty(Mailbox) ? _Client.Inbox : _Client.GetFolder(Mailbox);
            if (!dossier.IsOpen || dossier.Access < Acces)
            {
                dossier.Open(Acces);
            }
            return dossier;
        }

        public IEnumerable<uint> Search(SearchCondition Criteria, string Mailbox = null)
        {
            return Ouvrir(Mailbox, FolderAccess.ReadOnly).Search(Criteria.Query).Select(u => u.Id).ToList();
        }

        public IEnumerable<MessageFlag> GetMessageFlags(uint Uid, string Mailbox = null)
        {
            var resume = Ouvrir(Mailbox, FolderAccess.ReadOnly).Fetch(new[] { new UniqueId(Uid) }, MessageSummaryItems.Flags).FirstOrDefault();
            List<MessageFlag> flags = new List<MessageFlag>();
            MessageFlags f = resume?.Flags ?? MessageFlags.None;
            if (f.HasFlag(MessageFlags.Seen)) flags.Add(MessageFlag.Seen);
            if (f.HasFlag(MessageFlags.Answered)) flags.Add(MessageFlag.Answered);
            if (f.HasFlag(MessageFlags.Flagged)) flags.Add(MessageFlag.Flagged);
            if (f.HasFlag(MessageFlags.Deleted)) flags.Add(MessageFlag.Deleted);
            if (f.HasFlag(MessageFlags.Draft)) flags.Add(MessageFlag.Draft);
            if (f.HasFlag(MessageFlags.Recent)) flags.Add(MessageFlag.Recent);
            return flags;
        }

        /// <summary>
        /// Récupère un message ; chaque pièce jointe n'est gardée que si Fetch l'accepte.
        /// Seen marque le message comme lu.
        /// </summary>
        public MailMessage GetMessage(uint Uid, ExaminePartDelegate Fetch, bool Seen = true, string Mailbox = null)
        {
            IMailFolder dossier = Ouvrir(Mailbox, Seen ? FolderAccess.ReadWrite : FolderAccess.ReadOnly);
            UniqueId id = new UniqueId(Uid);
            MimeMessage mime = dossier.GetMessage(id);
            if (Seen)
            {
                dossier.AddFlags(id, MessageFlags.Seen, true);
            }

            MailMessage message = new MailMessage();
            if (mime.From.Mailboxes.Any())
            {
                message.From = new MailAddress(mime.From.Mailboxes.First().Address);
            }
            foreach (var destinataire in mime.To.Mailboxes)
            {
                message.To.Add(destinataire.Address);
            }
            message.Subject = mime.Subject ?? "";
            message.Body = mime.TextBody ?? "";
            if (mime.Headers.Contains(HeaderId.Date))
            {
                message.Headers["Date"] = mime.Headers[HeaderId.Date];
            }

            foreach (MimePart partie in mime.BodyParts.OfType<MimePart>().Where(p => p.IsAttachment || p.FileName != null))
            {
                MemoryStream contenu = new MemoryStream();
                partie.Content.DecodeTo(contenu);
                contenu.Position = 0;
                Bodypart examen = new Bodypart
                {
                    Type = Enum.TryParse(partie.ContentType.MediaType, true, out ContentType type) ? type : ContentType.Other,
                    Id = partie.ContentId ?? "",
                    Size = contenu.Length
                };
                examen.Disposition.Filename = partie.FileName;
                examen.Disposition.Type = partie.IsAttachment ? ContentDispositionType.Attachment : ContentDispositionType.Inline;
                foreach (var p in partie.ContentType.Parameters)
                {
                    examen.Parameters[p.Name] = p.Value;
                }
                if (Fetch == null || Fetch(examen))
                {
                    Attachment pj = new Attachment(contenu, partie.FileName ?? "", partie.ContentType.MimeType);
                    pj.ContentId = partie.ContentId ?? "";
                    message.Attachments.Add(pj);
                }
            }
            return message;
        }

        /// <summary>
        /// Dépose un message dans la boîte et rend son identifiant.
        /// </summary>
        public uint StoreMessage(MailMessage Message, bool Seen = false, string Mailbox = null)
        {
            IMailFolder dossier = Ouvrir(Mailbox, FolderAccess.ReadWrite);
            UniqueId? id = dossier.Append((MimeMessage)Message, Seen ? MessageFlags.Seen : MessageFlags.None);
            return id?.Id ?? 0;
        }

        public void DeleteMessage(uint Uid, string Mailbox = null)
        {
            IMailFolder dossier = Ouvrir(Mailbox, FolderAccess.ReadWrite);
            dossier.AddFlags(new UniqueId(Uid), MessageFlags.Deleted, true);
            dossier.Expunge();
        }

        public IEnumerable<string> ListMailboxes()
        {
            return _Client.GetFolders(_Client.PersonalNamespaces[0]).Select(f => f.FullName).ToList();
        }

        public void CreateMailbox(string Mailbox)
        {
            _Client.GetFolder(_Client.PersonalNamespaces[0]).Create(Mailbox, true);
        }

        public void DeleteMailbox(string Mailbox)
        {
            _Client.GetFolder(Mailbox).Delete();
        }

        public void Logout()
        {
            _Client.Disconnect(true);
        }

        public void Dispose()
        {
            _Client.Dispose();
        }
    }
}
