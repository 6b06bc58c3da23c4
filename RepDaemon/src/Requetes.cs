/*
 * Les requêtes que sert le service : la connexion d'un utilisateur (LOGIN, vérifiée sur la table
 * profil), les requêtes en direct (LIVEQUERY), l'application d'une opération envoyée par un poste
 * (OPERATION, le travail en XML, réponse : les retours en XML) et les transactions des postes
 * (TRANSACTION BEGIN, ADD, COMMIT, ROLLBACK), les travaux mis dans sa file (WORK), les fichiers reçus
 * dans son dossier de zone (SENDFILE), et les commandes
 * de contrôle (CTRLREP GETREPSSTATUS, qui pousse l'état du service par la notification GREPSTAT). Hors LOGIN, une requête demande
 * une session connectée.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LoadResources;
using NetworkLayer.Comm;
using RepClient;
using RepClient.RepMessaging;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaires;
using TemplateObjet;

namespace RepDaemon
{
    public abstract class Requete : IVNWQuery
    {
        public abstract string GetQueryCmd();

        /// <summary>Refuse une requête d'une session non connectée ; sinon rien à redire.</summary>
        public virtual TALDABEXPacket ValidateQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, out object[] args)
        {
            args = new object[0];
            if (!((slot.ContextData as Session)?.Connecte ?? false))
                return TALDABEXPacket.BuildResponse((int)ErrorCodes.BadArgs, LoadPack.Translate("Session non connectée"));
            return null;
        }

        public abstract TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args);

        protected static TALDABEXPacket Ok(string Donnees)
        {
            return TALDABEXPacket.BuildResponse((int)ErrorCodes.Ok, Donnees);
        }


        protected static ServiceReplication Service(TALDABEXSlot Slot)
        {
            return (ServiceReplication)Slot.ParentDaemon;
        }

        protected static ContexteReplicateur Contexte(TALDABEXSlot Slot, ProgressTraitment tt)
        {
            return Service(Slot).CreateContext(tt);
        }
    }

    /// <summary>Connexion : identifiant et mot de passe, une ligne chacun, vérifiés sur la table profil.</summary>
    public class RequeteLogin : Requete
    {
        public override string GetQueryCmd() => RepStream.CmdLogin;

        public override TALDABEXPacket ValidateQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, out object[] args)
        {
            string[] lignes = ReceivedPacket.Data.Split('\n');
            args = new object[] { lignes[0], lignes.Length > 1 ? lignes[1] : "" };
            return null;
        }

        public override TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args)
        {
            string noProfil = null, droits = "";
            using (ContexteReplicateur ctx = Contexte(slot, tt))
                ctx.SqlForEach("SELECT no_profil, COALESCE(password, ''), COALESCE(rights, '') FROM profil WHERE utilisateur = {0} AND quarantaine = 0", r =>
                {
                    if (r.GetString(1) == (string)args[1])
                    {
                        noProfil = r.GetString(0);
                        droits = r.GetString(2);
                    }
                }, args[0]);
            if (noProfil == null)
            {
                tt.Logs.Info(LoadPack.StringFormat("Connexion refusée pour {0}", args[0]));
                return TALDABEXPacket.BuildResponse((int)ErrorCodes.BadArgs, LoadPack.Translate("Identifiant ou mot de passe refusé"));
            }
            Session session = (Session)slot.ContextData;
            session.Connecte = true;
            session.Utilisateur = (string)args[0];
            session.NoProfil = noProfil;
            // Le profil 16384 (administrateur) a tous les droits ; les autres, ceux de profil.rights.
            session.Droits = noProfil == "16384" ? new IOLicence.Rights(true) : IOLicence.Rights.FromString(droits, false);
            slot.SlotName = session.Utilisateur;
            ServiceReplication service = Service(slot);
            InfosSession infos = new InfosSession();
            infos.User.No_Profil = noProfil;
            infos.User.Name = session.Utilisateur;
            infos.Serv.NoReplicateur = service.Env.NoReplicateur;
            infos.Serv.NoMagasin = service.Reglages.NoMagasin;
            infos.Serv.IsMasterRep = service.IsTLR;
            infos.Serv.NUR = service.Environment.NUR;
            infos.Droits = session.Droits.Select(d => (int)d).ToArray();
            return Ok(infos.ToXml());
        }
    }

    /// <summary>Requête en direct calculée sur la base du service.</summary>
    public class RequeteLive : Requete
    {
        public override string GetQueryCmd() => "LIVEQUERY";

        public override TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args)
        {
            LiveQuery requete = LiveQuery.LoadFromXML(ReceivedPacket.Data);
            return Ok(requete.ComputeLocally(tt, Service(slot).CreateEnvironment()).ToXml());
        }
    }

    /// <summary>Une opération envoyée par un poste, appliquée dans une transaction de la base.</summary>
    public class RequeteOperation : Requete
    {
        public override string GetQueryCmd() => "OPERATION";

        public override TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args)
        {
            RepJob travail = SerializableXml<RepJob>.LoadFromXML(ReceivedPacket.Data);
            using (ContexteReplicateur ctx = Contexte(slot, tt))
                return Ok((ctx.SendToReplicateur(travail) ?? new NoReturns()).ToXml());
        }
    }

    /// <summary>Transactions d'un poste : BEGIN (rend son nom), ADD nom + travail, COMMIT nom (rend les retours), ROLLBACK nom.</summary>
    public class RequeteTransaction : Requete
    {
        public override string GetQueryCmd() => "TRANSACTION";

        public override TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args)
        {
            string[] parties = ReceivedPacket.Data.Split(new[] { '\n' }, 2);
            string[] commande = parties[0].Split(' ');
            RepEnvironment env = Service(slot).CreateEnvironment();
            switch (commande[0])
            {
                case "BEGIN":
                    return Ok(Operation.BeginTransaction(env, true));
                case "ADD":
                    Operation.AddOperation(env, commande[1], parties[1]);
                    return Ok("");
                case "COMMIT":
                    using (ContexteReplicateur ctx = Contexte(slot, tt))
                        return Ok((Operation.CommitTransaction(tt, env, ctx.SqlConnection, RepJob.OperationWay.Inner, commande[1], slot) ?? new NoReturns()).ToXml());
                case "ROLLBACK":
                    Operation.RollBackTransaction(commande[1]);
                    return Ok("");
                default:
                    return TALDABEXPacket.BuildResponse((int)ErrorCodes.BadArgs, commande[0]);
            }
        }
    }

    /// <summary>
    /// Travail qu'un poste met dans la file du service : sa date d'exécution (vide : tout de suite) sur la
    /// première ligne, puis le travail en XML (RepQueuedWork.ToXml).
    /// </summary>
    public class RequeteTravail : Requete
    {
        public override string GetQueryCmd() => "WORK";

        public override TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args)
        {
            string[] parties = ReceivedPacket.Data.Split(new[] { '\n' }, 2);
            DateTime date = parties[0].Trim() == "" ? default(DateTime) : DateTime.Parse(parties[0], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            RepCommon.RepQueuedWork travail = RepCommon.RepQueuedWork.LoadFromXMLWithError(parties[1]);
            using (ContexteReplicateur ctx = Contexte(slot, tt))
                Service(slot).EnqueueWork(ctx, travail, date);
            return Ok("");
        }
    }

    /// <summary>
    /// Fichier qu'un poste envoie au service : son nom dans le dossier de zone sur la première ligne (vide : un
    /// fichier temporaire), puis son contenu en base 64 ; réponse : le chemin écrit.
    /// </summary>
    public class RequeteFichier : Requete
    {
        public override string GetQueryCmd() => "SENDFILE";

        public override TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args)
        {
            string[] parties = ReceivedPacket.Data.Split(new[] { '\n' }, 2);
            using (ContexteReplicateur ctx = Contexte(slot, tt))
            using (MemoryStream contenu = new MemoryStream(Convert.FromBase64String(parties[1])))
                return Ok(ctx.SendFilesToReplicateur(contenu, parties[0] == "" ? null : parties[0]));
        }
    }

    /// <summary>Commandes de contrôle du service : GETREPSSTATUS pousse son état au demandeur (notification GREPSTAT).</summary>
    public class RequeteControle : Requete
    {
        public override string GetQueryCmd() => "CTRLREP";

        public override TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args)
        {
            if (ReceivedPacket.Data.Trim() != "GETREPSSTATUS")
                return TALDABEXPacket.BuildResponse((int)ErrorCodes.BadArgs, ReceivedPacket.Data);
            ServiceReplication service = Service(slot);
            RepState etat = new RepState();
            etat.ServiceID.Host = service.Reglages.Adresse;
            etat.ServiceID.Port = service.ListeningPort;
            using (ContexteReplicateur ctx = Contexte(slot, tt))
                ctx.SqlForEach("SELECT COALESCE(url, ''), COALESCE(port, 0) FROM rep_replicateur WHERE no_rep_replicateur = {0} AND COALESCE(url, '') <> ''", r =>
                {
                    etat.ServiceID.Host = r.GetString(0);
                    etat.ServiceID.Port = r.GetInt32(1);
                }, service.Reglages.NoReplicateur);
            slot.PlanPacket(tt, TALDABEXPacket.BuildNotice("GREPSTAT", etat.ToXml()));
            return Ok("");
        }
    }
}
