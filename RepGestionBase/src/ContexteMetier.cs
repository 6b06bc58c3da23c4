/*
 * Base class for a business context: it bundles one database connection pool, the user's
 * parameters, rights, licence and progress tracker, and gives shared helpers for SQL work,
 * replication sends and logging. Subclasses supply the transaction, replication, cache and
 * optimisation parts. Every synchronous SQL helper ends up in SqlForEach or SqlExecute, and every
 * async one in SqlForEachAsync or SqlExecuteAsync; each takes a connection from the pool, builds
 * the command through CreateCommand and gives the connection back in a finally block. The store
 * group used for segmentation is loaded once per licence (or per replicator when no licence is
 * given) and kept in a static cache shared by every instance in the process.
 */
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Threading;
namespace RepGestionBase
{
    public abstract class ContexteMetier : TemplateObjet.ParamsControl.IContexteMetier, IDisposable
    {		
        #region Vars
        /// <summary>
        /// Exposed read-only through Compteur; this class never changes it.
        /// </summary>
        protected int _Compteur;
        protected TemplateObjet.ParamsControl.IParamsValues _UserParams;
        protected IOLicence.Rights _Rights;
        protected RepClient.WebAPI _WebAPI;

        /// <summary>
        /// Holds the single pool for this context; the Pool setter lets it be set only once.
        /// </summary>
        private RepGestionSQL.ISqlConnectionsPool _Pool = null;

        public readonly TemplateObjet.ProgressTraitment ProgressTraitment;
        public readonly string RepNoMagasin;
        public readonly string NoReplicateur;
        public readonly int RepCaisse;
        public readonly int NUR;
        public readonly bool TestingMode;
        public readonly bool IsolatedMode;
        public readonly bool ModeEcoleCaisse;
        public readonly bool IsTLR;
        public readonly bool IsAdmin;
        public readonly IOLicence.IOLicence IOLicence;
        /// <summary>
        /// The "" default is replaced by the constructor argument.
        /// </summary>
        public readonly string macHash = "";

        /// <summary>
        /// Static, so every context in the process shares it. Keys come from GetMagasinGroupe and
        /// values may be null; entries stay until ClearBuffer empties the whole dictionary.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Generic.HashSet<long>> _CacheSegmentationInfos = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Generic.HashSet<long>>();
        #endregion

        #region Caches
        public abstract UCacheStore CacheStore { get; }
        #endregion

        public abstract TemplateObjet.ParamsControl.ParamsSet ParamsSet { get; }
        /// <summary>
        /// The SQL helpers below read this property for their connections, so an override changes
        /// where they run.
        /// </summary>
        public virtual RepGestionSQL.ISqlConnectionsPool Pool
        {
            get { return _Pool; }
            internal set
            {
                // A non-null pool cannot be replaced by another non-null pool. Setting null first
                // and then a new value is allowed, and so is assigning null at any time.
                if (_Pool != null && value != null) throw new System.NotSupportedException("Impossible de modifier un pool de connexion déjà attribué !");
                _Pool = value; 
            }
        }
        /// <summary>
        /// Overriding this does not change the connections used by the SQL helpers here: they cast
        /// Pool to the primary interface directly rather than reading PoolPrimaire.
        /// </summary>
        public virtual TemplateObjet.ISqlConnectionsPoolPrimaire PoolPrimaire { get { return Pool; } }
        public virtual RepClient.WebAPI WebAPI {get { return _WebAPI; }}
        public TemplateObjet.ParamsControl.IParamsValues UserParams { get { return _UserParams; } }
        public IOLicence.Rights Rights { get { return _Rights; } }
        public RepGestionBase.Replication.Utilities.ReplicationFiltersConfig GetReplicationFiltersConfig(string noReplicateur)
        {
            return null;
        }

        public abstract RepClient.Api.ApiClientsManager APIs { get; }
        public abstract ContexteMetier GetNewConnexion();

        public TemplateObjet.ProgressTraitment.DoLogToken Doing(string logInformation, params object[] args) { return ProgressTraitment.Doing(logInformation, args); }
        public TemplateObjet.ProgressTraitment.DoLogToken LogDoing(string logInformation, params object[] args) { return ProgressTraitment.LogDoing(logInformation, args); }

        /// <summary>
        /// Stays null when the constructor gets no replicator number, or when that replicator's
        /// filter config lists no stores.
        /// </summary>
        public System.Collections.Generic.HashSet<long> MagasinsSegmentation { get; protected set; }

        public logger.ULog Logs { get { return ProgressTraitment.Logs; } }
        public int Compteur { get { return _Compteur; } }

