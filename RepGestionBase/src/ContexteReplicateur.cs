using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IOLicence;
using logger;
using RepClient;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateObjet.Streaming;

namespace RepGestionBase
{
    /// <summary>Contexte utilisé par les jobs du replicateur, se base sur le contexte metier serveur</summary>
    public class ContexteReplicateur : ContexteMetier, IDisposable
    {
        /// <summary>Permet de savoir si le contexte est une transaction</summary>
        private ContexteTransaction _ContexteTransaction = null;
        /// <summary>Permet de recupérer la connexion SQL par defaut (une connexion unique par contexte)</summary>
        private DbConnection _SqlConnection;
        /// <summary> Permet de récuperer une connexion automatiquement geree en Lock/Delock </summary>
        private readonly Boolean _AutoSqlConnection;
        /// <summary> Variable de supervision, pour verifier qu'on ne recupere pas une connexion sur un contexte disposé </summary>
        private bool _IsDisposed;
        /// <summary>Objet de synchronisation des accès à la transaction</summary>
        private readonly object ObjSync = new object();
        /// <summary>Connexion au replicateur</summary>
        public readonly ReplicationDaemon Daemon;
        /// <summary>Environnement replicateur utilisé</summary>
        public readonly RepEnvironment RepEnvironment;
        public override ParamsSet ParamsSet
        {
            get { return Daemon.ParamsSet; }
        }
        /// <summary>
        /// la valeur par défaut de timeout pour trouver une connexion.. C'est par défaut le timeout de la base de donnée volontairement long pour que les attentes soit comprises des utilisateurs.
        /// </summary>
        private int _ConnectionGetTimeout = -1;
        /// <summary>
        /// la valeur par défaut de timeout pour trouver une connexion.. C'est par défaut le timeout de la base de donnée volontairement long pour que les attentes soit comprises des utilisateurs.
        /// </summary>
        public int ConnectionGetTimeout
        {
            get { return _ConnectionGetTimeout; }
            set { _ConnectionGetTimeout = value; }
        }

        /// <summary>Pool de connexion à la base de données</summary>
        public override ISqlConnectionsPool Pool
        {
            get
            {
                if (_AutoSqlConnection)
                {
                    return new SqlDirectConnection(this.RepEnvironment.Daemon.SqlPool, this.SqlConnection);
                }
                else
                {
                    return base.Pool;
                }
            }
        }

        /// <summary>Caches du replicateur</summary>
        public override UCacheStore CacheStore
        {
            get { return Daemon.Caches; }
        }
        /// <summary>Connexion SQL par défaut utilisée par le contexte</summary>
        public DbConnection SqlConnection
        {
            get
            {
                if (_SqlConnection == null && _AutoSqlConnection)
                {
                    // On verifie si on a ete pas dispose avant de verifier si on a une exception
                    if (this._IsDisposed)
                    {
                        throw new ObjectDisposedException("impossible d'obtenir une nouvelle connexion SQL alors que le ContextMetier a été disposé !");
                    }

                    using (ProgressTraitment.Doing("Attente connexion db"))
                    {
                        _SqlConnection = this.RepEnvironment.Daemon.SqlPool.GetConnection(ProgressTraitment, this._ConnectionGetTimeout);
                    }
                }
                return _SqlConnection;
            }
        }
        public override WebAPI WebAPI
        {
            get
            {
                if (_WebAPI == null)
                {
                    _WebAPI = new WebAPI("localhost", Daemon.Config.ListenPort);
                }
                return _WebAPI;
            }
        }

        public override RepClient.Api.ApiClientsManager APIs
        {
            get { return this.Daemon.GetApiManager(); }
        }

        /// <summary>constructeur de recopie pour la transaction serveur</summary>
        /// <param name="ProgressTraitment"></param>
        /// <param name="ctx"></param>
        public ContexteReplicateur(ProgressTraitment ProgressTraitment, ContexteReplicateur ctx)
            : base(ProgressTraitment, new SqlDirectConnection(ctx.RepEnvironment.Daemon.SqlPool, ctx.SqlConnection), ctx.UserParams, ctx.Rights, ctx.TestingMode,
                    ctx.RepNoMagasin, 0, ctx.IOLicence, ctx.NoReplicateur, ctx.IsTLR, false, ctx.NUR, ctx.IsolatedMode, ctx.macHash, ctx.ModeEcoleCaisse)
        {
            RepEnvironment = ctx.RepEnvironment;
            Daemon = ctx.RepEnvironment.Daemon;
            _SqlConnection = ctx.SqlConnection;
            MagasinsSegmentation = ctx.RepEnvironment.Daemon.MagasinsSegmentation;
        }

