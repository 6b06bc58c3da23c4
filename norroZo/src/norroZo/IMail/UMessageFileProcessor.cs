/*
 * Delivers a message's attachments and body to recipients over one of three transports: copying
 * files into a local folder, sending SMTP mail, or uploading by FTP. Each processor reports an ID,
 * the delivery modes it supports and a translated display name, and its Match decides from the
 * recipient string alone whether it handles that recipient. Process then walks the recipients it
 * is given and, instead of throwing, records each failure in bouncingList as a UMessage.Bouncing
 * with a boolean flag chosen per error type. Attachment data files live under the daemon's
 * ZonePath, and every file path built from message data passes through a PathInside check that
 * keeps it inside a base folder.
 */
using RepGestionBase;
using RepGestionBase.Utilitaire.IMessage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LoadResources;
using System.Text.RegularExpressions;
using System.Net.Mail;
using RepClient.Utilitaires;
using NetworkLayer.Utilitaires;

namespace norroZo.IMail
{
   
    internal class UMessageFILE : UMessageProcessor
    {
        public override string ID => "file";
        public override Supports Supporting => Supports.ONETOONE | Supports.SHARED;
        public override string SchemeName => LoadPack.Translate("Fichier local");
        public override bool Match(string recipient)
        {
            // The length guard keeps Substring(1) from throwing on an empty string and also
            // rejects a lone "/". For "D:\out", Substring(1) gives ":\out", which matches the
            // drive-path test.
            if (recipient.Length < 2) return false;
            return (recipient.StartsWith("file://") ||
              recipient.StartsWith("/") ||
              (recipient.Substring(1)).StartsWith(":\\"));
        }
        /// <summary>
        /// Gives the base folder exactly one trailing separator, resolves name against it and
        /// throws UnauthorizedAccessException if the result leaves that folder. Example: base
        /// "C:\zone" and name "..\x" resolve to "C:\x", which does not start with "C:\zone\", so
        /// the call throws. The trailing separator also stops a sibling such as "C:\zone2\a" from
        /// passing the prefix test. If name is absolute, Path.Combine returns it unchanged, so it
        /// is accepted only when it already lies under the base. The comparison ignores case.
        /// </summary>
        private static string PathInside(string baseFolder, string name)
        {
            string root = Path.GetFullPath(baseFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(root, name));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException(LoadPack.StringFormat("Le fichier {0} est hors du dossier {1}", name, root));
            return full;
        }
        /// <summary>
        /// Each recipient gets its own try block, so one failing destination does not stop delivery
        /// to the others.
        /// </summary>
        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList)
        {
            foreach (string recv in recipients)
            {
                try
                {
                    string dest = recv;
                    if (dest.StartsWith("file://")) dest = dest.Substring(7);

                    // Converts both slash kinds to the platform separator and ensures a trailing
                    // one, so that dest + att.Name in the log message forms a full path.
                    dest = dest.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
                    if (!dest.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        dest += Path.DirectorySeparatorChar;

                    foreach (RepGestionBase.Utilitaire.IMessage.UMessageAttachment att in msg.Attachements)
                    {
                        using (ctx.LogDoing("Dépose du fichier dans {0} pour {1}", dest + att.Name, msg.SenderName))
                        {
                            // The source is resolved from DataFilename under ZonePath and the
                            // target from att.Name under dest, and both are confined to their
                            // folder. The two-argument File.Copy throws IOException when the
                            // target already exists.
                            File.Copy(PathInside(ctx.Daemon.Config.ZonePath, att.DataFilename), PathInside(dest, att.Name));
                        }
                    }
                    // Linked resources are written to the same folder exactly as attachments are.
                    foreach (RepGestionBase.Utilitaire.IMessage.UMessageAttachment att in msg.LinkedResources)
                    {
                        using (ctx.LogDoing("Dépose du fichier dans {0} pour {1}", dest + att.Name, msg.SenderName))
                        {                            
                            File.Copy(PathInside(ctx.Daemon.Config.ZonePath, att.DataFilename), PathInside(dest, att.Name));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The flag is false for a missing directory, file or drive or an over-long
                    // path, and true for any other error, such as an UnauthorizedAccessException
                    // from PathInside or an IOException for an existing target. Files copied
                    // before the failure stay in place.
                    bouncingList.Add(new UMessage.Bouncing(ex, recv,
                        !((ex is DirectoryNotFoundException) || (ex is FileNotFoundException) ||
                          (ex is PathTooLongException) || (ex is DriveNotFoundException) ||
                          (ex is PathTooLongException))));
                }
            }
        }
    }
    /// <summary>
    /// Sends the message by SMTP, grouping recipients so that each mail carries at most ten
    /// addresses. Connection settings can come from the daemon configuration, from the message's
    /// FTP_URL or from user parameters.
    /// </summary>
    public class UMessageMAIL : UMessageProcessor
    {
        public override string ID => "mail";
        public override Supports Supporting => Supports.ONETOMANY | Supports.SHARED;
        public override string SchemeName => LoadPack.Translate("Message électronique (mail)");
        /// <summary>
        /// Matches the "Name &lt;addr&gt;" form. The name group keeps everything before the
        /// chevron, including a trailing space, and the mail group keeps the text inside the
        /// chevrons.
        /// </summary>
        private static System.Text.RegularExpressions.Regex _MailAnalyzerChevron = new Regex(@"(?<name>.*)\<(?<mail>[^\>]+)\>", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Matches the "addr (Name)" form. The mail group is greedy up to the opening parenthesis,
        /// so it keeps the space before it.
        /// </summary>
        private static System.Text.RegularExpressions.Regex _MailAnalyzerParenthesis = new Regex(@"(?<mail>.*)\((?<name>[^\>]+)\)", System.Text.RegularExpressions.RegexOptions.Compiled);
        private static string PathInside(string baseFolder, string name)
        {
            string root = Path.GetFullPath(baseFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(root, name));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException(LoadPack.StringFormat("Le fichier {0} est hors du dossier {1}", name, root));
            return full;
        }
        public override bool Match(string recipient)
        {
            return (recipient.StartsWith("mail://") ||
              recipient.StartsWith("mailto://") ||
              ((recipient.Contains('@')) && (recipient.Contains('.'))
              && (!recipient.Contains("://"))
              ));
        }
        public string CleanRecipient(string recipient)
        {
            if (recipient.ToLower().StartsWith("mail://")) recipient = recipient.Substring(7);
            else if (recipient.ToLower().StartsWith("mailto://")) recipient = recipient.Substring(9);
            return recipient.Trim();
        }
        /// <summary>
        /// Tries the chevron form first, then the parenthesis form, and returns the mail group of
        /// the first match in lower case. When neither matches, the whole input is returned
        /// lowercased. The locks make calls on each shared static regex run one at a time.
        /// </summary>
        public static string ExtractEmail(string recipient)
        {
            lock (_MailAnalyzerChevron)
            {
                MatchCollection mc = _MailAnalyzerChevron.Matches(recipient);
                if (mc.Count > 0)
                    foreach (Match m in mc) return m.Groups["mail"].Value.ToLower();
            }
            lock (_MailAnalyzerParenthesis)
            {
                MatchCollection mc = _MailAnalyzerParenthesis.Matches(recipient);
                if (mc.Count > 0)
                    foreach (Match m in mc) return m.Groups["mail"].Value.ToLower();
            }
            return recipient.ToLower();
        }

        /// <summary>
        /// Uses the same order as ExtractEmail but returns the name group without trimming it. When
        /// neither form matches, defaultValue is returned.
        /// </summary>
        public static string ExtractName(string recipient, string defaultValue = "")
        {
            lock (_MailAnalyzerChevron)
            {
                MatchCollection mc = _MailAnalyzerChevron.Matches(recipient);
                if (mc.Count > 0)
                    foreach (Match m in mc) return m.Groups["name"].Value;
            }
            lock (_MailAnalyzerParenthesis)
            {
                MatchCollection mc = _MailAnalyzerParenthesis.Matches(recipient);
                if (mc.Count > 0)
                    foreach (Match m in mc) return m.Groups["name"].Value;
            }
            return defaultValue;
        }
        /// <summary>
        /// Returns null instead of throwing when the extracted address is empty, lacks '@' or '.',
        /// contains a space, or is refused by MailAddress with a FormatException. The display name
        /// is encoded as UTF-8.
        /// </summary>
        public static System.Net.Mail.MailAddress GetMailAddress(string source)
        {
            string adr = ExtractEmail(source);
            string nom = ExtractName(source);
            if ((adr != "") && (adr.Contains('@')) && (adr.Contains('.')) && !adr.Contains(' '))
                try { return new System.Net.Mail.MailAddress(adr, nom, System.Text.Encoding.UTF8); } catch (FormatException) { return null; }
            else
                return null;
        }

        /// <summary>
        /// Sends one MailMessage synchronously on top of SmtpClient.SendAsync: it waits for
        /// completion, honours cancellation, retries on I/O errors and turns common connection
        /// failures into readable messages. Errors reach the caller as exceptions.
        /// </summary>
        public static void SendMail(ContexteMetier ContexteMetier, ReplicationDaemon daemon, System.Net.Mail.MailMessage msg, RepClient.Utilitaires.RepRemoteConfig cfg)
        {
            System.Text.StringBuilder recipients = new System.Text.StringBuilder();
            foreach (System.Net.Mail.MailAddress ma in msg.To)
            {
                if (recipients.Length > 0) recipients.Append("; ");
                recipients.Append(ma.Address);
            }
            using (TemplateObjet.ProgressTraitment.DoLogToken logToken = ContexteMetier.LogDoing("Envoi mail de {0} à {1} - {2}", msg.From?.ToString() ?? "?", recipients.ToString(), msg.Subject))
            {
                // The gateway host is checked only when no sender is set. The first To address
                // then becomes the sender, and an empty To list leaves From null and throws.
                if (msg.From == null)
                {
                    if ((cfg.SmtpHost == null) || (cfg.SmtpHost == "")) throw new Exception(LoadPack.Translate("Passerelle mail non renseignée !"));
                    if ((msg.From == null) && (msg.To.Count > 0)) msg.From = msg.To[0];
                    if (msg.From == null) throw new Exception(LoadPack.Translate("Aucune adresse d'expédition définie pour le système !?"));
                }
                // Each IOException decrements this counter while it is above zero, so one send
                // gets up to four attempts before the error is rethrown.
                int retransmit = 3;
                // The loop ends only when envoye is set after a completed send, or when an
                // exception escapes the catch clauses below.
                for (bool envoye = false; !envoye; )
                try
                {
                    // A new client is built for each attempt. Credentials are attached only when a
                    // user or a password is set.
                    System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(cfg.SmtpHost, cfg.SmtpPort);
                    smtp.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    smtp.EnableSsl = cfg.SmtpSSL;
                    if ((cfg.SmtpUser != "") || (cfg.SmtpPassword != ""))
                        smtp.Credentials = new System.Net.NetworkCredential(cfg.SmtpUser, cfg.SmtpPassword);

                    // The auto-reset event is signalled by SendCompleted, and the callback stores
                    // the send error in err for the waiting loop to rethrow.
                    System.Threading.EventWaitHandle waiter = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
                    Exception err = null;
                    smtp.SendCompleted += delegate (object sender, System.ComponentModel.AsyncCompletedEventArgs e)
                    {
                        try
                        {
                            err = e.Error;
                            waiter.Set();
                        }
                        catch (Exception) { }
                    };
                    logToken.SetProgress("envoi");
                    smtp.SendAsync(msg, null);
                    int waitValue = 0;

                    // Polls every 500 ms, checking for cancellation, for a callback error and for
                    // the time limit. waitValue goes over 300000 on the 601st poll, about five
                    // minutes in, which raises TimeoutException.
                    while (!waiter.WaitOne(500))
                    {
                        try
                        {
                            ContexteMetier.ProgressTraitment.CancelCheck();
                            waitValue += 500;
                            if (err != null)
                                throw err;
                            if (waitValue > 300000)
                                throw new TimeoutException();
                        } catch (TemplateObjet.CancelException)
                        {
                            // Aborts the pending send before passing the cancellation on, so that
                            // no send is left running after the caller gives up.
                            smtp.SendAsyncCancel();
                            throw;
                        }
                        
                    }
                    // An error reported after the event was signalled is rethrown here, so it goes
                    // through the same retry and mapping clauses below.
                    if (err != null)
                        throw err;
                    envoye = true;
                } catch (System.IO.IOException ex)
                {
                    if (retransmit >0)
                    {
                        ContexteMetier.Logs.Warning(ex, "Erreur de communication avec la passerelle mail, réessai");
                        retransmit--;
                    } else
                        throw;
                }  catch (System.Net.Mail.SmtpException ex)
                {
                    // A SmtpException whose inner WebException reports a name resolution failure,
                    // a connection failure or a timeout is replaced by a plain Exception naming
                    // the host and port. Any other SmtpException is rethrown unchanged.
                    System.Net.WebException innerW = ex.InnerException as System.Net.WebException;
                    if (innerW != null)
                    {
                        if (innerW.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                            throw new Exception(LoadPack.StringFormat("L'hôte de passerelle mail {0} est inconnu", cfg.SmtpHost));
                        else if (innerW.Status == System.Net.WebExceptionStatus.ConnectFailure)
                            throw new Exception(LoadPack.StringFormat("Erreur de connexion avec la passerelle mail {0}:{1}", cfg.SmtpHost, cfg.SmtpPort));
                        else if (innerW.Status == System.Net.WebExceptionStatus.Timeout)
                            throw new Exception(LoadPack.StringFormat("La passerelle mail {0}:{1} ne répond pas", cfg.SmtpHost, cfg.SmtpPort));
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Checks every ';'-separated part and skips empty ones, so "" and ";" both return true.
        /// </summary>
        public static bool IsMail(string mailAddress)
        {
            foreach (string t in mailAddress.ToLower().Split(';'))
            {
                string adr = t.Trim();
                if ((adr != "") && !TemplateObjet.API.FormatString.IsMail(adr)) return false;
            }
            return true;
        }

        /// <summary>
        /// Takes batches of up to ten recipients from a queue. For each batch it works out the SMTP
        /// settings and the sender, builds one MailMessage, tops the To list up with further queued
        /// recipients, attaches files and sends. A failure bounces every recipient still in the
        /// batch.
        /// </summary>
        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList)
        {
            int MaxRecipientsPerMessage = 10;
            Queue<string> q = new Queue<string>();
            foreach (string rcp in recipients) q.Enqueue(rcp);
            using (ctx.Doing("Envoi"))
            {                
                while (q.Count > 0)
                {
                    // Every file stream opened for this batch is queued here and closed in the
                    // finally block, after the send has finished or failed.
                    Queue<System.IO.Stream> closes = new Queue<System.IO.Stream>();

                    try
                    {
                        List<string> refActions = new List<string>();
                        while ((q.Count > 0) && (refActions.Count < MaxRecipientsPerMessage))
                        {
                            refActions.Add(q.Dequeue());
                        }
                        try
                        {
                            // The configuration is rebuilt from the daemon's remote configuration
                            // XML for each batch, before the per-message overrides below are
                            // applied.
                            RepRemoteConfig cfg = RepRemoteConfig.LoadFromXML(ctx.Daemon.Config.RemoteConfiguration.ToXml());
                            bool urlConfig = false;
                            // A FTP_URL with protocol "email" or "emails" overrides the gateway.
                            // Its host "host:587" gives SmtpHost "host" and SmtpPort 587, a
                            // non-numeric port is ignored, and "emails" turns SSL on while "email"
                            // turns it off.
                            if (msg.FTP_URL != null && msg.FTP_URL.Host != null && msg.FTP_URL.Host != "")
                                if (msg.FTP_URL.Protocol == "email" || msg.FTP_URL.Protocol == "emails")
                                {
                                    string[] parts = msg.FTP_URL.Host.Split(':');
                                    cfg.SmtpHost = parts[0];
                                    try
                                    {
                                        if (parts.Length > 1)
                                            cfg.SmtpPort = Convert.ToInt32(parts[1]);
                                    }
                                    catch { }
                                    if (msg.FTP_URL.Protocol == "emails")
                                        cfg.SmtpSSL = true;
                                    else
                                        cfg.SmtpSSL = false;

                                    cfg.SmtpUser = msg.FTP_URL.User;
                                    cfg.SmtpPassword = msg.FTP_URL.Password;
                                    urlConfig = true;
                                }

                            // Without a URL override, a non-empty "usermail" user parameter
                            // replaces all five SMTP settings with the user's own values.
                            if (!urlConfig && ctx.UserParams.GetString("usermail") != "")
                            {
                                cfg.SmtpHost = ctx.UserParams.GetString("urlmail");
                                cfg.SmtpPort = ctx.UserParams.GetInt32("portmail");
                                cfg.SmtpSSL = ctx.UserParams.GetBool("sslmail");
                                cfg.SmtpUser = ctx.UserParams.GetString("usermail");
                                cfg.SmtpPassword =  ctx.UserParams.GetString("pwmail");
                            }
                            // Whichever source is used, a gateway host is required before anything
                            // is built.
                            if ((cfg.SmtpHost == null) || (cfg.SmtpHost == "")) throw new Exception(LoadPack.Translate("Passerelle mail non renseignée, vous pouvez la paramétrer dans les options du service de réplication !"));

                            // A non-empty FTP_URL.Path is used as both the sender address and its
                            // display name. Otherwise the shop's name and mail1 are read for the
                            // user's No_Magasin. With no row, FirstOrDefault yields a pair with a
                            // null Value, and the check below throws.
                            KeyValuePair<string, string> fromTo = default(KeyValuePair<string, string>);
                            if (msg.FTP_URL != null && msg.FTP_URL.Path != null && msg.FTP_URL.Path != "") 
                                fromTo = new KeyValuePair<string, string>(msg.FTP_URL.Path, msg.FTP_URL.Path);
                            else
                                fromTo = ctx.SqlMap<string, string>("SELECT nom, mail1 FROM magasin WHERE no_magasin = {0}", Convert.ToInt64(ctx.UserParams.No_Magasin)).FirstOrDefault();
                            if (fromTo.Value == null || fromTo.Value == "") throw new LException("Le magasin de ce service de réplication n'a pas d'adresse mail");
                            System.Net.Mail.MailAddress adrSender = null;
                            // The display name of the shop sender is upper-cased.
                            System.Net.Mail.MailAddress adrFrom = new System.Net.Mail.MailAddress(fromTo.Value, fromTo.Key.ToUpper());
                            // When SystemName is blank, the sending profile's email is looked up.
                            // If one is found, replies go to that user, and the From name becomes
                            // "User Name via SHOP" while the shop address is kept. UcWords
                            // capitalises each word of the profile name.
                            if ((msg.SystemName == null) || (msg.SystemName.Trim() == ""))
                            using (ctx.Doing("cherche addr. exp."))
                            {
                                
                                KeyValuePair<string, string> uMail = ctx.SqlMap<string, string>("SELECT utilisateur, email FROM profil WHERE no_profil = {0}", Convert.ToInt64(msg.Sender)).FirstOrDefault();
                                if (uMail.Value != null & uMail.Value != "")
                                {
                                    adrSender = new System.Net.Mail.MailAddress(uMail.Value, TemplateObjet.API.FormatString.UcWords(uMail.Key));

                                    adrFrom = new System.Net.Mail.MailAddress(adrFrom.Address, LoadPack.StringFormat("{0} via {1}", TemplateObjet.API.FormatString.UcWords(uMail.Key), adrFrom.DisplayName));
                                }
                            }

                            System.Net.Mail.MailMessage msgMail = new System.Net.Mail.MailMessage();
                            // The loop runs over a copy so that refActions.Remove does not disturb
                            // it. Blank recipients are skipped but stay in refActions. Invalid
                            // ones are bounced with a false flag and removed, so the batch-level
                            // bounces below do not report them twice.
                            foreach (string recipient in refActions.ToArray())
                            {
                                string cleanRecipient = CleanRecipient(recipient);
                                if (cleanRecipient == "") continue;
                                System.Net.Mail.MailAddress adrRecipient = GetMailAddress(cleanRecipient);
                                if (adrRecipient != null) msgMail.To.Add(adrRecipient);
                                else
                                {
                                    refActions.Remove(recipient);
                                    bouncingList.Add(new UMessage.Bouncing(new UMessagePermanentException(LoadPack.StringFormat("L'adresse mail «{0}» n'est pas valide", recipient)), recipient, false));
                                }
                            }

                            // When no recipient of the batch is valid, nothing is sent and the
                            // loop moves on to the next batch.
                            if (msgMail.To.Count > 0)
                            {
                                bool HasHtmlLinkedResource = false;
                                // Subject, body and headers use the message's encoding, or UTF-8
                                // when none is set.
                                msgMail.SubjectEncoding = msg.Encoding ?? System.Text.Encoding.UTF8;
                                msgMail.BodyEncoding = msg.Encoding ?? System.Text.Encoding.UTF8;
                                msgMail.HeadersEncoding = msg.Encoding ?? System.Text.Encoding.UTF8;
                                msgMail.IsBodyHtml = msg.BigBodyIsHTML;
                                msgMail.From = adrFrom;
                                if (adrSender != null) msgMail.ReplyToList.Add(adrSender);
                                msgMail.Subject = msg.Subject;
                                // Adds a custom header carrying the product version, the licence
                                // ID and the environment's NUR value.
                                msgMail.Headers.Add("X-Sender", "Rensaren [" + LoadPack.ProductVersionToString() + "] " + ctx.Daemon.Licence.LicenceID + " // NUR " + ctx.Daemon.Environment.NUR.ToString());
                                if (msg.BigBodyIsHTML)
                                {
                                    msgMail.IsBodyHtml = true;
                                    // An HTML body with linked resources goes into a UTF-8
                                    // text/html AlternateView. Each resource gets ContentId =
                                    // att.Name, so the HTML can refer to it as cid:name.
                                    if (msg.LinkedResources.Length > 0)
                                    {
                                        AlternateView av = AlternateView.CreateAlternateViewFromString(msg.BigBody, System.Text.Encoding.UTF8, "text/html");
                                        foreach (UMessageAttachment att in msg.LinkedResources)
                                        {
                                            HasHtmlLinkedResource = true;
                                            // The file is looked for first in the "xfers"
                                            // subfolder of ZonePath, then directly in ZonePath.
                                            string fnFile = PathInside(ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "xfers", att.DataFilename);
                                            if (!File.Exists(fnFile)) fnFile = PathInside(ctx.Daemon.Config.ZonePath, att.DataFilename); //support anciens messages
                                            // The stream stays open until after SendMail, which
                                            // reads it during the send. The finally block closes
                                            // it.
                                            System.IO.Stream streamFile = File.OpenRead(fnFile);
                                            closes.Enqueue(streamFile);
                                            LinkedResource res = new LinkedResource(streamFile, att.ContentType);
                                            res.ContentId = att.Name;
                                            av.LinkedResources.Add(res);
                                        }
                                        msgMail.AlternateViews.Add(av);
                                    }
                                    else
                                        msgMail.Body = msg.BigBody;
                                }
                                else msgMail.Body = msg.BigBody;

                                // Tops the To list up to ten from the queue. Example: a batch of
                                // ten with two invalid addresses leaves eight, so up to two more
                                // are pulled, and any invalid ones among them are bounced and
                                // skipped.
                                while (q.Count > 0 && msgMail.To.Count < MaxRecipientsPerMessage)
                                {
                                    string destRcp = q.Dequeue();
                                    System.Net.Mail.MailAddress adrDest = GetMailAddress(CleanRecipient(destRcp));
                                    if (adrDest == null)
                                    {
                                        bouncingList.Add(new UMessage.Bouncing(new UMessagePermanentException(LoadPack.StringFormat("L'adresse mail «{0}» n'est pas valide", destRcp)), destRcp, false));
                                        continue;
                                    }
                                    refActions.Add(destRcp);
                                    msgMail.To.Add(adrDest);
                                }

                                if (msg.Attachements.Length > 0)
                                {
                                    foreach (UMessageAttachment att in msg.Attachements)
                                    {
                                        // Attachments use the same two-folder lookup and deferred
                                        // stream closing as linked resources.
                                        string fnFile = PathInside(ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "xfers", att.DataFilename);
                                        if (!File.Exists(fnFile)) fnFile = PathInside(ctx.Daemon.Config.ZonePath, att.DataFilename); //support anciens messages
                                        System.IO.Stream streamFile = File.OpenRead(fnFile);
                                        closes.Enqueue(streamFile);

                                        System.Net.Mail.Attachment mailAtt = new System.Net.Mail.Attachment(streamFile, att.Name, att.ContentType);

                                        msgMail.Attachments.Add(mailAtt);
                                    }
                                }
                                // The multipart/related header is added only when at least one
                                // linked resource was embedded.
                                if (HasHtmlLinkedResource) msgMail.Headers.Add("Content-Type", "multipart/related");
                                SendMail(ctx, ctx.Daemon, msgMail, cfg);
                            }
                        }
                        catch (UMessagePermanentException ex)
                        {
                            // A permanent error bounces every recipient still in the batch with a
                            // false flag.
                            bouncingList.Add(new UMessage.Bouncing(ex, refActions.ToArray(), false));
                        }
                        catch (SmtpFailedRecipientException ex)
                        {
                            // A refused recipient gets a false flag for the six listed status
                            // codes and true for every other status code.
                            switch (ex.StatusCode)
                            {
                                case SmtpStatusCode.ClientNotPermitted:
                                case SmtpStatusCode.CommandUnrecognized:
                                case SmtpStatusCode.CommandNotImplemented:
                                case SmtpStatusCode.CommandParameterNotImplemented:
                                case SmtpStatusCode.MailboxUnavailable:
                                case SmtpStatusCode.MailboxNameNotAllowed:
                                    bouncingList.Add(new UMessage.Bouncing(ex, refActions.ToArray(), false));
                                    break;
                                default:
                                    bouncingList.Add(new UMessage.Bouncing(ex, refActions.ToArray(), true));
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other failure, including a missing gateway, a missing shop
                            // address or a timeout, bounces the whole batch with a true flag.
                            bouncingList.Add(new UMessage.Bouncing(ex, refActions.ToArray(), true));
                        }
                    }
                    finally
                    {
                        // Errors while closing streams are ignored, so they cannot hide the
                        // outcome of the send.
                        try
                        {
                            while (closes.Count > 0) closes.Dequeue().Close();
                        }
                        catch { }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Uploads attachments and linked resources to the FTP URL given as each recipient. Match
    /// accepts the listed ftp, ftps, pftp and sftp style schemes.
    /// </summary>
    internal class UMessageFTP : UMessageProcessor
    {
        public override string ID => "ftp";
        public override Supports Supporting => Supports.ONETOONE | Supports.SHARED;
        public override string SchemeName => LoadPack.Translate("FTP");
        public override bool Match(string recipient)
        {
            return (recipient.StartsWith("ftp://") ||
              recipient.StartsWith("pftp://") ||
              recipient.StartsWith("pftps://") ||
              recipient.StartsWith("ftps://") ||
              recipient.StartsWith("sftp://") ||
              recipient.StartsWith("sftps://")
              );
        }
        private static string PathInside(string baseFolder, string name)
        {
            string root = Path.GetFullPath(baseFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(root, name));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException(LoadPack.StringFormat("Le fichier {0} est hors du dossier {1}", name, root));
            return full;
        }

        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList)
        {
            foreach (string recv in recipients)
            {
                try
                {
                    // Turns backslashes into slashes and adds a trailing slash, so the URL names a
                    // directory.
                    string dest = recv.Replace("\\", "/");
                    if (!dest.EndsWith("/")) dest += "/";
                    VNWURL url = VNWURL.FromString(dest);
                    using (TemplateObjet.ProgressTraitment.DoLogToken step = ctx.Doing("Envoi FTP sur {0}", url.ToSecureString()))
                    {
                        step.SetProgress("login");
                        // The client uses the daemon's proxy setting, and its upload progress
                        // events update the step's percentage.
                        FtpClient ftp = new FtpClient(ctx.Daemon.Config.Proxy);
                        ftp.UploadProgress += delegate (FtpClient client, FtpClient.UploadProgressEventArgs args)
                        {
                            step.SetProgress("({0}%)", args.PercentProgress);
                        };
                        ftp.URL = url;
                        try
                        {
                            ftp.Login(ctx.ProgressTraitment);
                            step.SetProgress("uploading");
                            foreach (UMessageAttachment att in msg.Attachements)
                            {
                                string remotePath = att.Name;
                                // Cancellation is checked before each file, so a cancelled run
                                // stops between uploads.
                                ctx.ProgressTraitment.CancelCheck();
                                using (ctx.LogDoing("Envoi FTP {1} sur {0} pour {2}", url.ToSecureString(), att.Name, msg.SenderName))
                                {
                                    try
                                    {
                                        // Any existing remote file with that name is deleted
                                        // first. Errors are ignored, for example when the file
                                        // does not exist yet.
                                        ftp.DeleteRemoteFile(ctx.ProgressTraitment, remotePath);
                                    }
                                    catch { }
                                    ftp.Upload(ctx.ProgressTraitment, PathInside(ctx.Daemon.Config.ZonePath, att.DataFilename), remotePath);
                                }
                            }
                            foreach (UMessageAttachment att in msg.LinkedResources)
                            {
                                string remotePath = att.Name;
                                ctx.ProgressTraitment.CancelCheck();
                                using (ctx.LogDoing("Envoi FTP {1} sur {0} pour {2}", url.ToSecureString(), att.Name, msg.SenderName))
                                {
                                    try
                                    {
                                        ftp.DeleteRemoteFile(ctx.ProgressTraitment, remotePath);
                                    }
                                    catch { }
                                    ftp.Upload(ctx.ProgressTraitment, PathInside(ctx.Daemon.Config.ZonePath, att.DataFilename), remotePath);
                                }
                            }
                        }
                        finally
                        {
                            // The connection is closed whether the login or the uploads succeed or
                            // fail.
                            ftp.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every FTP failure bounces the recipient with a true flag. Files uploaded
                    // before the failure remain on the server.
                    bouncingList.Add(new UMessage.Bouncing(ex, recv, true));
                }
            }
        }

    }
    /// <summary>
    /// Thrown for errors that the mail processor bounces with a false flag for the whole current
    /// batch.
    /// </summary>
    public class UMessagePermanentException : Exception
    {
        public UMessagePermanentException(string msg) : base(msg) { }
    }
    /// <summary>
    /// Base for the transports: each subclass implements Process, which handles its recipients and
    /// records failures in bouncingList instead of throwing them.
    /// </summary>
    public abstract class UMessageProcessor : UMessageHandler
    {
        protected UMessageProcessor() { }
    
        public abstract void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList);

        
    }
}