        /// <summary>
        /// Pool is assigned first because GetMagasinGroupe, called further down, reads the
        /// configuration through this context.
        /// </summary>
        public ContexteMetier(TemplateObjet.ProgressTraitment ProgressTraitment, RepGestionSQL.ISqlConnectionsPool Pool, TemplateObjet.ParamsControl.IParamsValues UserParams, IOLicence.Rights Rights, bool TestingMode, string RepNoMagasin, int RepCaisse, IOLicence.IOLicence IOLicence, string NoReplicateur, bool IsTLR, bool IsAdmin, int NUR, bool IsolatedMode, string macHash, bool ModeEcoleCaisse)
        {
            this.Pool = Pool;
            this.TestingMode = TestingMode;
            this.IsolatedMode = IsolatedMode;
            this.ModeEcoleCaisse = ModeEcoleCaisse;
            this.ProgressTraitment = ProgressTraitment;
            this._UserParams = UserParams;
            this._Rights = Rights;
            this.RepNoMagasin = RepNoMagasin;
            this.RepCaisse = RepCaisse;
            this.IOLicence = IOLicence;
            this.NoReplicateur = NoReplicateur;
            this.IsTLR = IsTLR;
            this.IsAdmin = IsAdmin;
            this.NUR = NUR;
            // A null or empty replicator number skips the segmentation lookup, so IsSegmentation
            // is false.
            if (NoReplicateur != "" && NoReplicateur != null)
                this.MagasinsSegmentation = GetMagasinGroupe(ProgressTraitment, Pool, IOLicence, NoReplicateur);
            this.macHash = macHash;
        }

        #region transaction
        /// <summary>
        /// Per-transaction state handed back by Transaction(): a name, a counter, reload and
        /// closing events, and a free list of objects attached to the transaction.
        /// </summary>
        public class ContexteTransaction
        {
            public string TransactionName;
            public int Cpt;
            public event EventHandler<ContextEventCommitArgs> EvReload;
            public event EventHandler<ContextEventCommitArgs> EvReloadTClasseTable;
            public event EventHandler<ContextEventCommitArgs> EvCloture;

            /// <summary>
            /// The table-class reload handlers run before the general reload handlers, so general
            /// handlers see tables that are already reloaded.
            /// </summary>
            public void OnEvReload(ContextEventCommitArgs ContextEventCommit)
            {
                if (EvReloadTClasseTable != null) EvReloadTClasseTable(this, ContextEventCommit);
                if (EvReload != null) EvReload(this, ContextEventCommit);
            }
            public void OnEvCloture(ContextEventCommitArgs ContextEventCommit)
            {
                if (EvCloture != null) EvCloture(this, ContextEventCommit);
            }

            /// <summary>
            /// Untyped list; whatever code adds items is also responsible for casting them back.
            /// </summary>
            public System.Collections.Generic.List<object> DonneesTransaction = new System.Collections.Generic.List<object>();
        }
        #endregion
        /// <summary>
        /// Carries the replication return numbers produced by a commit to the reload and closing
        /// handlers.
        /// </summary>
        public class ContextEventCommitArgs : System.EventArgs
        {
            public readonly Replication.NoReturns NoReturns;
            public ContextEventCommitArgs(Replication.NoReturns NoReturns)
                : base()
            {
                this.NoReturns = NoReturns;
            }
        }

        /// <summary>
        /// Envoi au Repliquateur, Réplication des donénes en fonction de la liste <paramref name="Instructions"/>
        /// </summary>
        /// <param name="Instructions"></param>
        /// <param name="RepPriorities"></param>
        /// <param name="JobTypes"></param>
        /// <param name="No_Magasins"></param>
        /// <param name="Differee"></param>
        /// <returns></returns>
        public abstract Replication.NoReturns SendToReplicateur(Replication.Instructions Instructions, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.DEFAULT, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.UNKNOW, string[] No_Magasins = null, bool Differee = false);

        /// <summary>
        /// Envoi au Repliquateur, Réplication des donénes en fonction de l'<paramref name="Instruction"/> (encapsuler en List)
        /// </summary>
        /// <param name="Instruction"></param>
        /// <param name="RepPriorities"></param>
        /// <param name="No_Magasins"></param>
        /// <param name="Differee"></param>
        /// <param name="JobTypes"></param>
        /// <returns></returns>
        public Replication.NoReturns SendToReplicateur(Replication.Instruction Instruction, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.DEFAULT, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.UNKNOW, string[] No_Magasins = null, bool Differee = false)
        {
            // Wraps the single instruction in a one-item list and forwards it to the abstract list
            // overload.
            Replication.Instructions Instructions = new Replication.Instructions();
            Instructions.Add(Instruction);
            return SendToReplicateur(Instructions, RepPriorities, RepCommon.Constantes.JobTypes.UNKNOW, No_Magasins, Differee);
        }
        
