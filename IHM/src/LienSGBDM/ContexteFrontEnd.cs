/*
 * Le contexte métier d'un poste : il lit la base par les connexions directes du poste et envoie
 * ses opérations au service de réplication par la liaison (requêtes OPERATION et TRANSACTION),
 * qui les applique et rend leurs retours, et ses fichiers (requête SENDFILE).
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NetworkLayer.Comm;
using RepClient;
using RepClient.Api;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace LienSGBDM
{
    public class ContexteFrontEnd : ContexteMetier
    {
        private static readonly UCacheStore _Caches = new UCacheStore();
        private static readonly ApiClientsManager _Apis = new ApiClientsManager();
        private ContexteTransaction _Transaction;

        public ContexteFrontEnd(ProgressTraitment tt)
            : base(tt, SGBDM.ListeConnexions, SGBDM.Parametres, SGBDM.Replicateur.CurrentRights, false, SGBDM.Replicateur.CurrentService.NoMagasin, 0,
                   new IOLicence.IOLicence(), SGBDM.Replicateur.CurrentService.NoReplicateur, SGBDM.Replicateur.CurrentService.IsMasterRep,
                   SGBDM.Replicateur.CurrentUser.No_Profil == "16384", SGBDM.Replicateur.CurrentService.NUR, false, "", false)
        {
        }

        public override UCacheStore CacheStore => _Caches;

        public override ParamsSet ParamsSet => Parametre.Params.Set;

        public override ApiClientsManager APIs => _Apis;

        public override ContexteMetier GetNewConnexion() => new ContexteFrontEnd(ProgressTraitment);

        public override string TmpExePath => Path.GetTempPath();

        /// <summary>Envoie une requête au service ; une réponse d'erreur lève RepException.</summary>
        private string _Envoyer(string Commande, string Donnees)
        {
            RepMessage reponse = SGBDM.Replicateur.Send(ProgressTraitment, TALDABEXPacket.BuildQuery(Commande, Donnees));
            if (reponse.AnswerCode != ErrorCodes.Ok)
                throw new RepException(reponse);
            return reponse.StrErr;
        }

        public override NoReturns SendToReplicateur(Instructions Instructions, RepPriorities RepPriorities = RepPriorities.DEFAULT, JobTypes JobTypes = JobTypes.User, string[] No_Magasins = null, bool Differee = false)
        {
            RepJob travail = new RepJob(Instructions) { Priority = RepPriorities, JobType = JobTypes, No_Magasins = No_Magasins ?? new string[0] };
            if (Differee)
                travail.SetDifferee();
            return SendToReplicateur(travail);
        }

        public override NoReturns SendToReplicateur(RepJob Job)
        {
            lock (this)
            {
                if (_Transaction != null)
                {
                    _Envoyer("TRANSACTION", "ADD " + _Transaction.TransactionName + "\n" + Job.ToXml());
                    return new NoReturns();
                }
            }
            return NoReturns.LoadFromXML(_Envoyer("OPERATION", Job.ToXml())) ?? new NoReturns();
        }

        public override ContexteTransaction Transaction(bool Reload = true)
        {
            lock (this)
            {
                if (_Transaction == null)
                    _Transaction = new ContexteTransaction { TransactionName = _Envoyer("TRANSACTION", "BEGIN") };
                _Transaction.Cpt++;
                return _Transaction;
            }
        }

        public override bool IsTransaction
        {
            get { lock (this) return _Transaction != null; }
        }

        public override NoReturns Commit()
        {
            ContexteTransaction tx;
            lock (this)
            {
                if (_Transaction == null)
                    throw new logger.UEG_Exception(logger.USqlError.FIN_TRANSACTION_IMPOSSIBLE);
                if (--_Transaction.Cpt > 0)
                    return new NoReturns();
                tx = _Transaction;
                _Transaction = null;
            }
            NoReturns retours = NoReturns.LoadFromXML(_Envoyer("TRANSACTION", "COMMIT " + tx.TransactionName)) ?? new NoReturns();
            ContextEventCommitArgs e = new ContextEventCommitArgs(retours);
            tx.OnEvReload(e);
            tx.OnEvCloture(e);
            return retours;
        }

        public override void RollBack()
        {
            ContexteTransaction tx;
            lock (this)
            {
                tx = _Transaction;
                _Transaction = null;
            }
            if (tx != null)
                _Envoyer("TRANSACTION", "ROLLBACK " + tx.TransactionName);
        }

        /// <summary>La file de travaux est celle du service : le travail lui est envoyé (requête WORK).</summary>
        public override void EnqueueWork(RepQueuedWork Work, DateTime executionDate = default(DateTime))
        {
            _Envoyer("WORK", (executionDate == default(DateTime) ? "" : executionDate.ToString("o", System.Globalization.CultureInfo.InvariantCulture)) + "\n" + Work.ToXml());
        }

        /// <summary>Le fichier est envoyé au service (requête SENDFILE), qui l'écrit dans son dossier de zone ; rend le chemin écrit.</summary>
        public override string SendFilesToReplicateur(Stream data, string filename_to = null)
        {
            using (MemoryStream contenu = new MemoryStream())
            {
                data.CopyTo(contenu);
                return _Envoyer("SENDFILE", (filename_to ?? "") + "\n" + Convert.ToBase64String(contenu.ToArray()));
            }
        }

        /// <summary>Un poste n'a pas de connexion à lui où régler l'optimiseur : chaque lecture prend une connexion du pool.</summary>
        public override void SetOptimisation(int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            throw new NotSupportedException(LoadResources.LoadPack.Translate("Pas de réglage de l'optimiseur sur un poste"));
        }

        public override void SetOptimisation()
        {
            SetOptimisation(12, 50, 50);
        }

        public override void RestaureOptimisation()
        {
            throw new NotSupportedException(LoadResources.LoadPack.Translate("Pas de réglage de l'optimiseur sur un poste"));
        }
    }
}
