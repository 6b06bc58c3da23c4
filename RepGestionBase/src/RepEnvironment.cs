using System;
using RepCommon;
using logger;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using IOLicence;

namespace RepGestionBase
{
    /// <summary>Un environnemnent regroupe les informations sur le caller d'une requete au niveau du replicateur</summary>
    public class RepEnvironment
    {
        /// <summary>Indique les droits de l'utilisateur</summary>
        public IOLicence.Rights UserRights { get; internal set; }
        /// <summary>Indique les paramètres reçus</summary>
        public IParamsValues UserParams { get; internal set; }
        /// <summary>Indique le numéro de magasin</summary>
        public readonly string NoMagasin = "0";
        /// <summary>Indique le nombre de réplicateurs</summary>
        public readonly int NbReplicateurs = Int32.MaxValue;
        /// <summary>Indique certaines informations supplémentaires</summary>
        public readonly ULog Logs = ULog.AppLog;
        /// <summary>Indique le hash de l'adresse mac de la machine</summary>
        public readonly string macHash = "";
        /// <summary>Indique l'Id du slot qui processe l'environnement</summary>
        public readonly int IdSlot;
        /// <summary>Faite référence au contexte du replicateur</summary>
        public readonly ReplicationDaemon Daemon;

        /// <summary>Construction de l'ennvironnement</summary>
        /// <param name="daemon"></param>
        /// <param name="idSlot"></param>
        /// <param name="nbReplicateurs"></param>
        /// <param name="noMagasin"></param>
        /// <param name="userRights"></param>
        /// <param name="userParams"></param>
        /// <param name="macHash"></param>
        public RepEnvironment(ReplicationDaemon daemon, int idSlot, int nbReplicateurs, string noMagasin, IOLicence.Rights userRights, IParamsValues userParams, string macHash)
        {
            this.IdSlot = idSlot;
            this.Daemon = daemon;
            this.NbReplicateurs = nbReplicateurs;
            this.NoMagasin = noMagasin;
            this.UserRights = userRights;
            this.UserParams = userParams;
            this.macHash = macHash;
        }
    }
}