        /// <summary>
        /// Envoi au Repliquateur, Réplication des donénes en fonction de l'<paramref name="Instructions"/> (encapsuler en List)
        /// smart envoi : envoi au replicateur par lot de <paramref name="Max"/>
        /// </summary>
        /// <param name="Instruction"></param>
        /// <param name="Max"></param>
        /// <param name="RepPriorities"></param>
        /// <param name="No_Magasins"></param>
        /// <param name="Differee"></param>
        /// <param name="JobTypes"></param>
        /// <returns></returns>
        public Replication.NoReturns SendToReplicateur(int Max, Replication.Instructions Instructions, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.DEFAULT, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.UNKNOW, string[] No_Magasins = null, bool Differee = false)
        {
            // Only lists longer than Max are split, and each split send runs inside its own
            // transaction. For example, 250 instructions with Max = 100 go out as batches of 100,
            // 100 and 50, and the commit's return numbers are added last. A list of Max or fewer
            // items is sent in one call with no transaction opened here.
            if (Instructions.Count > Max)
            {
                try
                {
                    Replication.NoReturns NoReturns = new Replication.NoReturns();
                    // The transaction is opened before the first batch so that all batches are
                    // committed or rolled back together.
                    Transaction(); // Description de la transaction
                    Replication.Instructions iTemp = new Replication.Instructions();
                    foreach (Replication.Instruction Instruction in Instructions)
                    {
                        iTemp.Add(Instruction);
                        // With Max of 0 or less this test is true after every Add, so each
                        // instruction is sent on its own.
                        if (iTemp.Count >= Max)
                        {
                            NoReturns.Add(SendToReplicateur(iTemp, RepPriorities, JobTypes, No_Magasins, Differee));
                            iTemp = new Replication.Instructions();
                        }
                    }
                    // Sends the remainder batch, whose size is Count modulo Max, when the count is
                    // not a multiple of Max.
                    if (iTemp.Count > 0)
                    {
                        NoReturns.Add(SendToReplicateur(iTemp, RepPriorities, JobTypes, No_Magasins, Differee));
                        iTemp = new Replication.Instructions();
                    }
                    NoReturns.Add(Commit());
                    return NoReturns;
                }
                catch (Exception ex)
                {
                    // Any failure in a batch or in the commit rolls back the whole transaction
                    // before the exception goes back to the caller.
                    RollBack();
                    throw ex;
                }
            }
            else
            {
                return SendToReplicateur(Instructions, RepPriorities, JobTypes, No_Magasins, Differee);
            }
        }

        public abstract Replication.NoReturns SendToReplicateur(Replication.RepJob Job);
        public abstract void EnqueueWork(RepCommon.RepQueuedWork Work, DateTime executionDate = default(DateTime));
        /// <summary>
        /// Formats through "{0}" so that braces inside Msg are not read as format placeholders.
        /// </summary>
        public void AddLogWarning(string Msg)
        {
            Logs.Log(logger.LogLevel.Warning, "{0}", Msg);
        }
        public TemplateObjet.ProgressTraitment.LogSwitch UseLog(string logName = null, bool sendLog = false, bool changeCtx = false, bool changeProcess = false, bool permanent = false, string logTxt = null, params object[] args) { return ProgressTraitment.UseLog(logName, sendLog, changeCtx, changeProcess, permanent, logTxt, args); }
        public TemplateObjet.ProgressTraitment.LogSwitch UseLog(logger.ULog log, bool permanent = false) { return ProgressTraitment.UseLog(log, permanent); }
        /// <summary>
        /// An empty XmlFilter, which is the default, means the user's own filter from UserParams is
        /// used.
        /// </summary>
        public Filters.UserFilterComponent CreateFilter(string XmlFilter = "")
        {
            return new Filters.UserFilterComponent(Pool, UserParams, XmlFilter == "" ? UserParams.XmlFilter : XmlFilter);
        }
        /// <summary>
        /// The component is built with an empty filter, and the user's filter is then set through
        /// the XMLFilter property rather than passed to the constructor.
        /// </summary>
        public Filters.UserFilterComponent CreateFilterProfil()
        {
            var result = new Filters.UserFilterComponent(Pool, UserParams, "");
            result.XMLFilter = UserParams.XmlFilter;
            return result;
        }

