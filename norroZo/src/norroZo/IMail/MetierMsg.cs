/*
 * Messagerie interne : un message (expéditeur, sujet, corps HTML) déposé dans la boîte de
 * réception de chaque profil destinataire (table messagerie), et dans la boîte des envoyés
 * de son expéditeur. Les destinataires sont des numéros ou des noms de profils, ou le nom
 * d'un groupe de profils (liste de diffusion). Le traitement « imsg » des messages unifiés
 * y dépose les messages adressés aux profils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire.IMessage;

namespace norroZo.IMail
{
    /// <summary>
    /// Informations système qu'un profil reçoit (bits de la colonne profil.infosyst).
    /// </summary>
    [Flags]
    public enum TypeInfoSyst
    {
        SystemAlerts = 1,
        ErreursProgrammations = 2
    }

    public class MetierMsg
    {
        private readonly string _Expediteur;
        private readonly string _Sujet;
        private StringBuilder _Corps = new StringBuilder();
        private readonly List<string> _Destinataires = new List<string>();

        public MetierMsg(string Expediteur, string Sujet)
        {
            _Expediteur = Expediteur ?? "";
            _Sujet = Sujet ?? "";
        }

        public string MessageBody
        {
            get { return _Corps.ToString(); }
            set { _Corps = new StringBuilder(value ?? ""); }
        }

        /// <summary>Ajoute des profils destinataires par leur numéro.</summary>
        public void AddDestinataireNos(IEnumerable<string> NoProfils)
        {
            _Destinataires.AddRange(NoProfils.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));
        }

        /// <summary>Ajoute des destinataires (numéros ou noms de profils) séparés par « ; ».</summary>
        public void AddDestinataires(string Destinataires)
        {
            AddDestinataireNos((Destinataires ?? "").Split(';'));
        }

        public void Append(string Texte)
        {
            _Corps.Append(Texte);
        }

        public void AppendLine(string Texte)
        {
            _Corps.Append("<p>").Append(Texte).Append("</p>");
        }

        public void AppendSalutation(string Texte)
        {
            _Corps.Append("<p class=\"salutations\">").Append(Texte).Append("</p>");
        }

        public void AppendSignature(string Texte)
        {
            _Corps.Append("<div class=\"sign\"><p class=\"name\">").Append(Texte).Append("</p></div>");
        }

        /// <summary>
        /// Numéro du profil désigné par son numéro ou son nom d'utilisateur (« imsg:// » ôté), ou null.
        /// </summary>
        public static string GetNoProfil(ContexteMetier ctx, string Destinataire)
        {
            string nom = Destinataire.Trim();
            if (nom.StartsWith("imsg://", StringComparison.OrdinalIgnoreCase))
                nom = nom.Substring(7);
            long no;
            long? trouve = long.TryParse(nom, out no)
                ? ctx.SqlList<long>("SELECT no_profil FROM profil WHERE no_profil = {0} AND quarantaine = 0", no).Cast<long?>().FirstOrDefault()
                : ctx.SqlList<long>("SELECT no_profil FROM profil WHERE lower(utilisateur) = lower({0}) AND quarantaine = 0", nom).Cast<long?>().FirstOrDefault();
            return trouve?.ToString();
        }

        private Instruction _Depot(string NoProfil, string Boite, bool Lu)
        {
            return new InsInsertMagic("messagerie", new Field[]
            {
                new Field("no_profil", NoProfil),
                new Field("boite", Boite),
                new Field("expediteur", _Expediteur),
                new Field("destinataires", string.Join("; ", _Destinataires)),
                new Field("sujet", _Sujet),
                new Field("corps", MessageBody),
                new Field("datemsg", DateTime.Now),
                new Field("lu", Lu ? 1 : 0)
            });
        }

        /// <summary>
        /// Dépose le message dans la boîte de réception de chaque destinataire ; un destinataire inconnu est une erreur.
        /// </summary>
        public void Send(ContexteMetier ctx)
        {
            Instructions depots = new Instructions();
            foreach (string destinataire in ParseListeDiffusion(ctx, string.Join(";", _Destinataires)).Split(';').Where(d => d.Trim() != "").Distinct())
            {
                string no = GetNoProfil(ctx, destinataire);
                if (no == null)
                    throw new UMessagePermanentException(LoadPack.StringFormat("Le destinataire «{0}» n'est pas un profil connu", destinataire));
                depots.Add(_Depot(no, "recu", false));
            }
            if (depots.Count > 0)
                ctx.SendToReplicateur(depots);
        }

        /// <summary>
        /// Range le message dans la boîte des envoyés du profil de l'utilisateur du contexte.
        /// </summary>
        public void StoreSent(ContexteMetier ctx, bool Lu)
        {
            if (!string.IsNullOrEmpty(ctx.UserParams?.No_Profil))
                ctx.SendToReplicateur(_Depot(ctx.UserParams.No_Profil, "envoye", Lu));
        }

        /// <summary>
        /// Ajoute aux profils donnés ceux qui reçoivent ce type d'informations système, et les rend.
        /// </summary>
        public static IEnumerable<string> GetProfilsForSystemAlert(ContexteMetier ctx, TypeInfoSyst Type, List<string> Profils)
        {
            foreach (long no in ctx.SqlList<long>("SELECT no_profil FROM profil WHERE quarantaine = 0 AND infosyst & {0} <> 0", (int)Type))
                if (!Profils.Contains(no.ToString()))
                    Profils.Add(no.ToString());
            return Profils;
        }

        /// <summary>
        /// Remplace chaque nom de groupe de profils par les numéros de ses profils ; les autres destinataires restent.
        /// </summary>
        public static string ParseListeDiffusion(ContexteMetier ctx, string Destinataires)
        {
            List<string> resultat = new List<string>();
            foreach (string destinataire in (Destinataires ?? "").Split(';').Select(d => d.Trim()).Where(d => d != ""))
            {
                List<long> membres = ctx.SqlList<long>("SELECT gpc.no_profil FROM groupe_profils_composition gpc JOIN groupe_profils gp ON gp.no_groupe_profils = gpc.no_groupe_profils WHERE gp.quarantaine = 0 AND lower(gp.nom) = lower({0})", destinataire);
                if (membres.Count > 0)
                    resultat.AddRange(membres.Select(m => m.ToString()));
                else
                    resultat.Add(destinataire);
            }
            return string.Join(";", resultat);
        }
    }

    /// <summary>
    /// Envoi « imsg » des messages unifiés : dépôt dans la messagerie interne des profils.
    /// </summary>
    internal class UMessageIMSG : UMessageProcessor
    {
        public override string ID => "imsg";
        public override Supports Supporting => Supports.ONETOMANY;
        public override string SchemeName => LoadPack.Translate("Messagerie interne");

        public override bool Match(string recipient)
        {
            return recipient.StartsWith("imsg://");
        }

        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList)
        {
            MetierMsg message = new MetierMsg(msg.SenderName ?? msg.SystemName ?? "", msg.Subject);
            message.MessageBody = msg.BigBody != "" ? (msg.BigBodyIsHTML ? msg.BigBody : HttpUtility.HtmlEncode(msg.BigBody)) : HttpUtility.HtmlEncode(msg.SmallBody);
            foreach (string recipient in recipients)
            {
                if (MetierMsg.GetNoProfil(ctx, recipient) == null)
                    bouncingList.Add(new UMessage.Bouncing(new UMessagePermanentException(LoadPack.StringFormat("Le destinataire «{0}» n'est pas un profil connu", recipient)), recipient, false));
                else
                    message.AddDestinataires(recipient.Replace("imsg://", ""));
            }
            try
            {
                message.Send(ctx);
            }
            catch (Exception ex)
            {
                bouncingList.Add(new UMessage.Bouncing(ex, recipients.ToArray(), true));
            }
        }
    }
}
