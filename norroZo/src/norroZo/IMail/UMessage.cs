using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using TemplateObjet;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using RepCommon;
using RepGestionBase.Utilitaire.IMessage;
using System.Text.RegularExpressions;
using NetworkLayer.Utilitaires;
using RepGestionBase;
using System.Data.Common;
using System.Web;
using LoadResources;
using RepGestionSQL;
using PlugIns;

namespace norroZo.IMail
{
    /// <summary>
    /// Classe permettant l'envoi d'un message par divers moyen dans le logiciel.
    /// Un message dispose d'un profil d'envoi par défaut. Ce profil peut être modifié par l'usage de balises adéquate au sein du contenu
    /// </summary>
    public class UMessage : RepQueuedWork
    {
        #region Classes
        /// <summary>
        /// Classe contenant les informations d'un système d'envoi
        /// </summary>
        public class Bouncing
        {
            /// <summary>
            /// Valeur définissant si le message peut être ré-envoyé
            /// </summary>
            public bool Retry;
            /// <summary>
            /// Adresses concernées par l'erreur
            /// </summary>
            public string[] Address = new string[0];
            /// <summary>
            /// Message d'erreur
            /// </summary>
            public string Error = "";

            /// <summary>
            /// Constructeur spécifique permettant de créer un message de retour d'erreur
            /// </summary>
            /// <param name="ex">Message d'erreur</param>
            /// <param name="recipients">Liste des adresses concernées</param>
            /// <param name="retry">Définit si le message est envoyé à nouveau</param>
            public Bouncing(Exception ex, string[] recipients, bool retry)
            {
                Address = recipients;
                Error = ex.Message;
                Retry = retry;
            }

            /// <summary>
            /// Constructeur spécifique permettant de créer un message de retour d'erreur
            /// </summary>
            /// <param name="ex">Message d'erreur</param>
            /// <param name="recipient">Adresses concernées</param>
            /// <param name="retry">Définit si le message est envoyé à nouveau</param>
            public Bouncing(Exception ex, string recipient, bool retry)
                : this(ex, new string[] { recipient }, retry)
            { }
        }

        /// <summary>
        /// Structure définissant le contenu d'une balise remplacée avant envoi
        /// </summary>
        public class Balise
        {
            /// <summary>
            /// Libellé de la balise
            /// </summary>
            public readonly string Name;
            /// <summary>
            /// Valeur de remplacement de la balise avant envoi
            /// </summary>
            public readonly string Value;

            /// <summary>
            /// Constructeur de la classe
            /// </summary>
            /// <param name="name"></param>
            /// <param name="value"></param>
            public Balise(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }
        }

        /// <summary>
        /// Descripteur de balise remplacé par la classe de message à l'envoi
        /// </summary>
        public class BaliseGetValueEventArgs
        {
            /// <summary>
            /// Libellé de la balise
            /// </summary>
            public readonly string BaliseName;
            /// <summary>
            /// Valeur de remplacement
            /// </summary>
            public string Value;

            /// <summary>
            /// Constructeur de la classe
            /// </summary>
            /// <param name="baliseName"></param>
            internal BaliseGetValueEventArgs(string baliseName)
            {
                this.BaliseName = baliseName;
            }
        }

        /// <summary>
        /// Définit le comportement à avoir lorsqu'une balise doit être remplacée avant envoi
        /// </summary>
        /// <param name="balise"></param>
        public delegate void BaliseGetValueEventHandler(BaliseGetValueEventArgs balise);
        #endregion
        #region Variables membres
        /// <summary>
        /// Propriétés du message
        /// </summary>
        private UMessageModele _MsgBaseElements = new UMessageModele();
        /// <summary>
        /// Pièces jointes du message
        /// </summary>
        List<UMessageAttachment> _Attachments = new List<UMessageAttachment>();
        /// <summary>
        /// Données liées au message
        /// </summary>
        List<UMessageAttachment> _LinkedResources = new List<UMessageAttachment>();
        /// <summary>
        /// Libellé affiché de l'expéditeur
        /// </summary>
        private string _SystemName = null;
        /// <summary>
        /// Expéditeur du message
        /// </summary>
        private string _Sender = null;
        /// <summary>
        /// Libellé de l'expéditeur s'il n'est pas base
        /// </summary>
        private string _SenderName = null;


        /// <summary>
        /// Nombre de message d'erreur envoyé en retour
        /// </summary>
        private Int32 _BouncingNo = 0;

        // Nombre de nouvelles tentatives d'envoi après une erreur temporaire
        const int MaxRetryNo = 6;
        /// <summary>
        /// Répertoire cible en cas d'envoi en directory (répertoire)
        /// </summary>
        private string _TargetDirectory = null;
        /// <summary>
        /// Codage du texte en texte brut
        /// </summary>
        private string _EncodingText = null;
        #endregion
        #region Fonction Statics
        /// <summary>
        /// Les gestionnaires d'envoi de norroZo (fichier, mail, FTP, messagerie interne) sont enregistrés au premier usage.
        /// </summary>
        static UMessage()
        {
            RegisterProcessingHandler(new UMessageFILE());
            RegisterProcessingHandler(new UMessageMAIL());
            RegisterProcessingHandler(new UMessageFTP());
            RegisterProcessingHandler(new UMessageIMSG());
        }
        /// <summary>
        /// Enregistre un gestionnaire d'envoi de message
        /// </summary>
        /// <param name="msgProcess">Gestionnaire à prendre en compte</param>
        /// <param name="force">Force l'enregistrement du plugin même si celui-ci n'est pas marqué comme service</param>
        public static bool RegisterProcessingHandler(UMessageProcessor msgProcess, bool force = false)
        {
            return UMessageModele.RegisterScheme(msgProcess, force);
        }
        #endregion

        private string GetProcessDefaultScheme()
        {
            string pro = "imsg";
            foreach (string scheme in _MsgBaseElements.GetSchemes())
                if (scheme != "imsg")
                {
                    pro = scheme;
                    break;
                }
            return pro;
        }