        //Vrai si les données peuvent être filtrées...
        public bool IsSegmentation { get { return MagasinsSegmentation != null && MagasinsSegmentation.Count > 0; } }
        //No magasins du même groupe de segmentation
        protected virtual System.Collections.Generic.HashSet<long> GetMagasinGroupe(TemplateObjet.ProgressTraitment tt, RepGestionSQL.ISqlConnectionsPool pool, IOLicence.IOLicence licence, string noReplicateur)
        {
            // The null-coalescing operator binds looser than +, so the key is the licence ID when
            // there is one, and otherwise "/" followed by the replicator number.
            string Key = licence?.LicenceID ?? "/" + noReplicateur;
            System.Collections.Generic.HashSet<long> cacheSegmentationInfos;
            // A cached null is also a hit, so a replicator that had no stores is not looked up
            // again until ClearBuffer runs.
            if (_CacheSegmentationInfos.TryGetValue(Key, out cacheSegmentationInfos))
                return cacheSegmentationInfos;

            var rfc = new Replication.Utilities.ReplicationFiltersConfig();
            // The filter config loads through this context, so the pool must already be set when
            // this runs.
            rfc.Load(this, noReplicateur);
            System.Collections.Generic.HashSet<long> cache = null;
            if (rfc.Magasins != null && rfc.Magasins.Length > 0)
            {
                cache = new System.Collections.Generic.HashSet<long>();
                // Each configured store number is converted to long; a value that cannot be
                // converted throws and nothing is cached.
                foreach (var noMag in rfc.Magasins) cache.Add(Convert.ToInt64(noMag));
            }
            // Stores the result even when it is null, and replaces any value another thread cached
            // for the same key in the meantime.
            _CacheSegmentationInfos.AddOrUpdate(Key, cache, (o, n) => { return cache; });
            return cache;
        }
        /// <summary>
        /// Empties the segmentation cache for every context and key at once.
        /// </summary>
        internal static void ClearBuffer()
        {
            _CacheSegmentationInfos.Clear();
        }
        public virtual string GetTempFilename()
        {
            // Path.GetTempFileName creates an empty file on disk and returns its path, so the file
            // already exists once this returns.
            return System.IO.Path.GetTempFileName();
        }
        public virtual string SendFilesToReplicateur(string filename, string filename_to = null)
        {
            // Opens the file read-only while allowing other readers, and closes it after the
            // stream overload returns.
            using (var stream = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                return SendFilesToReplicateur(stream, filename_to);
        }
        public abstract string SendFilesToReplicateur(System.IO.Stream data, string filename_to = null);

        public abstract string TmpExePath { get; }

        #region Optimisation...
        public abstract void SetOptimisation(int geqo_threshold, int join_collapse_limit, int from_collapse_limit);
        public abstract void SetOptimisation();
        public abstract void RestaureOptimisation();
        #endregion

        public abstract ContexteTransaction Transaction(bool Reload = true);
        public abstract Replication.NoReturns Commit();
        public abstract void RollBack();
        public abstract bool IsTransaction { get; }

        #region SQL direct
        /// <summary>
        /// Streams rows to the optional handler; with no handler the query still runs but its rows
        /// are not handed to any caller.
        /// </summary>
        public void SQLReader(string Query, RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler DataTraitmentEventHandler = null)
        {
            RepGestionSQL.SQLDirectReader RDR = new RepGestionSQL.SQLDirectReader(this.Pool, Query);
            if (DataTraitmentEventHandler != null) RDR.DatasTraitment += DataTraitmentEventHandler;
            RDR.Execute(ProgressTraitment);
        }

        public void SQLReader(string Query, System.Action<RepGestionSQL.SQLReaderResult> DataTraitmentSQLReaderResult)
        {
            RepGestionSQL.SQLDirectReader RDR = new RepGestionSQL.SQLDirectReader(this.Pool, Query);
            // Calls the action once per row and checks for cancellation before each call.
            RDR.DatasTraitment += delegate (RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    DataTraitmentSQLReaderResult(SqlDataResult);
                }
            };
            RDR.Execute(this.ProgressTraitment);
        }

        public void SQLReader(string Query, int geqo_threshold, int join_collapse_limit, int from_collapse_limit, System.Action<RepGestionSQL.SQLReaderResult> DataTraitmentSQLReaderResult)
        {
            // The raw handler provides one connection, so the optimisation settings, the query and
            // the restore all run on that same connection in that order. The query does not take a
            // second pool connection.
            this.SQLReader(delegate (RepGestionSQL.SQLDirectReader raw)
            {
                this.Pool.SetOptimisation(this.ProgressTraitment, raw.SQLConnection, geqo_threshold, join_collapse_limit, from_collapse_limit);
                RepGestionSQL.SQLDirectReader RDR = new RepGestionSQL.SQLDirectReader(raw.SQLConnection, Query);
                RDR.DatasTraitment += delegate (RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        Reader.CancelCheck();
                        DataTraitmentSQLReaderResult(SqlDataResult);
                    }
                };
                RDR.Execute(this.ProgressTraitment);
                this.Pool.RestaureOptimisation(this.ProgressTraitment, raw.SQLConnection);
            });
        }

        /// <summary>
        /// Same as the overload above, but the caller's handler gets the reader and does the row
        /// loop itself.
        /// </summary>
        public void SQLReader(string Query, int geqo_threshold, int join_collapse_limit, int from_collapse_limit, RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler DataTraitmentSQLReaderResult)
        {
            this.SQLReader(delegate (RepGestionSQL.SQLDirectReader raw)
            {
                this.Pool.SetOptimisation(this.ProgressTraitment, raw.SQLConnection, geqo_threshold, join_collapse_limit, from_collapse_limit);
                RepGestionSQL.SQLDirectReader RDR = new RepGestionSQL.SQLDirectReader(raw.SQLConnection, Query);
                RDR.DatasTraitment += DataTraitmentSQLReaderResult;
                RDR.Execute(this.ProgressTraitment);
                this.Pool.RestaureOptimisation(this.ProgressTraitment, raw.SQLConnection);
            });
        }