        /// <summary>constructeur unique de ContexteReplicateur</summary>
        /// <param name="ProgressTraitment"></param>
        /// <param name="RepEnvironment"></param>
        /// <param name="SqlConnection"></param>
        public ContexteReplicateur(ProgressTraitment ProgressTraitment, RepEnvironment RepEnvironment, DbConnection SqlConnection)
            : base(ProgressTraitment, new SqlDirectConnection(RepEnvironment.Daemon.SqlPool, SqlConnection), RepEnvironment.UserParams, RepEnvironment.UserRights, RepEnvironment.Daemon.TestingMode,
                    RepEnvironment.Daemon.Config.RemoteConfiguration.NoMagasin, 0, RepEnvironment.Daemon.Licence, RepEnvironment.Daemon.Env.NoReplicateur, RepEnvironment.Daemon.IsTLR, false, RepEnvironment.Daemon.Environment.NUR, RepEnvironment.Daemon.IsIsolated, RepEnvironment.macHash, RepEnvironment.Daemon.ModeEcoleCaisse)
        {
            this.RepEnvironment = RepEnvironment;
            this.Daemon = RepEnvironment.Daemon;
            this._SqlConnection = SqlConnection;
            MagasinsSegmentation = RepEnvironment.Daemon.MagasinsSegmentation;
        }

        /// <summary> Contexte en mode "auto-connecté" avec gestion interne de la sqlConnection</summary>
        /// <param name="pg"></param>
        /// <param name="env"></param>
        internal ContexteReplicateur(ProgressTraitment pg, RepEnvironment env)
            : base(pg, env.Daemon.SqlPool, env.UserParams, env.UserRights, env.Daemon.TestingMode,
                   env.Daemon.Config.RemoteConfiguration.NoMagasin, 0, env.Daemon.Licence, env.Daemon.Env.NoReplicateur, env.Daemon.IsTLR, false, env.Daemon.Environment.NUR, env.Daemon.IsIsolated, env.macHash, env.Daemon.ModeEcoleCaisse)
        {
            this.RepEnvironment = env;
            this.Daemon = env.Daemon;
            // On positionne a null la connexion sql, de ce fait, elle sera allouée dynamiquement a la premiere demande de la variable
            this._SqlConnection = null;
            this._AutoSqlConnection = true;
            MagasinsSegmentation = env.Daemon.MagasinsSegmentation;
        }

        /// <summary>
        /// Permet de forcer l'allocation de la connexion SQL 
        /// </summary>
        public void AssureSqlConnection()
        {
            var sqlConnection = this.SqlConnection;
        }

        /// <summary>
        /// le replicateur ne supporte pas cette fonctionnalité pour l'instant..
        /// </summary>
        /// <param name="pool"></param>
        /// <param name="licence"></param>
        /// <param name="noReplicateur"></param>
        /// <returns></returns>
        protected override HashSet<long> GetMagasinGroupe(ProgressTraitment tt, ISqlConnectionsPool pool, IOLicence.IOLicence licence, string noReplicateur)
        {
            return null;
        }

        public void ChangeParams(IParamsValues userParams)
        {
            _UserParams = userParams;
        }
        public void ChangeRights(Rights rights)
        {
            _Rights = rights;
        }

        public override void Dispose()
        {
            if (this._AutoSqlConnection && this._SqlConnection != null)
            {
                RepEnvironment.Daemon.SqlPool.Delock(this._SqlConnection);
                this._SqlConnection = null;
            }
            this._IsDisposed = true;
            base.Dispose();
        }

        /// <summary>Permet de dupliquer la connexion au replicateur pour obtenir un contexte thread safe</summary>
        /// <returns></returns>
        public override ContexteMetier GetNewConnexion()
        {
            ContexteReplicateur ctx = new ContexteReplicateur(ProgressTraitment, RepEnvironment);
            ctx._ConnectionGetTimeout = this._ConnectionGetTimeout;
            if (ctx._ConnectionGetTimeout <= 0)
            {
                ctx._ConnectionGetTimeout = 30000;
            }

            return ctx;
        }


        /// <summary>Permet d'enqueue un travail dans la queue du replicateur</summary>
        /// <param name="Work"></param>
        public override void EnqueueWork(RepQueuedWork Work, DateTime executionDate = default(DateTime))
        {
            Daemon.EnqueueWork(this, Work, executionDate);
        }