        /// <summary>
        /// Override permettant de s'assurer qu'un maximum de 2 messages formattés en FTP soient traités à la fois
        /// </summary>
        public override int MaxProcessOfThisType
        {
            get
            {
                if (GetProcessDefaultScheme() == "ftp")
                    return 2;
                else
                    return 1;
            }
        }
        /// <summary>
        /// Override permettant de stocker le protocole d'envoi de base du message
        /// </summary>
        public override string ProcessType
        {
            get { return base.ProcessType + "+" + GetProcessDefaultScheme(); }
        }

        /// <summary>
        /// Point d'entrée de l'url FTP des messages spécifique à un message en cours
        /// </summary>
        public NetworkLayer.Utilitaires.VNWURL FTP_URL
        {
            get;
            set;
        }

        #region Propriétés d'encodage depuis des types primitifs en XML
        /// <summary>
        /// Adresse du répertoire où les messages doivent être stockés
        /// </summary>
        [XmlElement("TargetDirectory")]
        public string TargetDirectory
        {
            get { return _TargetDirectory; }
            set { _TargetDirectory = value; }
        }
        /// <summary>
        /// Liste des destinataires pour accès XML
        /// </summary>
        [XmlElement("recipients")]
        public string[] Recipients
        {
            get { return _MsgBaseElements.Recipients; }
            set { _MsgBaseElements.Recipients = value; }
        }
        /// <summary>
        /// Valeur stockant le nombre de tentative d'envoi la message
        /// </summary>
        [XmlElement("bounce")]
        public int BouncingNo
        {
            get { return _BouncingNo;}
            set { _BouncingNo = value;}
        }
        /// <summary>
        /// Nom du système depuis lequel le message doit être envoyé s'il est différent du profil de l'utilisateur
        /// </summary>
        [XmlElement("system-from")]
        public string SystemName
        {
            get { return _SystemName; }
            set { _SystemName = value; }
        }
        /// <summary>
        /// Valeur stockant le profil de l'expéditeur du message
        /// </summary>
        [XmlElement("sender-profil")]
        public string Sender
        {
            get { return _Sender; }
            set { _Sender = value; }
        }
        /// <summary>
        /// Valeur stockant le nom d'affichage de l'expéditeur
        /// </summary>
        [XmlElement("sender-name")]
        public string SenderName
        {
            get { return _SenderName; }
            set { _SenderName = value; }
        }
        /// <summary>
        /// Représente le sujet du message pour accès XML
        /// </summary>
        [XmlElement("msg-subject")]
        public string Subject
        {
            get { return _MsgBaseElements.Subject; }
            set { _MsgBaseElements.Subject = value; }
        }
        /// <summary>
        /// Représente le texte court du message pour accès XML
        /// </summary>
        [XmlElement("msg-body-small")]
        public string SmallBody
        {
            get { return _MsgBaseElements.SmallBody;}
            set { _MsgBaseElements.SmallBody = value; }
        }
        /// <summary>
        /// Représente le texte long du message pour accès XML
        /// </summary>
        [XmlElement("msg-body")]
        public string BigBody
        {
            get { return _MsgBaseElements.BigBody; }
            set { _MsgBaseElements.BigBody = value;}
        }
        /// <summary>
        /// Représente l'encodage du texte pour accès XML
        /// </summary>
        [XmlElement("content-encoding"), DefaultValueAttribute(null)]
        public string EncodingText
        {
            get { return _EncodingText; }
            set {
                if (value == null)
                {
                    _MsgBaseElements.Encoding = null;
                    _EncodingText = null;
                }
                else if (value == System.Text.Encoding.UTF8.ToString())
                {
                    _EncodingText = value;
                    _MsgBaseElements.Encoding = System.Text.Encoding.UTF8;
                }
                else if (value == System.Text.Encoding.ASCII.ToString())
                {
                    _EncodingText = value;
                    _MsgBaseElements.Encoding = System.Text.Encoding.ASCII;
                }
                else if (value == System.Text.Encoding.UTF7.ToString())
                {
                    _EncodingText = value;
                    _MsgBaseElements.Encoding = System.Text.Encoding.UTF7;
                }
                else if (value == System.Text.Encoding.UTF32.ToString())
                {
                    _EncodingText = value;
                    _MsgBaseElements.Encoding = System.Text.Encoding.UTF32;
                }
                else if (value == System.Text.Encoding.Unicode.ToString())
                {
                    _EncodingText = value;
                    _MsgBaseElements.Encoding = System.Text.Encoding.Unicode;
                }
                else
                {
                    _MsgBaseElements.Encoding = null;
                    _EncodingText = null;
                }
            }
        }
        /// <summary>
        /// Représente l'encodage du texte pour la classe message
        /// </summary>
        [XmlIgnore]
        public Encoding Encoding
        {
            get { return _MsgBaseElements.Encoding; }
            set
            {
                if (value != null)
                    _EncodingText = value.ToString();
                else
                    _EncodingText = null;
                _MsgBaseElements.Encoding = value;
            }
        }
        /// <summary>
        /// Représente le format du grand texte du message (HTML ou non)
        /// </summary>
        [XmlElement("bigbody-html"), DefaultValue(true)]
        public bool BigBodyIsHTML
        {
            get { return _MsgBaseElements.BigBodyIsHTML; }
            set { _MsgBaseElements.BigBodyIsHTML = value; }
        }
        /// <summary>
        /// Valeur stockant la priorité du message
        /// </summary>
        [XmlElement("msg-priority")]
        public IMailPriorities Priority
        {
            get { return _MsgBaseElements.Priority; }
            set { _MsgBaseElements.Priority = value; }
        }
        /// <summary>
        /// Valeur stockant la nature publicitaire du message
        /// </summary>
        [XmlElement("msg-adv")]
        public bool Advertising
        {
            get { return _MsgBaseElements.Advertising; }
            set { _MsgBaseElements.Advertising = value; }
        }
        /// <summary>
        /// Représente les pièces jointes ajoutées au message pour accès XML
        /// </summary>
        [XmlElement("attachments")]
        public UMessageAttachment[] Attachements
        {
            get { return this._Attachments.ToArray(); }
            set {
                this._Attachments = new List<UMessageAttachment>();
                if (value != null)
                    this._Attachments.AddRange(value);
            }
        }
        /// <summary>
        /// Représente les datas liées au message pour accès XML
        /// </summary>
        [XmlElement("linkedresources")]
        public UMessageAttachment[] LinkedResources
        {
            get { return this._LinkedResources.ToArray(); }
            set {
                this._LinkedResources = new List<UMessageAttachment>();
                if (value != null)
                    this._LinkedResources.AddRange(value);
            }
        }
        #endregion