        /// <summary>
        /// Gives the handler the raw reader object and its connection, with no query attached.
        /// </summary>
        public void SQLReader(RepGestionSQL.SQLDirectReader.RawTraitementEventHandler RawTraitementEventHandler)
        {
            RepGestionSQL.SQLDirectReader RDR = new RepGestionSQL.SQLDirectReader(this.Pool);
            RDR.RawTraitement += RawTraitementEventHandler;
            RDR.Execute(ProgressTraitment);
        }

        /// <summary>
        /// Execution d'une requête SQL Select. Renvoi une et une seul valeur (la premiere.. et la premiere colonne)
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public object SQLReader(string query)
        {
            // Collects the first column of every row and returns the first one, or null when there
            // are no rows. All rows are still read, so the query should limit itself to one row.
            System.Collections.Generic.List<object> results = new System.Collections.Generic.List<object>();
            SqlForEach(query, dbReader => { results.Add(dbReader.GetValue(0)); });
            return results.FirstOrDefault();
        }

        public T SqlQueryScalar<T>(string query)
        {
            // Same as SqlGet: the first column of the first row converted to T, or default(T) when
            // there are no rows.
            return SqlGet<T>(query);
        }

        public string TruncField(string txt, string table, string field, char glyph = '…')
        {
            // Delegates to the pool's schema, which knows the column sizes, and uses glyph as the
            // truncation mark.
            return Pool.BaseSchema.TruncField(txt, table, field, glyph);
        }

        public int SqlExecute(string query, params object[] args)
        {
            // The cast selects the IList overload so the call does not come back to this params
            // overload.
            return this.SqlExecute(query, (System.Collections.Generic.IList<object>)args);
        }
        public bool SqlTableExists(string table)
        {
            try
            {
                // The name is wrapped in double quotes with any inner quotes doubled, so it is
                // matched exactly and case-sensitively, as PostgreSQL treats quoted identifiers. A
                // null table becomes an empty quoted name.
                SqlForEach("SELECT * FROM \"" + (table ?? "").Replace("\"", "\"\"") + "\" LIMIT 1", dbReader => { });
            }
            catch (System.Data.Common.DbException ex)
            {
                // Only an undefined-table error means the table is absent; every other database
                // error is rethrown.
                if (RepCommon.StringSQL.GetSqlCommonError(ex) == RepCommon.StringSQL.SqlCommonError.UndefinedTable) return false;
                throw ex;
            }
            return true;
        }
        /// <summary>
        /// Takes a pool connection and gives it back in the finally block whether the command
        /// succeeds or throws. The return value is the affected-row count from ExecuteNonQuery.
        /// </summary>
        public int SqlExecute(string query, System.Collections.Generic.IList<object> args)
        {

            var conn = ((TemplateObjet.ISqlConnectionsPoolPrimaire)Pool).GetConnection(this.ProgressTraitment);
            try
            {
                using (var cmd = CreateCommand(conn, query, args))
                {
                    // Cancelling the progress tracker cancels the running command; errors from
                    // Cancel are swallowed so they cannot break the cancel notification.
                    TemplateObjet.ProgressTraitment.CancellingHandler handler = delegate (TemplateObjet.ProgressTraitment.CancellingEventArgs cargs) { try { cmd.Cancel(); } catch { } };
                    this.ProgressTraitment.Canceling += handler;
                    try
                    {
                        // The command is prepared only when there are parameters.
                        if (args != null) if (args.Count > 0) cmd.Prepare();
                        this.Pool.CountQuery();
                        return cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        // The handler is removed so that a later cancel does not reach a command
                        // that is already disposed.
                        this.ProgressTraitment.Canceling -= handler;
                    }
                }
            }
            finally
            {
                ((TemplateObjet.ISqlConnectionsPoolPrimaire)Pool).Delock(conn);
            }
        }