        /// <summary>Permet d'executer une operation, directement ou dans la transaction en cours</summary>
        /// <param name="Op"></param>
        /// <returns></returns>
        private NoReturns SendToReplicateur(Operation Op)
        {
            ProgressTraitment.CancelableEnterMonitor(ObjSync);
            try
            {
                if (_ContexteTransaction == null)
                {
                    var conn = this.Pool.GetConnection(this.ProgressTraitment, -1);
                    try
                    {
                        _Compteur++;
                        return Op.TraitementOperation(this.ProgressTraitment, this.RepEnvironment, conn);
                    }
                    finally
                    {
                        this.Pool.Delock(conn);
                    }
                }
                return Operation.AddOperation(this.RepEnvironment, _ContexteTransaction.TransactionName, Op);
            }
            finally
            {
                Monitor.Exit(ObjSync);
            }
        }

        /// <summary>Permet d'envoyer une operation la convertissant en instruction à transmettre au replicateur</summary>
        /// <param name="Instructions"></param>
        /// <param name="RepPriorities"></param>
        /// <param name="JobTypes"></param>
        /// <param name="No_Magasins"></param>
        /// <param name="Differee"></param>
        /// <returns></returns>
        public override NoReturns SendToReplicateur(Instructions Instructions, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.Medium, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.User, string[] No_Magasins = null,
            bool Differee = false)
        {
            Operation Op = new Operation();
            Op.Instructions.Add(Instructions);
            if (No_Magasins != null)
            {
                Op.No_Magasins = No_Magasins;
            }
            else
            {
                Op.No_Magasins = new string[0];
            }

            Op.Priority = RepPriorities;
            Op.JobType = JobTypes;
            if (Differee)
            {
                Op.SetDifferee();
            }
            return SendToReplicateur(Op);
        }

        public NoReturns SendToReplicateur(Instructions Instructions, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.Medium, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.User, string[] No_Magasins = null, bool Differee = false, bool DisableTriggers = false)
        {
            Operation Op = new Operation();
            Op.DisableTriggers = DisableTriggers;
            Op.Instructions.Add(Instructions);
            if (No_Magasins != null)
            {
                Op.No_Magasins = No_Magasins;
            }
            else
            {
                Op.No_Magasins = new string[0];
            }

            Op.Priority = RepPriorities;
            Op.JobType = JobTypes;
            if (Differee)
            {
                Op.SetDifferee();
            }
            return SendToReplicateur(Op);
        }




        /// <summary>Permet d'envoyer une opération au replicateur</summary>
        /// <param name="Job"></param>
        /// <returns></returns>
        public override NoReturns SendToReplicateur(RepJob Job)
        {
            if ((Job.F & OperationFlag.StoreLast) == OperationFlag.StoreLast)
            {
                Job.StoreForLater(this.ProgressTraitment, this.RepEnvironment, this.SqlConnection);
                return null;
            }

            return SendToReplicateur(new Operation(Job));
        }
        /// <summary>Permet de recuperer un nom de fichier temporaire dans le répertoire du replicateur</summary>
        /// <returns></returns>
        public override string GetTempFilename()
        {
            return Daemon.GetNewTmpFilename();
        }
        /// <summary>
        /// Permet d'executer un inre query sur la connexion sql du replicateur..
        /// </summary>
        /// <param name="Query"></param>
        public long SQLExecute(String Query)
        {
            long SqlNbRowAltered = 0;
            SQLDirectReader Reader = new SQLDirectReader(this.Pool, TypeQuery.Write, Query.ToString());
            Reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler((sender, SqlDataResult) =>
            {
                SqlNbRowAltered = SqlDataResult.SqlNbRowAltered;
            });
            Reader.Execute(this.ProgressTraitment);
            return SqlNbRowAltered;
        }


        /// <summary>Permet d'ouvrir une transaction</summary>
        /// <returns></returns>
        public override ContexteTransaction Transaction(bool Reload = true)
        {
            ProgressTraitment.CancelableEnterMonitor(ObjSync);
            try
            {
                if (_ContexteTransaction == null)
                {
                    _Compteur = 0;
                    _ContexteTransaction = new ContexteTransaction();
                    _ContexteTransaction.TransactionName = Operation.BeginTransaction(this.RepEnvironment, Reload);
                }
                _ContexteTransaction.Cpt++;
                return _ContexteTransaction;
            }
            catch (Exception ex)
            {
                _ContexteTransaction = null;
                throw ex;
            }
            finally
            {
                Monitor.Exit(ObjSync);
            }
        }
        /// <summary>Permet de savoir si on est en train de travailler dans une transaction</summary>
        public override bool IsTransaction
        {
            get
            {
                ProgressTraitment.CancelableEnterMonitor(ObjSync);
                try
                {
                    return (_ContexteTransaction != null);
                }
                finally
                {
                    Monitor.Exit(ObjSync);
                }
            }
        }

