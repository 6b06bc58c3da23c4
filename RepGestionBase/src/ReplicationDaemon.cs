/*
 * Keeps a replication daemon's shared state in four parts. Observers of database changes,
 * handed-out operation keys (OA per priority, OPID, PKID), queue and database size statistics, and
 * a cached key/value table. For each operation, _ExecuteTriggersOn walks the instructions
 * recursively, records each row in a TriggerContext and calls row-level observers.
 * _FinalizeTriggersOn then calls table-level observers once per touched table and database-level
 * observers once. The key counters share the monitor ObjSyncCacheOperationIDAccess; each loads
 * from the operations table when empty or after ResetCacheOperations, then increments in memory.
 * Observer exceptions are logged and never stop the processing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using IOLicence;
using LoadResources;
using logger;
using NetworkLayer;
using NetworkLayer.Comm;
using NetworkLayer.Stats;
using Newtonsoft.Json;
using RepClient;
using RepClient.Api;
using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionBase.Utilitaire;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using static RepGestionBase.ReplicationDaemon.EachRowTriggerEventArgs;

namespace RepGestionBase
{
    /// <summary>
    /// Abstract base: subclasses supply connection state, queueing, messaging and the
    /// RepEnvironment placed in every context created here.
    /// </summary>
    public abstract class ReplicationDaemon: TALDABEXDaemon
    {
        public static object dicVente;
        /// <summary>
        /// Number of priority slots; sizes _OAValidities, and ReInitializeOACache only accepts
        /// priorities 0 to 3, matching this count.
        /// </summary>
        public const int NbPrioritiesHandled = 4;

        #region - TRIGGERS -

        /// <summary>
        /// Per-table observers keyed by the exact string given at registration; dispatch looks up
        /// the trimmed lower-case table name, so only keys already in that form are reached.
        /// </summary>
        private readonly ConcurrentDictionary<string, TriggersEvents> _TriggersByTableName = new ConcurrentDictionary<string, TriggersEvents>();
        /// <summary>
        /// Observers registered with the table name "*"; for every table they run before the
        /// table-specific ones.
        /// </summary>
        private readonly TriggersEvents _AllTablesTriggers = new TriggersEvents();
        /// <summary>
        /// Database-level observers, guarded by locking the list itself and copied to an array
        /// before dispatch so callbacks run outside the lock.
        /// </summary>
        private readonly List<DbTriggerEventHandler> _DbTriggers = new List<DbTriggerEventHandler>();

        /// <summary>
        /// Each value is a distinct bit so a table's changes in one batch can be OR-combined, e.g.
        /// Create|Delete gives 5.
        /// </summary>
        [Flags]
        public enum Modification
        {
            None = 0,
            Create = 1,
            Modify = 2,
            Delete = 4                       
        }

        /// <summary>
        /// Collects, for one batch, every operation seen and the row events per table;
        /// _ExecuteTriggersOn fills it, while _FinalizeTriggersOn and the event args built from it
        /// read it.
        /// </summary>
        internal class TriggerContext
        {
            public class TriggerContextTableData
            {
                /// <summary>
                /// Union of the change kinds of every row recorded for the table.
                /// </summary>
                public Modification Modifications;
                public List<EachRowTriggerEventArgs> Detail = new List<EachRowTriggerEventArgs>();
            }

            public List<Operation> Operations = new List<Operation>();
            /// <summary>
            /// Keys are the trimmed lower-case table names produced in _ExecuteTriggersOn.
            /// </summary>
            public Dictionary<string, TriggerContextTableData> DataPerTableName = new Dictionary<string, TriggerContextTableData>();

            /// <summary>
            /// Only the operation is stored; it joins the Operations list that every event args
            /// built from this context shares.
            /// </summary>
            public void Register(Operation operation, NoReturns results)
            {
                this.Operations.Add(operation);
            }
        }

        public class TriggerEventArgs
        {
            /// <summary>
            /// Same list instance as the trigger context's, so operations registered later are also
            /// visible through args already handed out.
            /// </summary>
            public readonly List<Operation> Operations;
            public readonly ContexteReplicateur Context;

            internal TriggerEventArgs(ContexteReplicateur ctx, List<Operation> allInstructions)
            {
                this.Operations = allInstructions;
                this.Context = ctx;
            }
        }

        public class TableBasedTriggerEventArgs : TriggerEventArgs
        {
            public readonly string Table;
            public readonly Modification TypeModification;

            internal TableBasedTriggerEventArgs(ContexteReplicateur ctx, List<Operation> allInstructions, string table, Modification typeModification) : base(ctx, allInstructions)
            {
                this.Table = table;
                this.TypeModification = typeModification;
            }
        }

        /// <summary>
        /// Given to table-level observers; keeps the trigger context so row details are read on
        /// demand instead of copied.
        /// </summary>
        public class TableTriggerEventArgs : TableBasedTriggerEventArgs
        {
            private TriggerContext _TrgCtx;

            internal TableTriggerEventArgs(ContexteReplicateur ctx, TriggerContext tgctx, string table, Modification typeModification) :
                    base(ctx, tgctx.Operations, table, typeModification)
            {
                this._TrgCtx = tgctx;
            }

            /// <summary>
            /// Returns the live detail list for this table, or null when the table has no entry.
            /// </summary>
            public IEnumerable<EachRowTriggerEventArgs> GetModifications()
            {
                if (this._TrgCtx.DataPerTableName.ContainsKey(this.Table))
                    return this._TrgCtx.DataPerTableName[this.Table].Detail;
                return null;
            }

            /// <summary>
            /// Delegates to the static helper on this table's rows; does nothing when the table has
            /// no entry.
            /// </summary>
            public void OnModificationFieldEquals(string fieldName, string value, EachRowTriggerEventHandler callback, bool doItOnce = false)
            {
                if (this._TrgCtx.DataPerTableName.ContainsKey(this.Table))
                    EachRowTriggerEventArgs.OnModificationFieldEquals(this._TrgCtx.DataPerTableName[this.Table].Detail, fieldName, value, callback, doItOnce);
            }

            /// <summary>
            /// Linear scan of this table's rows by NoInterne; returns null, not an empty list, when
            /// nothing matches.
            /// </summary>
            public IEnumerable<EachRowTriggerEventArgs> SearchModificationsFor(string noInterne)
            {
                List<EachRowTriggerEventArgs> l = null;
                if (this._TrgCtx.DataPerTableName.ContainsKey(this.Table))
                    foreach (var e in this._TrgCtx.DataPerTableName[this.Table].Detail)
                        if (e.NoInterne == noInterne)
                        {
                            if (l == null)
                                l = new List<EachRowTriggerEventArgs>();
                            l.Add(e);
                        }
                return l;
            }

            /// <summary>
            /// ORs the kinds of all rows with that NoInterne; e.g. a row inserted then updated in
            /// the same batch gives Create|Modify (3), and no match gives None.
            /// </summary>
            public Modification GetModificationTypeFor(string noInterne)
            {
                Modification m = Modification.None;
                var events = SearchModificationsFor(noInterne);
                if (events != null)
                    foreach (var e in events)
                        m |= e.TypeModification;
                return m;
            }
        }

        /// <summary>
        /// Given once per finalize pass to database-level observers; covers every table recorded in
        /// the context.
        /// </summary>
        public class DbTriggerEventArgs : TriggerEventArgs
        {
            private TriggerContext _TrgCtx;

            internal DbTriggerEventArgs(ContexteReplicateur ctx, TriggerContext tgctx) : base(ctx, tgctx.Operations)
            {
                this._TrgCtx = tgctx;
            }

            /// <summary>
            /// Only tables that received at least one row event appear here.
            /// </summary>
            public IEnumerable<string> Tables => this._TrgCtx.DataPerTableName.Keys;

            /// <summary>
            /// A null table flattens every table's rows into a new list in dictionary order; a
            /// table without an entry yields null.
            /// </summary>
            public IEnumerable<EachRowTriggerEventArgs> GetModifications(string table = null)
            {
                if (table == null)
                {
                    var l = new List<EachRowTriggerEventArgs>();
                    foreach (var e in this._TrgCtx.DataPerTableName.Values)
                        l.AddRange(e.Detail);
                    return l;
                }
                else if (this._TrgCtx.DataPerTableName.ContainsKey(table))
                    return this._TrgCtx.DataPerTableName[table].Detail;
                return null;
            }
        }

        /// <summary>
        /// One event per recorded instruction; NoInterne identifies the affected row when it can be
        /// derived from the instruction.
        /// </summary>
        public class EachRowTriggerEventArgs : TableBasedTriggerEventArgs
        {
            public readonly Instruction BaseInstruction;
            public readonly string NoInterne;

            /// <summary>
            /// Maps the concrete instruction class to a single flag; any other class gives None,
            /// which adds nothing when OR-combined.
            /// </summary>
            internal static Modification GetTypeModification(Instruction baseInstruction)
            {
                if (baseInstruction is RepGestionBase.Replication.InstructionInsert)
                    return Modification.Create;
                if (baseInstruction is RepGestionBase.Replication.InstructionUpdate)
                    return Modification.Modify;
                if (baseInstruction is RepGestionBase.Replication.InstructionDelete)
                    return Modification.Delete;
                return Modification.None;
            }

            /// <summary>
            /// Only InstructionIU rows are tested, so deletes never match; field values are
            /// compared by string equality, and with doItOnce the loop stops after the first
            /// callback. A null events list is a no-op.
            /// </summary>
            public static void OnModificationFieldEquals(IEnumerable<EachRowTriggerEventArgs> events,
                string fieldName, string value, EachRowTriggerEventHandler callback, bool doItOnce = false)
            {
                if (events == null)
                    return;

                foreach (var e in events)
                    if (e.BaseInstruction is InstructionIU iuinstr)
                    {
                        if (iuinstr.Fields.ValeurChamp(fieldName) == value)
                        {
                            callback(e);
                            if (doItOnce)
                                break;
                        }
                    }
            }

            /// <summary>
            /// Reads a field value from insert/update rows; returns null for other instruction
            /// kinds or when the field is absent.
            /// </summary>
            public String GetField(string fieldName)
            {
                switch (this.BaseInstruction)
                {
                    case InstructionIU iu:
                        {
                            var field = iu.Fields.ReturnObjectIfExists(fieldName);
                            if (field != null)
                                return field.Value;
                        }
                        break;
                }
                return null;
            }

            internal EachRowTriggerEventArgs(ContexteReplicateur ctx, List<Operation> allInstructions, Instruction baseInstruction, string table) :
                    base(ctx, allInstructions, table, GetTypeModification(baseInstruction))
            {
                this.BaseInstruction = baseInstruction;

                // For insert/update the row key is the value of the field named by ChampInterne();
                // for a delete it is the instruction's Numero; otherwise NoInterne stays null.
                switch (baseInstruction)
                {
                    case InstructionIU iu:
                        {
                            var field = iu.Fields.ReturnObjectIfExists(baseInstruction.ChampInterne());
                            if (field != null)
                                this.NoInterne = field.Value;
                        }
                        break;
                    case InstructionDelete del:
                        this.NoInterne = del.Numero;
                        break;
                }
            }
        }

        /// <summary>
        /// Callback arrays are replaced, never changed in place, so dispatch can read the current
        /// array without a lock while Add runs under a lock on this object.
        /// </summary>
        private class TriggersEvents
        {
            public EachRowTriggerEventHandler[] EachRowTriggers;
            public TableTriggerEventHandler[] TableTriggers;

            /// <summary>
            /// Copy-on-write append: allocates an array one longer, copies the old entries, puts
            /// the new callback last and swaps the reference, so registration order is call order.
            /// Null callbacks are ignored.
            /// </summary>
            public void Add(EachRowTriggerEventHandler trigger)
            {
                if (trigger == null)
                    return;

                var l = this.EachRowTriggers;
                int c = l == null ? 0 : l.Length;
                var n = new EachRowTriggerEventHandler[c + 1];
                if (l != null)
                    l.CopyTo(n, 0);
                n[c] = trigger;
                this.EachRowTriggers = n;
            }

            /// <summary>
            /// Same copy-on-write append as for row callbacks.
            /// </summary>
            public void Add(TableTriggerEventHandler trigger)
            {
                if (trigger == null)
                    return;

                var l = this.TableTriggers;
                int c = l == null ? 0 : l.Length;
                var n = new TableTriggerEventHandler[c + 1];
                if (l != null)
                    l.CopyTo(n, 0);
                n[c] = trigger;
                this.TableTriggers = n;
            }
        }

        public delegate void DbTriggerEventHandler(DbTriggerEventArgs args);
        public delegate void TableTriggerEventHandler(TableTriggerEventArgs args);
        public delegate void EachRowTriggerEventHandler(EachRowTriggerEventArgs args);

        /// <summary>
        /// "*" registers for all tables; otherwise the per-table entry is created on first use. The
        /// name is stored as given, while dispatch looks up the trimmed lower-case form.
        /// </summary>
        public void OnDbChangeForEachRowDo(string table, EachRowTriggerEventHandler callback)
        {
            TriggersEvents t;
            if (table == "*")
                t = this._AllTablesTriggers;
            else
                t = this._TriggersByTableName.GetOrAdd(table, key => new TriggersEvents());
            // Locking the entry serializes concurrent Add calls on it.
            if (t != null)
                lock (t)
                    t.Add(callback);
        }

        public void OnDbChangeForTableDo(string table, TableTriggerEventHandler callback)
        {
            TriggersEvents t;
            if (table == "*")
                t = this._AllTablesTriggers;
            else
                t = this._TriggersByTableName.GetOrAdd(table, key => new TriggersEvents());
            if (t != null)
                lock (t)
                    t.Add(callback);
        }

        /// <summary>
        /// Callbacks run once per _FinalizeTriggersOn call, in registration order.
        /// </summary>
        public void OnDbChangeDo(DbTriggerEventHandler callback)
        {
            lock (this._DbTriggers)
                this._DbTriggers.Add(callback);
        }

        /// <summary>
        /// Entry point for one operation; each top-level instruction is walked recursively.
        /// </summary>
        internal void _ExecuteTriggersOn(ContexteReplicateur ctx, TriggerContext tgctx, Operation operation)
        {
            foreach (var instr in operation.Instructions)
                _ExecuteTriggersOn(ctx, tgctx, instr);
        }

        /// <summary>
        /// Records and dispatches one instruction, then its nested ones depth-first. When DNRAM is
        /// set the instruction itself is skipped but its children are still processed; an
        /// instruction with no table is not recorded either.
        /// </summary>
        internal void _ExecuteTriggersOn(ContexteReplicateur ctx, TriggerContext tgctx, Instruction instr)
        {
            if (!instr.DNRAM)
            {
                // Normalized table name; the key for both the context data and the observer
                // lookup.
                var table = instr.Table?.Trim()?.ToLower();
                if (table != null)
                {
                    var e = new EachRowTriggerEventArgs(ctx, tgctx.Operations, instr, table);
                    TriggerContext.TriggerContextTableData d;
                    if (!tgctx.DataPerTableName.ContainsKey(table))
                    {
                        d = new TriggerContext.TriggerContextTableData();
                        tgctx.DataPerTableName.Add(table, d);
                    }
                    else
                        d = tgctx.DataPerTableName[table];
                    // The table's summary flags grow with each row and feed the later table-level
                    // event.
                    d.Modifications |= e.TypeModification;
                    d.Detail.Add(e);

                    // Global row observers run first, then table-specific ones; a failing observer
                    // is logged and the rest still run.
                    var trigs = this._AllTablesTriggers;
                    if (trigs != null)
                    {
                        var ls = trigs.EachRowTriggers;
                        if (ls != null)
                            foreach (var t in ls)
                            {
                                try
                                {
                                    t(e);
                                }
                                catch (Exception ex)
                                {
                                    // on ne veut pas tout démolir le traitement pour un problème d'appel d'Observer
                                    ctx.Logs.Error(ex);
                                }
                            }
                    }

                    trigs = null;
                    if (this._TriggersByTableName.TryGetValue(table, out trigs) && (trigs != null))
                    {
                        var ls = trigs.EachRowTriggers;
                        if (ls != null)
                            foreach (var t in ls)
                            {
                                try
                                {
                                    t(e);
                                }
                                catch (Exception ex)
                                {
                                    // on ne veut pas tout démolir le traitement pour un problème d'appel d'Observer
                                    ctx.Logs.Error(ex);
                                }
                            }
                    }
                }
            }

            // Recursion follows nested instructions, so child rows are recorded after their
            // parent.
            if (instr.Instructions != null)
                foreach (var i in instr.Instructions)
                    _ExecuteTriggersOn(ctx, tgctx, i);
        }

        /// <summary>
        /// Must run after _ExecuteTriggersOn has covered every operation of the context, since it
        /// reads the accumulated per-table data. Each table with rows gets one table-level event,
        /// global observers first; database observers then run once, even when no table was
        /// touched.
        /// </summary>
        internal void _FinalizeTriggersOn(ContexteReplicateur ctx, TriggerContext tgctx)
        {
            // - on notifie sur les tables
            foreach (var d in tgctx.DataPerTableName)
            {
                var table = d.Key;
                // Guard for tables without rows; in _ExecuteTriggersOn an entry is always created
                // with its first row.
                if (d.Value.Detail.Count == 0)
                    continue;

                // One args object is shared by every table observer for this table.
                var e = new TableTriggerEventArgs(ctx, tgctx, table, d.Value.Modifications);

                var trigs = this._AllTablesTriggers;
                if (trigs != null)
                {
                    var ls = trigs.TableTriggers;
                    if (ls != null)
                        foreach (var t in ls)
                        {
                            try
                            {
                                t(e);
                            }
                            catch (Exception ex)
                            {
                                // on ne veut pas tout démolir le traitement à cause d'un Observer défaillant
                                ctx.Logs.Error(ex);
                            }
                        }
                }

                trigs = null;
                if (this._TriggersByTableName.TryGetValue(table, out trigs) && (trigs != null))
                {
                    var ls = trigs.TableTriggers;
                    if (ls != null)
                        foreach (var t in ls)
                        {
                            try
                            {
                                t(e);
                            }
                            catch (Exception ex)
                            {
                                // on ne veut pas tout démolir le traitement à cause d'un Observer défaillant
                                ctx.Logs.Error(ex);
                            }
                        }
                }
            }

            // Snapshot under the lock so registrations made during dispatch do not affect this
            // pass.
            DbTriggerEventHandler[] dbTrig;
            lock (this._DbTriggers)
                dbTrig = this._DbTriggers.ToArray();

            var E = new DbTriggerEventArgs(ctx, tgctx);
            foreach (var t in dbTrig)
                try
                {
                    t(E);
                }
                catch (Exception ex)
                {
                    // on ne veut pas tout démolir le traitement pour un problème d'appel d'Observer
                    ctx.Logs.Error(ex);
                }
        }

        #endregion

        public RepEnv Env = new RepEnv();
        public UCacheStore Caches = new UCacheStore();

        protected bool _IsolationMode;
        protected bool _ModeEcoleCaisse;
        protected IOLicenceKeeper _environment;
        protected RepConfig _config;

        public abstract bool TestingMode { get; }

        public abstract int NbReplicateurs { get; }

        public abstract bool Connected { get; }

        public abstract bool IsTLR { get; }

        public abstract bool HaveChild { get; }

        public abstract ParamsSet ParamsSet { get; }

        public abstract void SendUMessage(ContexteMetier ctx, string subject, string msgBody, string[] destinataires,
            string targetDirectory = null, Utilitaire.IMessage.UMessageAttachment[] Attachements = null, string expediteur = null);

        public abstract void EnqueueWork(ContexteReplicateur ctx, RepQueuedWork Work, DateTime executionDate = default(DateTime));
        public abstract void SignalNewOperations(RepPriorities Priority, Replication.RepJob.OperationWay OpWay, int IdSlot = -1);
        public abstract void RefreshQueueStats();
        public abstract void OnNewDelayedOperations();
        public abstract void Notify(ProgressTraitment BroadcastTraitment, string NoticeMsg, object NoticeData, SessionType MaskSend, TALDABEXSlot Exception = null);
        public abstract void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, int Percent);
        public abstract void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, string NoProfil, int Percent);
        public abstract void PlanUpdate(ParamMajRensaren UpdateArgs, ProgressTraitment Traitment);

        public abstract ApiClientsManager GetApiManager();

        #region - OperationID -

        public readonly SqlConnectionsPool SqlPool = new SqlConnectionsPool();
        public readonly IOLicence.IOLicence Licence = new IOLicence.IOLicence();

        public ulong CurrentOPID => this._CacheOPID;
        public IOLicenceKeeper Environment => this._environment;
        public RepConfig Config => this._config;

        public bool IsIsolated => this._IsolationMode;

        public bool ModeEcoleCaisse => this._ModeEcoleCaisse;

        #region - cache db stats -

        /// <summary>
        /// Stats published since the last queue refresh began; PeekQueueStats adds them to the
        /// loaded snapshot.
        /// </summary>
        private CacheOperationStats _CacheComputingOp = new CacheOperationStats();

        /// <summary>
        /// Adds counts under a lock on the accumulator; once RefreshDbStatsAsync swaps in a fresh
        /// accumulator, later calls add to the new one.
        /// </summary>
        internal void _PublishStats(CacheOperationStats StatsToAdd)
        {
            CacheOperationStats cachestats = this._CacheComputingOp;
            if (cachestats != null)
                lock (cachestats)
                {
                    cachestats.Nb += StatsToAdd.Nb;
                    cachestats.Size += StatsToAdd.Size;
                    cachestats.NbErr += StatsToAdd.NbErr;
                }
        }

        /// <summary>
        /// Returns null until a queue snapshot is loaded and while a refresh runs; otherwise
        /// snapshot plus published deltas, e.g. Nb 100 loaded and 3 published since gives 103.
        /// </summary>
        public RepDbStats PeekQueueStats()
        {
            RepDbStats s = null;
            CacheOperationStats cachestats = this._CacheOp;
            CacheOperationStats cachestatscomputing = this._CacheComputingOp;
            if (cachestats != null)
            {
                s = new RepDbStats();
                s.DBSize = this._CacheDbSize;
                s.OpQueue.Nb = cachestats.Nb;
                s.OpQueue.Size = cachestats.Size;
                s.OpQueue.NbErr = cachestats.NbErr;
                if (cachestatscomputing != null)
                {
                    s.OpQueue.Nb += cachestatscomputing.Nb;
                    s.OpQueue.Size += cachestatscomputing.Size;
                    s.OpQueue.NbErr += cachestatscomputing.NbErr;
                }
            }
            return s;
        }

        /// <summary>
        /// Last known database size from pg_database_size; kept when the size query fails.
        /// </summary>
        private ulong _CacheDbSize = 0;
        private CacheOperationStats _CacheOp;

        /// <summary>
        /// Clears the snapshot so PeekQueueStats returns null meanwhile, and starts a fresh
        /// accumulator before the queue query so changes published during it count on top of the
        /// new snapshot. It then reads the PostgreSQL database size. A size failure is logged as a
        /// warning and the old size kept; a queue-stats failure propagates and leaves the snapshot
        /// null.
        /// </summary>
        public async Task RefreshDbStatsAsync(ContexteReplicateur ctx)
        {
            using (ctx.Doing("Calcul de la taille de la base..."))
            {
                this._CacheOp = null;
                this._CacheComputingOp = new CacheOperationStats();
                var cacheOp = await CacheOperationStats.RefreshQueueStatsAsync(ctx, true).ConfigureAwait(false);
                this._CacheOp = cacheOp;
                try
                {
                    var dbsize = await ctx.SqlGetAsync<ulong>("SELECT COALESCE(pg_database_size({0}), 0)",
                        this.SqlPool.DbURL.Path).ConfigureAwait(false);
                    this._CacheDbSize = dbsize;
                }
                catch (Exception e)
                {
                    ctx.Logs.Warning(e);
                }
            }
        }

        #endregion

        #region - cache Map d'operations locales/distantes et replication mapping -
        public RepMap LocalReplicationMap;
        public RepMap LocalOldOpsReplicationMap;
        #endregion

        #region - cache des OperationAddress -
        /// <summary>
        /// Per priority, OAs handed out by GetNewOA and not yet confirmed by ConfimOA; indexed by
        /// (int)Priority and locked on the array itself.
        /// </summary>
        private readonly List<ulong>[] _OAValidities;

        /// <summary>
        /// One monitor for all key caches, entered cancellably through the traitment or by lock in
        /// GetMaxLOA; it is reentrant, so the Get methods can reload while holding it.
        /// </summary>
        private readonly object ObjSyncCacheOperationIDAccess = new object();

        /// <summary>
        /// Last used OPID counter without the NUR bits; exposed as CurrentOPID.
        /// </summary>
        private ulong _CacheOPID;
        private ulong _CachePKID;
        private RepOA _CachesOA;

        /// <summary>
        /// Zeroes the key caches so the next GetNewOPID, GetNewPKID or GetNewOA reloads from the
        /// database.
        /// </summary>
        public void ResetCacheOperations(ProgressTraitment Traitment)
        {
            Traitment.CancelableEnterMonitor(this.ObjSyncCacheOperationIDAccess);
            try
            {
                this._CacheOPID = 0;
                this._CachePKID = 0;
                this._CachesOA = null;
            }
            finally
            {
                System.Threading.Monitor.Exit(this.ObjSyncCacheOperationIDAccess);
            }
        }

        /// <summary>
        /// Marks an OA as pending; duplicates are kept and ConfimOA removes one occurrence per
        /// call.
        /// </summary>
        private void _InvalidateOA(RepPriorities Priority, UInt64 OA)
        {
            lock (this._OAValidities)
                this._OAValidities[(int)Priority].Add(OA);
        }

        internal void ConfimOA(RepPriorities Priority, UInt64 OA)
        {
            lock (this._OAValidities)
                this._OAValidities[(int)Priority].Remove(OA);
        }

        /// <summary>
        /// Total pending OAs over all priorities.
        /// </summary>
        public int GetLockedOAs()
        {
            int n = 0;
            lock (this._OAValidities)
            {
                foreach (var oa in this._OAValidities)
                    n += oa.Count;
            }
            return n;
        }

        /// <summary>
        /// Highest OA up to which every handed-out OA is confirmed: the cached counter capped at
        /// one less than the smallest pending value. E.g. counter 50 with 47 and 49 pending gives
        /// 46; with none pending, 50. Returns 0 before the cache is loaded.
        /// </summary>
        public ulong GetMaxLOA(RepPriorities Priority)
        {
            lock (this.ObjSyncCacheOperationIDAccess)
            {
                var caches = this._CachesOA;
                if (caches != null)
                {
                    ulong max = caches[Priority];
                    lock (this._OAValidities)
                    {
                        foreach (ulong n in this._OAValidities[(int)Priority])
                            if (n > 0)
                            {
                                // The n > 0 check keeps n - 1 from wrapping the unsigned value.
                                ulong nmax = n - 1;
                                if (nmax < max)
                                    max = nmax;
                            }
                    }
                    return max;
                }
                return 0;
            }
        }

        /// <summary>
        /// Rebuilds the per-priority OA counters from MAX(oa) in operations; priorities without
        /// rows keep RepOA's initial value. Uses the pool when no connection is given and holds the
        /// shared monitor for the whole load.
        /// </summary>
        public void ReInitializeOACache(ProgressTraitment GetTraitment, DbConnection SqlConnection)
        {
            using (var token = GetTraitment.Doing("Mise en cache des clés d'arrivée d'opérations"))
            {
                token.SetProgress("attente verrou");
                GetTraitment.CancelableEnterMonitor(this.ObjSyncCacheOperationIDAccess);
                try
                {
                    token.SetProgress("calcul");
                    this._CachesOA = new RepOA(this);

                    SQLDirectReader reader;
                    const string SqlCmdMax = "SELECT priority, COALESCE(MAX(oa), 0) FROM operations GROUP BY priority";
                    if (SqlConnection == null)
                        reader = new SQLDirectReader(this.SqlPool, SqlCmdMax);
                    else
                        reader = new SQLDirectReader(SqlConnection, SqlCmdMax);
                    reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                                {
                                    while (SqlDataResult.DataReader.Read())
                                    {
                                        Reader.CancelCheck();
                                        int iPriority = SqlDataResult.DataReader.GetInt32(0);
                                        // Only priorities inside the handled range are cached;
                                        // others are logged and ignored.
                                        if (iPriority >= 0 && iPriority < 4)
                                        {
                                            ulong ID = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(1));
                                            this._CachesOA[(RepCommon.Constantes.RepPriorities)iPriority] = ID;                                            
                                        }
                                        else
                                            GetTraitment.Logs.Warning("Priorité d'opération «{0}» non supportée dans la base !", iPriority);
                                    }
                        };
                    reader.Execute(GetTraitment);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.ObjSyncCacheOperationIDAccess);
                }
            }
        }

        /// <summary>
        /// Increments the counter for the priority, records the new value as pending and returns
        /// it, loading the cache first when null; e.g. counter 41 returns 42, which stays pending
        /// until confirmed.
        /// </summary>
        internal UInt64 GetNewOA(ContexteReplicateur ctx,
            RepPriorities Priority)
        {
            ctx.ProgressTraitment.CancelableEnterMonitor(this.ObjSyncCacheOperationIDAccess);
            try
            {
                if (this._CachesOA == null)
                    ReInitializeOACache(ctx.ProgressTraitment, ctx.SqlConnection);
                var c = this._CachesOA;
                var p = Priority;
                ulong oa = c[p]++;
                this._InvalidateOA(Priority, this._CachesOA[Priority]);
                return this._CachesOA[Priority];
            }
            finally
            {
                System.Threading.Monitor.Exit(this.ObjSyncCacheOperationIDAccess);
            }
        }

        /// <summary>
        /// Same as the context overload, taking traitment and connection directly.
        /// </summary>
        internal UInt64 GetNewOA(ProgressTraitment GetTraitment, DbConnection SqlConnection,
            RepPriorities Priority)
        {
            GetTraitment.CancelableEnterMonitor(this.ObjSyncCacheOperationIDAccess);
            try
            {
                if (this._CachesOA == null)
                    ReInitializeOACache(GetTraitment, SqlConnection);
                var c = this._CachesOA;
                var p = Priority;
                ulong oa = c[p]++;
                this._InvalidateOA(Priority, this._CachesOA[Priority]);
                return this._CachesOA[Priority];
            }
            finally
            {
                System.Threading.Monitor.Exit(this.ObjSyncCacheOperationIDAccess);
            }
        }

        #endregion

        #region - Cache des OPIDs -

        /// <summary>
        /// Sets the OPID counter for this service's NUR to the largest of three sources: operations
        /// rows whose low 14 bits equal NUR, the maxtable entry for operations, and the local
        /// replication map. The counter excludes the NUR bits.
        /// </summary>
        public void ReInitializeOPIDCache(ProgressTraitment GetTraitment, DbConnection SqlConnection)
        {
            using (var token = GetTraitment.Doing("Mise en cache des clés d'opérations..."))
            {
                token.SetProgress("attente verrou");
                GetTraitment.CancelableEnterMonitor(this.ObjSyncCacheOperationIDAccess);
                try
                {
                    token.SetProgress("calcul");
                    this._CacheOPID = 0;
                    // OPIDs carry the counter above bit 14 and NUR in the low 14 bits (mask
                    // 16383); the shift recovers the counter.
                    new SQLDirectReader(SqlConnection,
                        $"SELECT COALESCE(MAX(op_id), 0) >> {14} FROM operations WHERE (op_id&{16383}) = {this._environment.NUR}")
                            .OnData((Reader, SqlDataResult) =>
                            {
                                while (SqlDataResult.DataReader.Read())
                                    this._CacheOPID = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0));
                            }).Execute(GetTraitment);
                    
                    token.SetProgress("calcul depuis maxtable");
                    new SQLDirectReader(SqlConnection, "SELECT max_no_interne FROM maxtable WHERE nomtable = 'operations'")
                            .OnData((Reader, SqlDataResult) =>
                            {
                                while (SqlDataResult.DataReader.Read())
                                {
                                    Reader.CancelCheck();
                                    UInt64 ID = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0));
                                    // A nonzero maxtable value whose low bits differ from this NUR
                                    // aborts the reload with an exception; zero is accepted.
                                    if (((long)(ID & 16383UL)) != this._environment.NUR &&
                                        ID != 0)
                                        throw new UEG_Exception(UEG_Exception.UEGROUPWISEERRORS.OPID_INCOHERENT_NUR,
                                            this._environment.NUR, ID & 16383UL, ID);
                                    // Strip the NUR bits before comparing counters.
                                    ID >>= 14;
                                    if (this._CacheOPID < ID)
                                        this._CacheOPID = ID;
                                }
                            })
                            .Execute(GetTraitment);
                    
                    token.SetProgress("calcul depuis carte de réplication locale");
                    ulong IDMap = this.LocalReplicationMap.GetMaxIDForNUR(this._environment.NUR);
                    if (this._CacheOPID < IDMap)                    
                        this._CacheOPID = IDMap;

                    GetTraitment.Logs.Info("Prochain ID d'opération pour ce service : {0}/{1}",
                        this._environment.NUR, this._CacheOPID + 1);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.ObjSyncCacheOperationIDAccess);
                }
            }
        }

        /// <summary>
        /// Zero means not loaded since the counter is unsigned; after one increment it is at least
        /// 1, so later calls skip the reload. E.g. counter 5 and NUR 3 give (6 &lt;&lt; 14) + 3 =
        /// 98307.
        /// </summary>
        internal UInt64 GetNewOPID(ProgressTraitment GetTraitment, DbConnection SqlConnection)
        {
            GetTraitment.CancelableEnterMonitor(this.ObjSyncCacheOperationIDAccess);
            try
            {
                if (this._CacheOPID <= 0)
                    ReInitializeOPIDCache(GetTraitment, SqlConnection);
                this._CacheOPID++;
                return (this._CacheOPID << 14) + (ulong)this._environment.NUR;
            }
            finally
            {
                System.Threading.Monitor.Exit(this.ObjSyncCacheOperationIDAccess);
            }
        }

        #endregion

        #region - Cache des PKIDs -

        /// <summary>
        /// Loads MAX(pk_id) from operations; PKIDs are a plain counter without NUR bits. Uses the
        /// pool when no connection is given.
        /// </summary>
        public void ReInitializePKIDCache(ProgressTraitment GetTraitment, DbConnection SqlConnection)
        {
            using (var token = GetTraitment.Doing("Mise en cache des clés primaires d'opérations..."))
            {
                token.SetProgress("attente verrou");
                GetTraitment.CancelableEnterMonitor(this.ObjSyncCacheOperationIDAccess);
                try
                {
                    token.SetProgress("calcul");
                    this._CachePKID = 0;
                    SQLDirectReader reader;
                    const string SqlCmdMax = "SELECT COALESCE(MAX(pk_id), 0) FROM operations";
                    if (SqlConnection == null)
                        reader = new SQLDirectReader(this.SqlPool, SqlCmdMax);
                    else
                        reader = new SQLDirectReader(SqlConnection, SqlCmdMax);
                    reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                                {
                                    while (SqlDataResult.DataReader.Read())
                                    {
                                        Reader.CancelCheck();
                                        this._CachePKID
                                            = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0));
                                    }
                                };
                    reader.Execute(GetTraitment);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.ObjSyncCacheOperationIDAccess);
                }
            }
        }

        /// <summary>
        /// The first call after a reload returns max + 1, e.g. max 120 gives 121; later calls
        /// increment in memory under the shared monitor.
        /// </summary>
        internal UInt64 GetNewPKID(ProgressTraitment GetTraitment, DbConnection SqlConnection)
        {
            GetTraitment.CancelableEnterMonitor(this.ObjSyncCacheOperationIDAccess);
            try
            {
                if (this._CachePKID <= 0)
                    ReInitializePKIDCache(GetTraitment, SqlConnection);
                this._CachePKID++;
                return this._CachePKID;
            }
            finally
            {
                System.Threading.Monitor.Exit(this.ObjSyncCacheOperationIDAccess);
            }
        }

        #endregion

        #endregion

        #region - construct -
        /// <summary>
        /// Builds one pending-OA list per handled priority, which GetNewOA and ConfimOA index into.
        /// </summary>
        public ReplicationDaemon(IVNWQuery[] Queries): base(Queries)
        {
            this.LocalReplicationMap = new RepMap();
            this._OAValidities = new List<ulong>[NbPrioritiesHandled];
            for (int cpt = 0; cpt < NbPrioritiesHandled; cpt++)
                this._OAValidities[cpt] = new List<ulong>();
        }
        #endregion

        #region - common -
        /// <summary>
        /// A log operation is created only when log is neither null nor empty.
        /// </summary>
        public virtual ProgressTraitment CreateTraitment(LString name, string log = null)
        {
            return new ProgressTraitment(name, this.CoreTraitment,
                log != null && log != "" ? this.Logs.CreateLogOperation(log) : null);
        }
        /// <summary>
        /// Each context receives a new environment from CreateEnvironment.
        /// </summary>
        public virtual ContexteReplicateur CreateContext(ProgressTraitment progressTraitment, string noProfil = null)
        {
            return new ContexteReplicateur(progressTraitment, this.CreateEnvironment());
        }

        public virtual Task<ContexteReplicateur> CreateContextAsync(ProgressTraitment progressTraitment, string noProfil = null)
        {
            return Task.FromResult<ContexteReplicateur>(new ContexteReplicateur(progressTraitment, this.CreateEnvironment()));
        }

        public abstract RepEnvironment CreateEnvironment();
        #endregion

        /// <summary>
        /// Hides the base version so the action gets a ContexteReplicateur built from the task's
        /// traitment, disposed when the action completes or throws.
        /// </summary>
        new public ProgressTraitment BackgroundTaskRun(Func<ContexteReplicateur, Task> action, string log = null)
        {
            return base.BackgroundTaskRun(async (tt) =>
            {
                using (var ctx = await this.CreateContextAsync(tt).ConfigureAwait(false))
                    await action(ctx).ConfigureAwait(false);
            }, log);
        }

        /// <summary>
        /// Same wrapping, passing arg through to the action.
        /// </summary>
        public ProgressTraitment BackgroundTaskRun<T>(Func<ContexteReplicateur, T, Task> action, T arg,
            string log = null)
        {
            return base.BackgroundTaskRun(async (tt) =>
            {
                using (var ctx = await this.CreateContextAsync(tt).ConfigureAwait(false))
                    await action(ctx, arg).ConfigureAwait(false);
            }, log);
        }

        #region - Stats -
        public double NbOperationsSecond => this._NbOperationsSecond.ValuePerSecond;
        private NWStats _NbOperationsSecond = new NWStats();

        /// <summary>
        /// Counts one per operation; NbOperationsSecond reports the resulting rate.
        /// </summary>
        internal void _StatsOperations(RepGestionBase.Replication.Operation Op)
        {
            this._NbOperationsSecond.Collect(1);
        }
        #endregion

        #region - Segmentation -

        public HashSet<long> MagasinsSegmentation { get; private set; }

        /// <summary>
        /// Loads the filter config for this replicator's number; the set holds the Magasins values
        /// as longs, or is null when none are configured. A value that fails conversion throws and
        /// leaves the previous set.
        /// </summary>
        public void PrepareSegmentationCache(ContexteMetier ctx)
        {
            var config = new ReplicationFiltersConfig();
            config.Load(ctx, Env.NoReplicateur);
            if (config.Magasins != null && config.Magasins.Length > 0)
            {
                var set = new HashSet<long>();
                foreach (var m in config.Magasins)
                    set.Add(Convert.ToInt64(m));
                this.MagasinsSegmentation = set;
            }
            else
                this.MagasinsSegmentation = null;
        }

        #endregion

        #region - InternalValues -

        /// <summary>
        /// In-memory copy of the internaldatas rows, keyed by enum value.
        /// </summary>
        private readonly ConcurrentDictionary<InternalDataTypes, string> _InternalValues = new ConcurrentDictionary<InternalDataTypes, string>();

        /// <summary>
        /// Creates the table with two seeded rows when it is missing, then clears and reloads the
        /// cache from the table; names that do not parse as InternalDataTypes are ignored.
        /// </summary>
        public async Task InitInternalValuesAsync(ContexteReplicateur ctx)
        {
            if (!await ctx.SqlTableExistsAsync("internaldatas").ConfigureAwait(false))
            {
                await ctx.SqlExecuteAsync("CREATE TABLE internaldatas (data_name VARCHAR(255) NOT NULL, data_value VARCHAR(255) NOT NULL, PRIMARY KEY(data_name))").ConfigureAwait(false);
                await this.SetInternalValueAsync(ctx, InternalDataTypes.LAST_BACKUP, "2000-01-01 00:00:00").ConfigureAwait(false);
                await this.SetInternalValueAsync(ctx, InternalDataTypes.LAST_RESTORE, StringSQL.FormatSQLDateTime(DateTime.Now));
            }

            this._InternalValues.Clear();
            await ctx.SqlForEachAsync("SELECT data_name, data_value FROM internaldatas", (r) =>
            {
                if (Enum.TryParse<InternalDataTypes>(r.GetString(0), out var t))
                    this._InternalValues[t] = r.GetString(1);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads only the cache, so values reflect the last InitInternalValuesAsync or Set call.
        /// </summary>
        public string GetInternalValue(InternalDataTypes key, string defaultValue = null)
        {
            if (this._InternalValues.TryGetValue(key, out var res))
                return res;
            return defaultValue;
        }

        /// <summary>
        /// Skips the write when the cached value already equals value; otherwise upserts with
        /// PostgreSQL ON CONFLICT and only then updates the cache, so a failed write leaves the
        /// cache unchanged.
        /// </summary>
        public async Task SetInternalValueAsync(ContexteReplicateur ctx, InternalDataTypes key, string value)
        {
            if (this.GetInternalValue(key) == value)
                return;
            await ctx.SqlExecuteAsync("INSERT INTO internaldatas (data_name, data_value) VALUES ({0}, {1}) ON CONFLICT (data_name) DO UPDATE SET data_value = {1}",
                key.ToString(), value).ConfigureAwait(false);
            this._InternalValues[key] = value;
        }

        /// <summary>
        /// Synchronous twin of SetInternalValueAsync with the same skip, upsert and cache-update
        /// order.
        /// </summary>
        public void SetInternalValue(ContexteReplicateur ctx, InternalDataTypes key, string value)
        {
            if (this.GetInternalValue(key) == value)
                return;
            ctx.SqlExecute("INSERT INTO internaldatas (data_name, data_value) VALUES ({0}, {1}) ON CONFLICT (data_name) DO UPDATE SET data_value = {1}",
                key.ToString(), value);
            this._InternalValues[key] = value;
        }

        #endregion
    }
}