        public void SqlForEach(string query, Action<RepCommon.DataZalvaren> dbReader, params object[] args)
        {
            SqlForEach(query, dbReader, (System.Collections.Generic.IList<object>)args);
        }
        /// <summary>
        /// Core synchronous reader: the callback runs once per row while the connection is still
        /// held, so it must not keep the DataZalvaren beyond the call.
        /// </summary>
        public void SqlForEach(string query, Action<RepCommon.DataZalvaren> dbReader, System.Collections.Generic.IList<object> args)
        {
            var conn = ((TemplateObjet.ISqlConnectionsPoolPrimaire)Pool).GetConnection(this.ProgressTraitment);
            try
            {
                using (var cmd = CreateCommand(conn, query, args))
                {
                    if (args != null) if (args.Count > 0) cmd.Prepare();
                    this.Pool.CountQuery();
                    TemplateObjet.ProgressTraitment.CancellingHandler handler = delegate (TemplateObjet.ProgressTraitment.CancellingEventArgs cargs) { try { cmd.Cancel(); } catch { } };
                    this.ProgressTraitment.Canceling += handler;
                    try
                    {
                        using (var results = new RepCommon.DataZalvaren(cmd.ExecuteReader()))
                        {
                            while (results.Read())
                            {
                                // Checks for cancellation between rows as well as through the
                                // Canceling handler above.
                                this.ProgressTraitment.CancelCheck();
                                dbReader(results);
                            }
                        }
                    }
                    finally
                    {
                        this.ProgressTraitment.Canceling -= handler;
                    }
                }
            }
            finally
            {
                ((TemplateObjet.ISqlConnectionsPoolPrimaire)Pool).Delock(conn);
            }
        }
        /// <summary>
        /// All rows are read into a list before the first is taken; returns default(T) when there
        /// are no rows.
        /// </summary>
        public T SqlGet<T>(string query, params object[] args){ return SqlList<T>(query, args).FirstOrDefault(); }
        public T SqlGet<T>(string query, System.Collections.Generic.IList<object> args) { return SqlList<T>(query, args).FirstOrDefault(); }
        public System.Collections.Generic.List<T> SqlList<T>(string query, params object[] args)
        {
            return SqlList<T>(query, (System.Collections.Generic.IList<object>)args);
        }

        /// <summary>
        /// Converts the first column of each row to T, in the order the query returns the rows.
        /// </summary>
        public System.Collections.Generic.List<T> SqlList<T>(string query, System.Collections.Generic.IList<object> args)
        {
            System.Collections.Generic.List<T> results = new System.Collections.Generic.List<T>();
            SqlForEach(query, dbReader => { results.Add(dbReader.Get<T>(0)); }, args);
            return results;
        }

        /// <summary>
        /// Column 0 is the key and column 1 the value; when a key appears twice, the later row
        /// overwrites the earlier one. A null key makes Dictionary throw.
        /// </summary>
        public System.Collections.Generic.Dictionary<K, V> SqlMap<K, V>(string query, params object[] args)
        {
            System.Collections.Generic.Dictionary<K, V> results = new System.Collections.Generic.Dictionary<K, V>();
            SqlForEach(query, dbReader => { results[dbReader.Get<K>(0)] = dbReader.Get<V>(1); }, args);
            return results;
        }

        /// <summary>
        /// Groups column 1 values under their column 0 key, keeping the order in which rows arrive;
        /// for example, rows (1,a), (2,b), (1,c) give {1:[a,c], 2:[b]}.
        /// </summary>
        public System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>> SqlMapList<K, V>(string query, params object[] args)
        {
            System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>> results = new System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>>();
            SqlForEach(query, dbReader => {
                K key = dbReader.Get<K>(0);
                if (!results.ContainsKey(key)) results.Add(key, new System.Collections.Generic.List<V>());
                results[key].Add(dbReader.Get<V>(1));
            }, args);
            return results;
        }

        private System.Data.Common.DbCommand CreateCommand(System.Data.Common.DbConnection conn, string query, System.Collections.Generic.IList<object> parameters)
        {
            var cmd = conn.CreateCommand();
            // A CommandTimeout of 0 means the command waits without a time limit.
            cmd.CommandTimeout = 0;
            cmd.CommandText = query;
            cmd.CommandType = System.Data.CommandType.Text;
            if (parameters != null)
            {
                if(parameters.Count > 0)
                {
                    // Gestion des paramètres Array pour nos requètes SQL
                    // En attendant Npgsql 5.0 https://github.com/npgsql/npgsql/blob/hotfix/4.1.3.1/src/Npgsql/NpgsqlCommand.cs#L189
                    var jsonParams = new string[parameters.Count];
                    var isArray = new bool[parameters.Count];
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        isArray[i] = false;
                        // Strings are IEnumerable but are kept as scalars. Any other collection is
                        // sent as a JSON array and expanded in SQL into one text value per
                        // element.
                        if (parameters[i] is System.Collections.IEnumerable && !(parameters[i] is string))
                        {
                            // Example: args (new[] {1, 2}, "x") with the query "... id = ANY({0})
                            // AND n = {1}" produce "(SELECT value FROM
                            // json_array_elements_text(@p0::json))" and "@p1". The p0 value is
                            // "[1,2]" and the p1 value is "x".
                            jsonParams[i] = "(SELECT value FROM json_array_elements_text(@p" + i + "::json))";
                            isArray[i] = true;
                        }
                        else
                            jsonParams[i] = "@p" + i;
                    }

                    cmd.CommandText = string.Format(cmd.CommandText, jsonParams);

                    for (int i = 0; i < parameters.Count; i++)
                    {
                        var p = cmd.CreateParameter();
                        p.ParameterName = "p" + i;
                        // A StringBuilder is not IEnumerable, so it reaches this branch and is
                        // sent as its text.
                        if (parameters[i] is System.Text.StringBuilder)
                            p.Value = (parameters[i] as System.Text.StringBuilder).ToString();
                        else if (isArray[i])
                            p.Value = Newtonsoft.Json.JsonConvert.SerializeObject(parameters[i]);
                        else
                            p.Value = parameters[i] ?? DBNull.Value;
                        cmd.Parameters.Add(p);
                    }
                }
            }