        /// <summary>Permet d'envoyer un ou plusieurs fichiers au replicateur</summary>
        /// <param name="data"></param>
        /// <param name="filename_to"></param>
        /// <returns></returns>
        public override string SendFilesToReplicateur(Stream data, string filename_to = null)
        {
            if (filename_to == null)
            {
                filename_to = this.RepEnvironment.Daemon.GetNewTmpFilename();
            }
            else
            {
                filename_to = this.RepEnvironment.Daemon.Config.ZonePath + (this.RepEnvironment.Daemon.Config.ZonePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? "" : System.IO.Path.DirectorySeparatorChar.ToString()) + filename_to;
            }
            using (Stream writer = File.Create(filename_to))
            {
                data.CopyTo(writer);
            }
            return filename_to;
        }

        /// <summary>Permet de valider une transaction</summary>
        /// <returns></returns>
        public override NoReturns Commit()
        {
            ContexteTransaction Tx = null;
            ContextEventCommitArgs Ea = null;
            ProgressTraitment.CancelableEnterMonitor(ObjSync);
            try
            {
                if (_ContexteTransaction == null)
                {
                    throw new UEG_Exception(USqlError.FIN_TRANSACTION_IMPOSSIBLE);
                }

                _ContexteTransaction.Cpt--;

                if (_ContexteTransaction.Cpt == 0)
                {
                    // on a enregistré une operation au replicato, et le fin de la transaction on va donc le faire enregistrer. la connexion doit être disponible..
                    // pour s'assurer qu'elle l'est, on va la demander..
                    var conn = this.Pool.GetConnection(this.ProgressTraitment);
                    try
                    {
                        NoReturns rets = Operation.CommitTransaction(this.ProgressTraitment, RepEnvironment, conn, RepJob.OperationWay.Inner, this._ContexteTransaction.TransactionName, null);
                        Tx = _ContexteTransaction;
                        Ea = new ContextEventCommitArgs(rets);
                        _ContexteTransaction.OnEvReload(Ea);
                        return rets;
                    }
                    finally
                    {
                        _ContexteTransaction = null;
                        // On libere la connexion
                        this.Pool.Delock(conn);
                    }
                }
                else
                {
                    return new NoReturns();
                }
            }
            catch (Exception ex)
            {
                _ContexteTransaction = null;
                throw ex;
            }
            finally
            {
                Monitor.Exit(ObjSync);
                if (Tx != null)
                {
                    Tx.OnEvCloture(Ea);
                }
            }
        }
        /// <summary>Permet d'annuler une transaction</summary>
        public override void RollBack()
        {
            ProgressTraitment.CancelableEnterMonitor(ObjSync);
            try
            {
                if (_ContexteTransaction != null)
                {
                    Operation.RollBackTransaction(_ContexteTransaction.TransactionName);
                    _ContexteTransaction = null;
                }
            }
            finally
            {
                Monitor.Exit(ObjSync);
            }
        }

        ///<summary>Permet de recuperer le chemin du dossier temporaire du replicateur</summary>
        public override string TmpExePath
        {
            get { return RepEnvironment.Daemon.Config.TmpExePath; }
        }

        /// <summary>Permet de recuperer une connexion SQL en mode async (permet une plus grande scalabilite)</summary>
        /// <returns></returns>
        public override async Task<DbConnection> GetDbConnectionAsync()
        {
            if (_SqlConnection == null && _AutoSqlConnection)
            {
                // On verifie si on a ete pas dispose avant de verifier si on a une exception
                if (this._IsDisposed)
                {
                    throw new ObjectDisposedException("impossible d'obtenir une nouvelle connexion SQL alors que le ContextMetier a été disposé !");
                }

                using (ProgressTraitment.Doing("Attente connexion db"))
                {
                    var conn = await this.RepEnvironment.Daemon.SqlPool.GetConnectionAsync(ProgressTraitment, this._ConnectionGetTimeout)
                        .ConfigureAwait(false);
                    _SqlConnection = conn;
                }
            }
            return await base.GetDbConnectionAsync().ConfigureAwait(false);
        }

        public override void SetOptimisation(int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            this.Pool.SetOptimisation(this.ProgressTraitment, this.SqlConnection, geqo_threshold, join_collapse_limit, from_collapse_limit);
        }

        public override void SetOptimisation()
        {
            SetOptimisation(12, 50, 50);
        }


        public override void RestaureOptimisation()
        {
            this.Pool.RestaureOptimisation(this.ProgressTraitment, this.SqlConnection);
        }

        public override async void SetOptimisationAsync(int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            await this.Pool.SetOptimisationAsync(this.ProgressTraitment, this.SqlConnection, geqo_threshold, join_collapse_limit, from_collapse_limit);
        }

        public override async void RestaureOptimisationAsync(int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            await this.Pool.RestaureOptimisationAsync(this.ProgressTraitment, this.SqlConnection);
        }

    }
}