        #region Ajout de destinataires, pièces jointes et datas liées
        /// <summary>
        /// Ajoute des destinataires au message
        /// </summary>
        /// <param name="recipients">Destinataires à ajouter</param>
        public void AddRecipients(string[] recipients)
        {
            _MsgBaseElements.AddRecipients(recipients);
        }
        /// <summary>
        /// Ajoute des destinataires au message
        /// </summary>
        /// <param name="recipients">Destinataires à ajouter</param>
        public void AddRecipients(string recipients)
        {
            _MsgBaseElements.AddRecipients(recipients);
        }
        /// <summary>
        /// Ajoute un destinataire au message
        /// </summary>
        /// <param name="recipient">Destinataire à ajouter</param>
        public void AddRecipient(string recipient)
        {
            _MsgBaseElements.AddRecipient(recipient);
        }
        /// <summary>
        /// Extrait les destinataires d'un schéma particulier (Sous Rensaren le schéma interne est 'imsg')
        /// </summary>
        /// <param name="ctx">Contexte de traitement des destinataires</param>
        /// <param name="scheme">schéma de l'adresse à extraire</param>
        /// <returns></returns>
        public string[] ExtractRecipientsWithScheme(RepGestionBase.ContexteMetier ctx, string scheme)
        {
            List<string> l = new List<string>();

            foreach(string s in _MsgBaseElements.Recipients)
                if (s != null && s.Trim() != "")
                    if (UMessageModele.GetScheme(s) == scheme)
                        l.Add(s);

            return l.ToArray();
        }
        /// <summary>
        /// Suppression des destinataires d'un schéma particulier
        /// </summary>
        /// <param name="scheme">schéma à supprimer</param>
        /// <returns>Retourne vrai si au moins un destinataire du schéma a été supprimé, faux sinon</returns>
        public bool RemoveRecipientsWithScheme(string scheme)
        {
            List<string> l = new List<string>();
            string[] precipients = _MsgBaseElements.Recipients;

            foreach (string s in precipients)
                if (UMessageModele.GetScheme(s) != scheme)
                    l.Add(s);

            _MsgBaseElements.Recipients = l.ToArray();

            return l.Count != precipients.Length;
        }
        /// <summary>
        /// Supprimes un destinataire sur une valeur exacte
        /// </summary>
        /// <param name="recipientToRemove">Destinataire à supprimer</param>
        /// <returns>Vrai si la destinataire a été supprimé, faux sinon</returns>
        public bool RemoveRecipient(string recipientToRemove)
        {
            List<string> l = new List<string>();
            string[] precipients = _MsgBaseElements.Recipients;

            foreach (string s in precipients)
                if (s != recipientToRemove)
                    l.Add(s);

            _MsgBaseElements.Recipients = l.ToArray();

            return l.Count != precipients.Length;
        }
        /// <summary>
        /// Ajoute une pièce jointe au message
        /// </summary>
        /// <param name="attachment">Pièce jointe ajoutée</param>
        /// <param name="extension">Extension à ajouter à la pièce jointe au nom de fichier (sera ignorée si autoname est faux)</param>
        /// <param name="zipMethod">Valeur définissant si la pièce jointe est compressée</param>
        /// <param name="balises">Balises à remplacer dans le nom de la pièce jointe</param>
        public void AddAttachment(UMessageAttachment attachment, string extension = "", UMessageAttachmentZipMethod zipMethod = UMessageAttachmentZipMethod.UNSPECIFIED, Balise[] balises = null)
        {
            if (zipMethod == UMessageAttachmentZipMethod.UNSPECIFIED)
                zipMethod = _MsgBaseElements.ZipAttachement ? UMessageAttachmentZipMethod.FORCE_ZIP : UMessageAttachmentZipMethod.NO_ZIP;

            if (attachment != null)
            {
                // Auto naming si possible
                if (attachment.AutoName && _MsgBaseElements.AttachmentName != null && _MsgBaseElements.AttachmentName != "")
                {
                    attachment.Name = _MsgBaseElements.AttachmentName;
                    if (extension != "")
                    {
                        if (!attachment.Name.EndsWith(extension)) //Auto ajout de l'extension si nécessaire dans le cas de l'auto nom'
                            attachment.Name += extension;
                    }
                    attachment.ContentType = attachment.AutodetectContentType();
                }
                else
                {
                    if (extension != "")
                    {
                        if (!attachment.Name.EndsWith(extension)) //Auto ajout de l'extension si nécessaire'
                            attachment.Name += extension;
                        attachment.ContentType = attachment.AutodetectContentType();
                    }
                }

                //Traitement des balises dans le nom
                if (balises != null)
                    foreach (Balise b in balises)
                        attachment.Name = attachment.Name.Replace("{" + b.Name + "}", b.Value);

                // Force NOZIP si le fichier ne peut pas être zippé
                if (!attachment.IsZippable)
                    zipMethod = UMessageAttachmentZipMethod.NO_ZIP;

                if (zipMethod == UMessageAttachmentZipMethod.FORCE_ZIP)
                {
                    string fZip = System.IO.Path.GetTempFileName();
                    try
                    {
                        using (Stream zipfile = System.IO.File.Open(fZip, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
                        {
                            using (ZipSecurizedArchive zipArch = new ZipSecurizedArchive(zipfile))
                            {
                                zipArch.Password = null;
                                zipArch.AddFile(attachment.DataFilename, attachment.Name);
                            }
                        }
                        _Attachments.Add(UMessageAttachment.CreateFromFile(fZip, attachment.Name + ".zip", "application/zip", true));
                    }
                    finally
                    {
                        // attachment à zippé est désormais obsolette si elle a été nettoyée
                        if (attachment.DeleteAfterSent)
                            System.IO.File.Delete(attachment.DataFilename);
                    }
                }
                else
                    _Attachments.Add(attachment);
            }
        }
        /// <summary>
        /// Ajoute une data liée au message
        /// </summary>
        /// <param name="attachment">Pièce jointe ajoutée</param>
        /// <param name="extension">Extension à ajouter à la pièce jointe au nom de fichier (sera ignorée si autoname est faux)</param>
        /// <param name="zipMethod">Valeur définissant si la pièce jointe est compressée</param>
        /// <param name="balises">Balises à remplacer dans le nom de la pièce jointe</param>
        public void AddLinkedResource(UMessageAttachment attachment, string extension = "", UMessageAttachmentZipMethod zipMethod = UMessageAttachmentZipMethod.UNSPECIFIED, Balise[] balises = null)
        {
            if (zipMethod == UMessageAttachmentZipMethod.UNSPECIFIED)
                zipMethod = _MsgBaseElements.ZipAttachement ? UMessageAttachmentZipMethod.FORCE_ZIP : UMessageAttachmentZipMethod.NO_ZIP;

            if (attachment != null)
            {
                // Auto naming si possible
                if (attachment.AutoName && _MsgBaseElements.AttachmentName != null && _MsgBaseElements.AttachmentName != "")
                {
                    attachment.Name = _MsgBaseElements.AttachmentName;
                    if (extension != "")
                    {
                        if (!attachment.Name.EndsWith(extension)) //Auto ajout de l'extension si nécessaire dans le cas de l'auto nom'
                            attachment.Name += extension;
                    }
                    attachment.ContentType = attachment.AutodetectContentType();
                }
                else
                {
                    if (extension != "")
                    {
                        if (!attachment.Name.EndsWith(extension)) //Auto ajout de l'extension si nécessaire'
                            attachment.Name += extension;
                        attachment.ContentType = attachment.AutodetectContentType();
                    }
                }

                //Traitement des balises dans le nom
                if (balises != null)
                    foreach (Balise b in balises)
                        attachment.Name = attachment.Name.Replace("{" + b.Name + "}", b.Value);

                // Force NOZIP si le fichier ne peut pas être zippé
                if (!attachment.IsZippable)
                    zipMethod = UMessageAttachmentZipMethod.NO_ZIP;

                if (zipMethod == UMessageAttachmentZipMethod.FORCE_ZIP)
                {
                    string fZip = System.IO.Path.GetTempFileName();
                    try
                    {
                        using (Stream zipfile = System.IO.File.Open(fZip, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
                        {
                            using (ZipSecurizedArchive zipArch = new ZipSecurizedArchive(zipfile))
                            {
                                zipArch.Password = null;
                                zipArch.AddFile(attachment.DataFilename, attachment.Name);
                            }
                        }
                        _LinkedResources.Add(UMessageAttachment.CreateFromFile(fZip, attachment.Name + ".zip", "application/zip", true));
                    }
                    finally
                    {
                        // attachment à zippé est désormais obsolette si elle a été nettoyée
                        if (attachment.DeleteAfterSent)
                            System.IO.File.Delete(attachment.DataFilename);
                    }
                }
                else
                    _LinkedResources.Add(attachment);
            }
        }
        #endregion

        private UMessage _PrepareSending(RepGestionBase.ContexteMetier ctx, string systemName)
        {
            if (_MsgBaseElements.Recipients.Length == 0)
                throw new Exception(LoadPack.Translate("Aucun destinataire n'a été précisé"));

            UMessage msgSend = (UMessage)UMessage.LoadFromXML(this.ToXml());
            msgSend.Encoding = this.Encoding;

            // Résolution des destinataires
            msgSend.Recipients = MetierMsg.ParseListeDiffusion(ctx, String.Join(";", msgSend.Recipients)).Split(new char[] { ';' });

            // Résolution des balises dans le sujet et dans le corps du message
            msgSend.Subject = ResolveBalises(ctx, Subject);
            msgSend.SmallBody = ResolveBalises(ctx, SmallBody);
            msgSend.BigBody = ResolveBalises(ctx, BigBody);

            // Résolution des balises dans la liste des pièces jointes
            msgSend._Attachments.Clear();
            msgSend._LinkedResources.Clear();

            foreach (UMessageAttachment __ua in this._Attachments)
            {
                UMessageAttachment __vua = __ua.Clone();
                __vua.Name = ResolveBalises(ctx, __vua.Name);

                // Implémentation de la solution légère de réplication des PJ (relay temporaire avant réplication).
                __vua.DataFilename = "spool/umessage/" + Guid.NewGuid().ToString();
                ctx.SendFilesToReplicateur(__ua.DataFilename, __vua.DataFilename);

                msgSend.AddAttachment(__vua, "", UMessageAttachmentZipMethod.NO_ZIP);

                if (__vua.DeleteAfterSent)
                    System.IO.File.Delete(__ua.DataFilename);
            }
            foreach(UMessageAttachment __ua in this._LinkedResources)
            {
                UMessageAttachment __vua = __ua.Clone();
                __vua.Name = ResolveBalises(ctx, __vua.Name);

                // Implémentation de la solution légère de réplication des LR (relay temporaire avant réplication).
                __vua.DataFilename = "spool/umessage/" + Guid.NewGuid().ToString();
                ctx.SendFilesToReplicateur(__ua.DataFilename, __vua.DataFilename);

                msgSend.AddLinkedResource(__vua, "", UMessageAttachmentZipMethod.NO_ZIP);

                if(__vua.DeleteAfterSent)
                    System.IO.File.Delete(__ua.DataFilename);
            }

            if (systemName != null && systemName != "")
            {
                if (systemName.ToLower() == "{{mag}}") //Valeur spéciale 'système magasin'
                {
                    SQLDirectReader sqlRead = new SQLDirectReader(ctx.Pool, string.Format("SELECT nom, mail1 FROM magasin WHERE no_magasin = {0}", ctx.RepNoMagasin));
                    sqlRead.OnData((SQLDirectReader r, SQLReaderResult result) =>
                    {
                        while (result.DataReader.Read())
                        {
                            string nom = result.DataReader.GetString(0).ToUpper();
                            string mail = result.DataReader.GetString(1).ToLower();
                            systemName = nom;
                            if (mail != null && mail != "")
                                systemName += " <" + mail + ">";
                        }
                    });
                    sqlRead.Execute(ctx.ProgressTraitment);
                }

                // Expéditeur défini directement
                msgSend._SystemName = systemName;
                msgSend._SenderName = systemName;
            }
            else
            {
                // Expéditeur défini sur le profil d'envoi
                msgSend._Sender = ctx.UserParams.No_Profil;
                msgSend._SenderName = ctx.UserParams.Username;
            }

            return msgSend;
        }

        /// <summary>
        /// Evenement levé lorsqu'une balise doit être remplacée
        /// </summary>
        public event BaliseGetValueEventHandler BaliseGetValue;
        /// <summary>
        /// Effectue la résolution des balises d'un corps de message avant sont envoi
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private string ResolveBalises(ContexteMetier ctx, string text)
        {
            StringBuilder builder = new StringBuilder(text);

            Regex reg = new Regex(@"\{(?<balise>[a-zA-Z0-9_-]+)\}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            foreach(Match m in reg.Matches(text))
            {
                BaliseGetValueEventArgs ev = new BaliseGetValueEventArgs(m.Groups["balise"].Value.ToLower().Trim());
                // Ne pas écraser une valeur de balise déjà renseignée
                if (ev.Value == null)
                {
                    DateTime __now = DateTime.Now;

                    switch (ev.BaliseName)
                    {
                        // Méthode de balises de type date
                        case "y":
                            ev.Value = __now.Year.ToString();
                            break;
                        case "m":
                            ev.Value = String.Format("{0:00}", __now.Month);
                            break;
                        case "d":
                            ev.Value = String.Format("{0:00}", __now.Day);
                            break;
                        case "j":
                            ev.Value = String.Format("{0:00}", (int)__now.DayOfWeek);
                            break;
                        case "h":
                            ev.Value = String.Format("{0:00}", __now.Hour);
                            break;
                        case "i":
                            ev.Value = String.Format("{0:00}", __now.Minute);
                            break;
                        case "s":
                            ev.Value = String.Format("{0:00}", __now.Second);
                            break;

                        case "y2":
                            ev.Value = __now.Year.ToString().Substring(2);
                            break;
                        case "ja":
                            ev.Value = String.Format("{0:000}", __now.DayOfYear);
                            break;
                        case "licence":
                            ev.Value = ctx.UserParams.Licence.LicenceID;
                            break;
                        case "licence-name":
                            ev.Value = ctx.UserParams.Licence.Name;
                            break;

                        // Autres balises
                        default:
                            if (BaliseGetValue != null)
                                BaliseGetValue(ev);
                            break;
                    }
                }
                if (ev.Value != null)
                    builder.Replace("{" + m.Groups["balise"].Value + "}", ev.Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converti un texte HTML en texte brut
        /// </summary>
        /// <param name="message">Message HTML</param>
        /// <returns>Message au format texte brut</returns>
        public static string ConvertHtmlMsg(string message)
        {
            Regex reg = new Regex(@"(\<[^\>]+\>)", RegexOptions.Compiled);
            message = reg.Replace(message, delegate(Match match)
            {
                return "";
            });

            return HttpUtility.HtmlDecode(message);
        }
        /// <summary>
        /// Envoi le message avec les propriétés spécifiées
        /// </summary>
        /// <param name="ctx">Contexte de travail en cours (si le contexte est distant, l'envoi se fera de manière asynchrone)</param>
        /// <param name="systemName">Adresse d'expéditeur à utiliser dans les relays. (Si null l'adresse du no_profil de l'utilisateur courant est utilisé) Marque spéciale {{mag}} pour utiliser le mail magasin de la table</param>
        public void Send(ContexteMetier ctx, string systemName = null)
        {
            if (ctx is RepGestionBase.ContexteReplicateur)
                SendNow(ctx as ContexteReplicateur, systemName);
            else
                ctx.EnqueueWork(_PrepareSending(ctx, systemName));
        }

        /// <summary>
        /// Converti une liste d'incident bouncing en exception
        /// </summary>
        /// <param name="bouncingList">Liste des messages d'erreur</param>
        /// <returns>Exception equivalente</returns>
        public static Exception ConvertBouncesToException(IEnumerable<Bouncing> bouncingList)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(LoadPack.Translate("Une erreur s'est produite lors de l'envoi des données. Elles n'ont pas pu être intégralement être délivrées. "));
            foreach (Bouncing bounce in bouncingList)
            {
                StringBuilder sAddresses = new StringBuilder();
                foreach (string sAddress in bounce.Address)
                {
                    if (sAddresses.Length > 0)
                        sAddresses.Append(", ");

                    sAddresses.Append(sAddress);
                }

                builder.Append("@");
                builder.Append(sAddresses.ToString());
                builder.Append(" : ");
                builder.Append(bounce.Error);
                builder.Append(" ; ");
            }

            return new Exception(builder.ToString());
        }
        /// <summary>
        /// Envoi le message avec les propriétés spécifiées en mode réplicateur
        /// </summary>
        /// <param name="ctx">Contexte de travail en cours</param>
        /// <param name="systemName">Adresse d'expéditeur à utiliser dans les relays. (Si null l'adresse du no_profil de l'utilisateur courant est utilisé) Marque spéciale {{mag}} pour utiliser le mail magasin de la table</param>
        /// <param name="cleanupOnSuccess">Valeur définissant s'il faut supprimer le message après envoi avec succès</param>
        /// <param name="cleanupOnError">Valeur définissant s'il faut supprimer le message après envoi avec erreur</param>
        /// <returns>Envoi le message avec les propriétés spécifiées</returns>
        public Bouncing[] ProceedToSend(ContexteReplicateur ctx, string systemName = null, bool cleanupOnSuccess = true, bool cleanupOnError = true)
        {
            return _PrepareSending(ctx, systemName)._ProceedToSend(ctx, cleanupOnSuccess, cleanupOnError);
        }
        /// <summary>
        /// Envoi le message avec les propriétés spécifiées en mode réplicateur
        /// </summary>
        /// <param name="ctx">Contexte de travail en cours</param>
        /// <param name="systemName">Adresse d'expéditeur à utiliser dans les relays. (Si null l'adresse du no_profil de l'utilisateur courant est utilisé)</param>
        /// <param name="cleanupOnSuccess">Valeur définissant s'il faut supprimer le message après envoi avec succès</param>
        /// <param name="cleanupOnError">Valeur définissant s'il faut supprimer le message après envoi avec erreur</param>
        public void SendNow(ContexteReplicateur ctx, string systemName = null, bool cleanupOnSuccess = true, bool cleanupOnError = true)
        {
            Bouncing[] bounces = ProceedToSend(ctx, systemName, cleanupOnSuccess, cleanupOnError);

            if(bounces != null && bounces.Length > 0)
            {
                throw ConvertBouncesToException(bounces);
            }
        }

        /// <summary>
        /// Méthode appelée avant la mise en queue d'un workitem pour permettre au processus de faire des opération préparatoire à la queue (Ex: mise en pièce jointe de fichiers, simplification des valeurs queuées)
        /// </summary>
        /// <param name="traitment">Contexte de traitement du daemon de pièce jointes</param>
        /// <param name="sqlConnection">Accès à la connection sql du daemon</param>
        /// <param name="daemon">Daemon appelant</param>
        /// <returns></returns>
        public override bool OnEnqueue(TemplateObjet.ProgressTraitment traitment, DbConnection sqlConnection, NetworkLayer.Comm.TALDABEXDaemon daemon)
        {
            ReplicationDaemon d = daemon as ReplicationDaemon;

            HashSet<string> schemes = _MsgBaseElements.GetSchemes();

            string tmpProcessScheme = "imsg";
            if (schemes.Contains(tmpProcessScheme))
            {
                UMessageProcessor c_iMsgProcessor = UMessageModele.GetSchemeHandler(tmpProcessScheme) as UMessageProcessor;
                if(c_iMsgProcessor != null)
                {
                    using (traitment.Doing("Envoi par {0}", tmpProcessScheme))
                    {
                        List<UMessage.Bouncing> bounces = new List<UMessage.Bouncing>();
                        using (ContexteReplicateur tmpContext = new ContexteReplicateur(traitment, d.CreateEnvironment(), sqlConnection))
                        {
                            c_iMsgProcessor.Process(tmpContext,
                                this,
                                ExtractRecipientsWithScheme(tmpContext, tmpProcessScheme),
                                bounces);
                        }

                        if (bounces.Count > 0)
                            throw UMessage.ConvertBouncesToException(bounces);
                    }
                }
                else
                    throw new NotSupportedException(LoadResources.LoadPack.StringFormat("Le système d'envoi de message ne sait pas gérer les adresses de type imsg"));

                if (schemes.Count == 1)
                {
                    this.Cleanup(d); // Le message ne contient qu'une destination, traité en local, il est donc nécessaire de le supprimer. Pas besoin de le queuer dans le daemon
                    return false;
                }
                this.RemoveRecipientsWithScheme(tmpProcessScheme);
            }

            return base.OnEnqueue(traitment, sqlConnection, daemon);
        }

        /// <summary>
        /// Retourne le texte de titre associé à ce workitem
        /// </summary>
        /// <returns></returns>
        public override string GetWorkTitle()
        {
            return ToString();
        }
        /// <summary>
        /// Méthode retournant la valeur string du message
        /// </summary>
        /// <returns>Valeur retournée</returns>
        public override string ToString()
        {
            return LoadResources.LoadPack.StringFormat("Message unifié '{0}'", Subject);
        }

        /// <summary>
        /// Avertit l'expéditeur (ou les profils d'alerte système) que l'envoi n'a pas pu être effectué immédiatement
        /// </summary>
        /// <param name="ctx">Contexte de travail en cours</param>
        /// <param name="bouncingList">Liste des erreurs temporaires d'envoi</param>
        private void _SendBounceNotice(ContexteReplicateur ctx, IEnumerable<Bouncing> bouncingList)
        {
            if (bouncingList == null)
                return;

            MetierMsg notice = new MetierMsg("Rensaren", LoadPack.Translate("Problème temporaire d'envoi"));
            if ((_SystemName != null && _SystemName != "") || _Sender == "" || _Sender == null)
                notice.AddDestinataireNos(MetierMsg.GetProfilsForSystemAlert(ctx, TypeInfoSyst.SystemAlerts, new List<string>()));
            else
                notice.AddDestinataireNos(new string[] { _Sender });

            notice.AppendSalutation(LoadPack.Translate("Bonjour,"));
            notice.AppendLine(LoadPack.StringFormat("Vous recevez ce message pour vous avertir que l'envoi de {0} n'a pas pu être immédiatement effectué. Vous trouverez le détail des erreurs ci-dessous.", ToString()));
            notice.AppendLine(LoadPack.StringFormat("Note : ces erreurs étant considérées comme temporaires, le système tentera de renvoyer votre message dans {0}.", LoadPack.FormatDuration(BouncingTimeWait(BouncingNo + 1))));
            notice.Append("<ul>");

            int errorCount = 0;
            foreach (Bouncing bounce in bouncingList)
            {
                notice.Append("<li>");
                notice.Append(LoadPack.StringFormat("Le message n'a pas pu être remis immédiatement à {0} pour la raison suivante : ", string.Join(", ", bounce.Address)));
                notice.Append("<br/>");
                notice.Append(bounce.Error);
                notice.Append("</li>");
                errorCount++;
            }

            notice.Append("</ul>");
            notice.AppendSignature(LoadPack.Translate("Système d'envoi de Rensaren"));

            if (errorCount > 0)
                notice.Send(ctx);
        }
        /// <summary>
        /// Avertit l'expéditeur (ou les profils d'alerte système) que l'envoi a définitivement échoué
        /// </summary>
        /// <param name="ctx">Contexte de travail en cours</param>
        /// <param name="bouncingList">Liste des erreurs d'envoi</param>
        private void _SendError(ContexteReplicateur ctx, IEnumerable<Bouncing> bouncingList)
        {
            if (bouncingList == null)
                return;

            MetierMsg errorMsg = new MetierMsg("Rensaren", LoadPack.Translate("Erreur d'envoi"));
            if ((_SystemName != null && _SystemName != "") || _Sender == "" || _Sender == null)
                errorMsg.AddDestinataireNos(MetierMsg.GetProfilsForSystemAlert(ctx, TypeInfoSyst.SystemAlerts, new List<string>()));
            else
                errorMsg.AddDestinataireNos(new string[] { _Sender });

            errorMsg.AppendSalutation(LoadPack.Translate("Bonjour,"));
            errorMsg.AppendLine(LoadPack.StringFormat("Vous recevez ce message pour vous avertir que l'envoi de {0} n'a pas pu être intégralement effectué. Vous trouverez le détail des erreurs ci-dessous.", ToString()));
            errorMsg.Append("<ul>");

            int errorCount = 0;
            foreach (Bouncing bounce in bouncingList)
            {
                errorMsg.Append("<li>");
                errorMsg.Append(LoadPack.StringFormat("Le message n'a pas été remis à {0} pour la raison suivante : ", string.Join(", ", bounce.Address)));
                errorMsg.Append("<br/>");
                errorMsg.Append(bounce.Error);
                errorMsg.Append("</li>");
                errorCount++;
            }

            errorMsg.Append("</ul>");
            errorMsg.AppendSignature(LoadPack.Translate("Système d'envoi de Rensaren"));

            if (errorCount > 0)
                errorMsg.Send(ctx);
        }

        /// <summary>
        /// Retourne le système de temporisation entre deux envois ratés
        /// </summary>
        /// <param name="bouncingNo">Numéro d'incident d'envoi</param>
        /// <returns>Temporisation pour le prochain envoi</returns>
        public TimeSpan BouncingTimeWait(Int32 bouncingNo)
        {
            switch (bouncingNo)
            {
                case 1:
                    return new TimeSpan(0, 10, 0);
                case 2:
                    return new TimeSpan(0, 30, 0);
                case 3:
                    return new TimeSpan(1, 0, 0);
                case 4:
                    return new TimeSpan(3, 0, 0);
                case 5:
                    return new TimeSpan(12, 0, 0);
                default:
                    return new TimeSpan(1, 0, 0, 0);
            }
        }
        /// <summary>
        /// Envoi des messages d'erreurs
        /// </summary>
        /// <param name="ctx">Contexte de réplication associé à l'envoi</param>
        /// <param name="bounceList">Liste des erreurs d'envoi remontées</param>
        /// <returns>Retourne faux lorsque l'on doit patienter avant de re-queuer pour détruire la queue</returns>
        public bool SendBounces(ContexteReplicateur ctx, IEnumerable<Bouncing> bounceList)
        {
            StringBuilder __addresses = new StringBuilder();
            foreach (Bouncing bounce in bounceList)
            {
                foreach (string address in bounce.Address)
                {
                    if (__addresses.Length > 0)
                        __addresses.Append("; ");

                    __addresses.Append(address);
                }

                ctx.Logs.Warning("Erreur d'envoi pour {0} : {1}", string.Join("; ", bounce.Address), bounce.Error);
            }

            if (__addresses.Length == 0)
                return true;

            // Envoi du mail d'erreur associé
            using (ctx.Doing("envoi des erreurs"))
            {
                if (_BouncingNo <= MaxRetryNo)
                {
                    try
                    {
                        UMessage msgToReenqueue = (UMessage)UMessage.LoadFromXMLWithError(this.ToXml());
                        msgToReenqueue.Encoding = this.Encoding;
                        msgToReenqueue._MsgBaseElements.Recipients = new string[0];
                        msgToReenqueue.AddRecipients(__addresses.ToString());

                        msgToReenqueue.BouncingNo++;

                        ctx.EnqueueWork(msgToReenqueue, DateTime.UtcNow.Add(BouncingTimeWait(msgToReenqueue.BouncingNo)));
                    }
                    catch
                    {
                        _BouncingNo = MaxRetryNo + 1;
                    }
                }

                if (this._BouncingNo > MaxRetryNo)
                {
                    _SendError(ctx, bounceList);
                    return true;
                }

                // Ne pas supprimer maintenant, permettre les renvois d'erreur
                return false;
            }
        }
        /// <summary>
        /// Envoi le message avec les propriétés spécifiées
        /// </summary>
        /// <param name="ctx">Contexte de réplication utilisé pour l'envoi</param>
        /// <param name="cleanupOnSuccess">Valeur définissant s'il faut supprimer le message après envoi avec succès</param>
        /// <param name="cleanupOnError">Valeur définissant s'il faut supprimer le message après envoi avec erreur</param>
        /// <returns>Envoi le message avec les propriétés spécifiées</returns>
        private UMessage.Bouncing[] _ProceedToSend(ContexteReplicateur ctx, bool cleanupOnSuccess, bool cleanupOnError)
        {
            List<UMessage.Bouncing> bouncingErrors = new List<UMessage.Bouncing>();
            Dictionary<string, List<string>> processing = new Dictionary<string, List<string>>();
            using (TemplateObjet.ProgressTraitment.DoLogToken doing = ctx.Doing("Envoi par message universel"))
            {
                doing.SetProgress("initialisation");
                // Parcours de tous les destinataires pour regrouper les types d'envoi
                string __scheme;
                foreach (string recipient in _MsgBaseElements.Recipients)
                {
                    try
                    {
                        __scheme = UMessageModele.GetScheme(recipient);
                        if (!processing.ContainsKey(__scheme))
                            processing.Add(__scheme, new List<string>());

                        processing[__scheme].Add(recipient);
                    }
                    catch(Exception ex)
                    {
                        bouncingErrors.Add(new UMessage.Bouncing(ex, recipient, false));
                    }
                }

                doing.SetProgress("envoi");
                foreach (KeyValuePair<string, List<string>> kv in processing)
                {
                    try
                    {
                        UMessageProcessor sysProcessor = UMessageModele.GetSchemeHandler(kv.Key) as UMessageProcessor;
                        if (sysProcessor != null)
                        {
                            using (ctx.Doing("Envoi par {0}", kv.Key))
                            {
                                sysProcessor.Process(ctx, this, kv.Value, bouncingErrors);
                            }
                            continue;
                        }

                        throw new NotSupportedException(LoadResources.LoadPack.StringFormat("Le système d'envoi de message ne sait pas gérer les adresses de type {0}", kv.Key));
                    }
                    catch (NotSupportedException ex)
                    {
                        bouncingErrors.Add(new UMessage.Bouncing(ex, kv.Value.ToArray(), false));
                    }
                    catch(Exception ex)
                    {
                        bouncingErrors.Add(new UMessage.Bouncing(ex, kv.Value.ToArray(), false));
                    }
                }

                if (_SystemName == null || _SystemName == "")
                    // Stockage du mail sous les éléments envoyés si l'expéditeur n'était pas forcé
                    if(_BouncingNo == 0)
                    {
                        using(ctx.Doing("Stockage du message dans éléments envoyés"))
                        {
                            try
                            {
                                MetierMsg tmpMsg = new MetierMsg(_SenderName, Subject);
                                if (SmallBody != "" && BigBody != "")
                                    tmpMsg.MessageBody = (BigBody + "<br/><br/>" + SmallBody);
                                else if (BigBody != "")
                                    tmpMsg.MessageBody = BigBody;
                                else
                                    tmpMsg.MessageBody = SmallBody;
                                tmpMsg.AddDestinataires(_MsgBaseElements.GetRecipients());
                                tmpMsg.StoreSent(ctx, false);
                            }
                            catch (Exception ex)
                            {
                                ctx.Logs.Warning(ex);
                            }
                        }
                    }
            }

            // Si des bounces sont présents
            if(bouncingErrors.Count > 0)
            {
                List<UMessage.Bouncing> retryBounces = new List<UMessage.Bouncing>();
                List<UMessage.Bouncing> errorBounces = new List<UMessage.Bouncing>();

                foreach(Bouncing b in bouncingErrors)
                {
                    if (b.Retry)
                        retryBounces.Add(b);
                    else
                        errorBounces.Add(b);
                }

                if (retryBounces.Count > 0 && _BouncingNo <= MaxRetryNo)
                    _SendBounceNotice(ctx, retryBounces);
                if (errorBounces.Count > 0)
                    _SendError(ctx, errorBounces);

                bouncingErrors = retryBounces;
            }

            if ((cleanupOnSuccess && bouncingErrors.Count == 0)
                || (cleanupOnError && bouncingErrors.Count > 0))
                Cleanup(ctx.Daemon);

            return bouncingErrors.ToArray();
        }

        /// <summary>
        /// Nettoie le message des pièces jointes qui y sont associées et inutiles : Exemple en cas d'envoi par directory.
        /// </summary>
        public void Cleanup(ReplicationDaemon parentDaemon)
        {
            string cPath;
            if (this._Attachments != null)
                foreach (UMessageAttachment att in this._Attachments)
                {
                    cPath = parentDaemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + att.DataFilename;
                    if (System.IO.File.Exists(cPath))
                        System.IO.File.Delete(cPath);
                }

            if (this._LinkedResources != null)
                foreach (UMessageAttachment att in this._LinkedResources)
                {
                    cPath = parentDaemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + att.DataFilename;
                    if (System.IO.File.Exists(cPath))
                        System.IO.File.Delete(cPath);
                }
        }
        /// <summary>
        /// Méthode appelée lors du Run d'un run du daemon, cette méthode ne sera pas appelée si elle retourne faux lors du Enqueue
        /// </summary>
        /// <param name="workingTraitment">Contexte de traitement du plugin</param>
        /// <param name="parentDaemon">Daemon parent d'exécution du plugin</param>
        /// <param name="ExecutionDate">Date d'exécution</param>
        public override void Run(ProgressTraitment workingTraitment, NetworkLayer.Comm.TALDABEXDaemon parentDaemon, DateTime ExecutionDate)
        {
            ReplicationDaemon d = parentDaemon as ReplicationDaemon;
            using (ContexteReplicateur workingContext = d.CreateContext(workingTraitment))
            {
                if (SendBounces(workingContext, _ProceedToSend(workingContext, true, false)))
                    this.Cleanup(d);
            }
        }

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public UMessage()
        {
          
        }
        /// <summary>
        /// Constructeur spécifique pour la creation a partir d'un objet de type UMessageModele (notamment pour le katorg et ses modele UmsgS)
        /// </summary>
        /// <param name="templateMsg"></param>
        public UMessage(UMessageModele templateMsg)
        {
            this._MsgBaseElements = UMessageModele.LoadFromXML(templateMsg.ToXml());
        }
    }
}