            // In debug mode the query is logged before formatting, together with its
            // JSON-serialised parameters.
            if (Logs.DebugMode)
            {
                Logs.Debug("Requête SQL : {0} with parameters : {1}", query, Newtonsoft.Json.JsonConvert.SerializeObject(parameters));
            }

            return cmd;
        }

        /// <summary>
        /// Virtual so a subclass can change where async connections come from;
        /// ReleaseDbConnectionAsync must give them back the same way.
        /// </summary>
        public virtual Task<System.Data.Common.DbConnection> GetDbConnectionAsync()
        {
            return ((TemplateObjet.ISqlConnectionsPoolPrimaire)Pool).GetConnectionAsync(this.ProgressTraitment);
        }
        public virtual Task ReleaseDbConnectionAsync(System.Data.Common.DbConnection conn)
        {
            return ((TemplateObjet.ISqlConnectionsPoolPrimaire)Pool).DelockAsync(conn);
        }
        public Task SqlForEachAsync(string query, Func<RepCommon.DataZalvaren, Task> dbReader, params object[] args)
        {
            return SqlForEachAsync(query, dbReader, (System.Collections.Generic.IList<object>)args);
        }
        public async Task<int> SqlExecuteAsync(string query, System.Collections.Generic.IList<object> args)
        {

            // Cancellation here goes through the progress tracker's CancellationToken rather than
            // the Canceling event used by the synchronous methods.
            var conn = await GetDbConnectionAsync().ConfigureAwait(false);
            try
            {
                using (var cmd = CreateCommand(conn, query, args))
                {
                    if (args != null) if (args.Count > 0) cmd.Prepare();
                    this.Pool.CountQuery();
                    return await cmd.ExecuteNonQueryAsync(ProgressTraitment.CancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                await ReleaseDbConnectionAsync(conn).ConfigureAwait(false);
            }
        }
        public Task<int> SqlExecuteAsync(string query, params object[] args)
        {
            return SqlExecuteAsync(query, (System.Collections.Generic.IList<object>)args);
        }
        /// <summary>
        /// Each row's callback is awaited before the next row is read, so rows are handled one
        /// after another on the single held connection.
        /// </summary>
        public async Task SqlForEachAsync(string query, Func<RepCommon.DataZalvaren, Task> dbReader, System.Collections.Generic.IList<object> args)
        {
            var conn = await GetDbConnectionAsync().ConfigureAwait(false);
            try
            {
                using (var cmd = CreateCommand(conn, query, args))
                {
                    if (args != null && args.Count > 0) cmd.Prepare();
                    this.Pool.CountQuery();

                    var reader = await cmd.ExecuteReaderAsync(ProgressTraitment.CancellationToken).ConfigureAwait(false);
                    using (var results = new RepCommon.DataZalvaren(reader))
                        while (await results.ReadAsync(ProgressTraitment.CancellationToken).ConfigureAwait(false))
                            await dbReader(results).ConfigureAwait(false);
                }
            }
            finally
            {
                await ReleaseDbConnectionAsync(conn).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Same flow as above for a synchronous per-row callback.
        /// </summary>
        public async Task SqlForEachAsync(string query, Action<RepCommon.DataZalvaren> dbReader, System.Collections.Generic.IList<object> args)
        {
            var conn = await GetDbConnectionAsync().ConfigureAwait(false);
            try
            {
                using (var cmd = CreateCommand(conn, query, args))
                {
                    if (args != null && args.Count > 0) cmd.Prepare();
                    this.Pool.CountQuery();
                    var reader = await cmd.ExecuteReaderAsync(ProgressTraitment.CancellationToken).ConfigureAwait(false);
                    using (var results = new RepCommon.DataZalvaren(reader))
                        while (await results.ReadAsync(System.Threading.CancellationToken.None).ConfigureAwait(false))
                            dbReader(results);
                }
            }
            finally
            {
                await ReleaseDbConnectionAsync(conn).ConfigureAwait(false);
            }
        }
        public Task SqlForEachAsync(string query, Action<RepCommon.DataZalvaren> dbReader, params object[] args)
        {
            return SqlForEachAsync(query, dbReader, (System.Collections.Generic.IList<object>)args);
        }
        public Task<System.Collections.Generic.List<T>> SqlListAsync<T>(string query, params object[] args)
        {
            return SqlListAsync<T>(query, (System.Collections.Generic.IList<object>)args);
        }

        /// <summary>
        /// Async counterpart of SqlList: the first column of each row converted to T.
        /// </summary>
        public async Task<System.Collections.Generic.List<T>> SqlListAsync<T>(string query, System.Collections.Generic.IList<object> args)
        {
            System.Collections.Generic.List<T> results = new System.Collections.Generic.List<T>();
            await SqlForEachAsync(query, dbReader => { results.Add(dbReader.Get<T>(0)); }, args).ConfigureAwait(false);
            return results;
        }
        /// <summary>
        /// Returns default(T) when the query returns no rows.
        /// </summary>
        public async Task<T> SqlGetAsync<T>(string query, params object[] args) { return (await SqlListAsync<T>(query, args).ConfigureAwait(false)).FirstOrDefault(); }
        public async Task<T> SqlGetAsync<T>(string query, System.Collections.Generic.IList<object> args) { return (await SqlListAsync<T>(query, args).ConfigureAwait(false)).FirstOrDefault(); }

        public Task<System.Collections.Generic.Dictionary<K, V>> SqlMapAsync<K, V>(string query, params object[] args)
        {
            return SqlMapAsync<K, V>(query, (System.Collections.Generic.IList<object>)args);
        }
        /// <summary>
        /// The last row wins when a key appears twice, as in SqlMap.
        /// </summary>
        public async Task<System.Collections.Generic.Dictionary<K, V>> SqlMapAsync<K, V>(string query, System.Collections.Generic.IList<object> args)
        {
            System.Collections.Generic.Dictionary<K, V> results = new System.Collections.Generic.Dictionary<K, V>();
            await SqlForEachAsync(query, dbReader => { results[dbReader.Get<K>(0)] = dbReader.Get<V>(1); }, args);
            return results;
        }

        public Task<System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>>> SqlMapListAsync<K, V>(string query, params object[] args)
        {
            return SqlMapListAsync<K, V>(query, (System.Collections.Generic.IList<object>)args);
        }
        public async Task<System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>>> SqlMapListAsync<K, V>(string query, System.Collections.Generic.IList<object> args)
        {
            System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>> results = new System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>>();
            // The async lambda picks the Func<…, Task> overload of SqlForEachAsync, so each row is
            // awaited before the next one.
            await SqlForEachAsync(query, async dbReader => {
                K key = dbReader.Get<K>(0);
                if (!results.ContainsKey(key)) results.Add(key, new System.Collections.Generic.List<V>());
                results[key].Add(dbReader.Get<V>(1));
                await Task.CompletedTask;
            }, args);
            return results;
        }
        /// <summary>
        /// Same quoting and error handling as SqlTableExists, but awaited.
        /// </summary>
        public async Task<bool> SqlTableExistsAsync(string table)
        {
            try
            {
                await SqlForEachAsync("SELECT * FROM \"" + (table ?? "").Replace("\"", "\"\"") + "\" LIMIT 1", dbReader => { }).ConfigureAwait(false);
            }
            catch (System.Data.Common.DbException ex)
            {
                if (RepCommon.StringSQL.GetSqlCommonError(ex) == RepCommon.StringSQL.SqlCommonError.UndefinedTable) return false;
                throw ex;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Does nothing when there is no progress tracker; cpt can be negative to step the count
        /// back.
        /// </summary>
        public void IncProgress(int cpt = 1)
        {
            if (ProgressTraitment != null)
                ProgressTraitment.Stats.CurrentNbMade += cpt;
        }

        /// <summary>
        /// Cuts the text to the column size from the schema. For example, a size of 10 turns
        /// "ABCDEFGHIJKL" into "ABCDEFGHIJ". An unknown column or a size of 0 returns the text
        /// unchanged, and a null text with a non-zero size throws.
        /// </summary>
        public string ALaBonneTaille(string Donnne, string table, string champ)
        {
            var desc = Pool.BaseSchema[table][champ];
            if (desc == null) return Donnne;
            int Taille = Convert.ToInt32(desc.Taille);
            if (Taille == 0) return Donnne;
            return Donnne.Substring(0, Math.Min(Taille, Donnne.Length));
        }

        /// <summary>
        /// For stores that pass the country and date test below, the answer is always true. For all
        /// other stores it comes from the user parameter. The store lookup must find the store, or
        /// reading NoPays throws.
        /// </summary>
        public bool OptionsTicketMail
        {
            get
            {
                // Quelque soit l'option à 0 on envoie le ticket par mail
                var magasin = UserParams.SystemCache.Magasins.GetByNo(RepNoMagasin);
                if (DateTime.Now >= new DateTime(2023, 08, 01) && magasin.NoPays == 1949696)
                {
                    return true;
                }
                return UserParams.GetBool("OptionsTicketMailActif");
            }
        }

        /// <summary>
        /// Does nothing here; subclasses that hold resources override it.
        /// </summary>
        public virtual void Dispose() { }

        public virtual async void SetOptimisationAsync(int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        { await Task.Run(() => { }); }

        public virtual async void RestaureOptimisationAsync(int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        { await Task.Run(() => { }); }
    }
}
