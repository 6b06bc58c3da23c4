/*
 * Wraps a RepJob so it can be applied to a database, and keeps named transactions that collect
 * serialized jobs as text lines before they are applied together. BeginTransaction registers a
 * FileTransation in a static dictionary, AddOperation appends job XML to it, and CommitTransaction
 * or TraitementOperation hand the work to _ExecuteAllOperations. That method opens a DbTransaction
 * and replays each stored job and an optional extra Operation through _Execute. It then saves
 * delayed jobs and max counters, and lets _FinalizeTransaction assign OA/OPID numbers, commit,
 * signal the daemon and run triggers. An attempt is restarted when PostgreSQL reports 40P01 before
 * the commit, and a static per-NUR block can make both execution and commit refuse work from all
 * threads but one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Data;
using System.Data.Common;
using TemplateObjet;
using System.IO;
using System.Xml.Serialization;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using NetworkLayer;
using NetworkLayer.Comm;
using logger;
using System.Threading;
using RepCommon;
using Npgsql;

namespace RepGestionBase.Replication
{
    [Serializable()]
    public class Operation
    {
        /// <summary>
        /// Set by _Execute to the progress tracker of the run that executes this operation; it
        /// stays null on an Operation that was never executed.
        /// </summary>
        internal TemplateObjet.ProgressTraitment _OperationProgressTraitment;

        /// <summary>
        /// All operation data lives here: every public property below reads or writes this job
        /// directly, so changing Priority, No_Magasins or JobType changes the job that will be
        /// serialized or inserted.
        /// </summary>
        private RepJob _Job;

        public ProgressTraitment OperationProgressTraitment { get { return _OperationProgressTraitment; } }

        public DateTime DateDernierTraitement { get { return _Job.UT; } }

        /// <summary>
        ///  Priorité du message
        /// </summary>
        public RepCommon.Constantes.RepPriorities Priority { get { return _Job.Priority; } set { _Job.Priority = value; } }

        /// <summary>
        /// Id origine / No Auto-incrément de l'opération
        /// </summary>
        public ulong OA { get { return _Job.OA; } }

        /// <summary>
        /// Instructions de l'opération.
        /// </summary>
        public Instructions Instructions { get { return _Job.Instructions; } }

        /// <summary>
        /// La version de l'opération (pour fusion).
        /// </summary>
        public double Version { get { return _Job.V; } }

        /// <summary>
        /// Le numéro unique de référence de la source.
        /// </summary>
        public int OrignalNUR { get { return RepGestionBase.Replication.Utilities.OpIdUtils.NUR(_Job.Id); } }

        /// <summary>
        /// Set by _Execute to the EspaceOperation shared by every operation of one database
        /// attempt; generated ops, max counters, trigger registrations and delayed jobs gathered
        /// there are consumed by _ExecuteAllOperations and _FinalizeTransaction.
        /// </summary>
        internal EspaceOperation _EspaceOperation;

        /// <summary>
        /// Les flags de l'opération.
        /// </summary>
        public RepCommon.OperationFlag Flags { get { return _Job.F; } }

        /// <summary>
        /// Le type de l'opération.
        /// </summary>
        public uint TypeOperation { get { return _Job.TO; } }

        /// <summary>
        /// Permet de cibler le magasin pour l'application retardée des opérations.
        /// </summary>
        public string[] No_Magasins
        {
            get { return _Job.No_Magasins; }
            set { _Job.No_Magasins = value; }
        }

        /// <summary>
        /// Le type du travail.
        /// </summary>
        public RepCommon.Constantes.JobTypes JobType
        {
            get { return _Job.JobType; }
            set { _Job.JobType = value; }
        }

        //<param name="TypeOperation">Le type d'opération.</param>
        public Operation(uint TypeOperation) : this()
        {
            // The parameterless constructor runs first through this(), so _Job already exists when
            // its TO is set.
            _Job.TO = TypeOperation;
        }

        public Operation()
        {
            _Job = new RepJob();
        }

        /// <summary>
        /// Used by _ExecuteAllOperations to execute each job read back from a transaction file; the
        /// properties then read and write this given job.
        /// </summary>
        public Operation(RepJob Job)
        {
            _Job = Job;
        }

        /// <summary>
        /// «Envoie» le travail dans la queue des travaux différés.
        /// 
        /// <br/><br/>L'opération sera bien insérée mais son éxécution sera retardée et ne verra pas, non plus, ses dépendances vérifiées.
        /// C'est surtout utile pour des opérations de purge ou de gros import.
        /// 
        /// </summary>
        public void SetDifferee()
        {
            _Job.SetDifferee();
        }

        /// <summary>
        /// Traitement de l'opération dans la base de données.
        /// Autrement dit l'insertion du travail dans la queue des travaux à traiter.
        /// </summary>
        /// <param name="OperationTraitment">L'objet de suivi de travaux.</param>
        /// <param name="Environment">L'environnement global dont dépend l'opération.</param>
        /// <param name="SqlConnection">La base de donnée concernée.</param>
        /// <param name="Way"></param>
        /// <returns></returns>
        public NoReturns TraitementOperation(ProgressTraitment OperationTraitment, RepEnvironment Environment, DbConnection SqlConnection, RepJob.OperationWay Way)
        {
            // FromFilename is null, so no transaction file is read: only this job is executed,
            // then finalized and committed in its own DbTransaction, with the same deadlock retry
            // as a full commit.
            return _ExecuteAllOperations(OperationTraitment, Environment, SqlConnection, Way, null, this);
        }

        public NoReturns TraitementOperation(ProgressTraitment OperationTraitment, RepEnvironment Environment, DbConnection SqlConnection)
        {
            // Same path as the overload above, with the direction fixed to Inner.
            return _ExecuteAllOperations(OperationTraitment, Environment, SqlConnection, RepJob.OperationWay.Inner, null, this);
        }

        /// <summary>
        /// Enregistre l'opération dans la transaction spécifiée.
        /// </summary>
        /// <param name="Environment">L'environnement.</param>
        /// <param name="NomTransaction">Le nom de la transaction (précédemment obtenue par un appel à Operation.BeginTransaction).</param>
        /// <returns>Les informations sur tous les déclenchements.</returns>
        public NoReturns TraitementOperation(RepEnvironment Environment, string NomTransaction)
        {
            // Does not touch the database: the job is only serialized to XML and appended to the
            // named transaction, and it runs later when that transaction is committed.
            return AddOperation(Environment, NomTransaction, this);
        }

        /// <summary>
        /// With a transaction name, the stored jobs of that transaction and then this operation are
        /// applied in one DbTransaction; with the default null, only this operation runs.
        /// </summary>
        public NoReturns TraitementOperation(ContexteReplicateur ctx, string nomTransaction = null, RepJob.OperationWay way = RepJob.OperationWay.Inner)
        {
            return _ExecuteAllOperations(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection, way, nomTransaction, this);
        }

        /// <summary>
        /// Static and shared by every thread: maps a transaction name to its FileTransation, and
        /// every read or change of it is done under a lock on the dictionary itself.
        /// </summary>
        private static Dictionary<string, FileTransation> _DicFileTransation = new Dictionary<string, FileTransation>();
        /// <summary>
        /// Time of the last stale-transaction sweep; BeginTransaction compares against it so the
        /// sweep runs at most once every 24 hours.
        /// </summary>
        private static DateTime _DateControle = DateTime.UtcNow;

        /// <summary>
        /// Démarre une transaction pour ajouter des opérations.
        /// </summary>
        /// <param name="Environment">L'environnement.</param>
        /// <param name="Reload">True pour inclure l'opération des les magasins «satellites», les magasins liés par les liens spécifiés dans le «SoftwareDefinition».</param>
        /// <returns>Le nom de la transaction créée.</returns>
        public static string BeginTransaction(RepEnvironment Environment, bool Reload)
        {
            // The daemon's temporary file name only supplies a folder and a unique file name; the
            // path is rebuilt below with the transaction prefix.
            string SqlFile = Environment.Daemon.GetNewTmpFilename();

            string NomTransaction = "";

            // The prefix matters later, because _ExecuteAllOperations treats a name containing
            // "NotReload" as a non-reload transaction. Example: a temporary file tmp123 gives
            // "transReload-tmp123" or "transNotReload-tmp123".
            if (Reload) NomTransaction = "transReload-" + Path.GetFileName(SqlFile);
            else NomTransaction = "transNotReload-" + Path.GetFileName(SqlFile);

            // Places the transaction file in the temporary file's folder under the transaction
            // name. Example: /var/tmp/tmp123 becomes /var/tmp/transNotReload-tmp123, and the trim
            // prevents a doubled separator if the folder already ends with one.
            SqlFile = Path.GetDirectoryName(SqlFile).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + NomTransaction;

            lock (_DicFileTransation)
            {
                DateTime Maintenant = DateTime.UtcNow;

                // Example: with a sweep at 08:00 on one day, the next BeginTransaction at or after
                // 08:00 on the next day runs a new sweep and moves _DateControle to its own time.
                if ((Maintenant - _DateControle).TotalHours >= 24)
                {
                    _DateControle = Maintenant;

                    List<string> Remove = new List<string>();

                    foreach (KeyValuePair<string, FileTransation> Ft in _DicFileTransation)
                    {
                        // An entry counts as stale when its DateDAdd, refreshed on creation, on
                        // each written line and when a commit reader is opened, is 24 hours or
                        // more old. Example: last write at 10:00, sweep at 11:00 the next day
                        // gives 25 hours, so the entry is closed, deleted and dropped.
                        if ((Maintenant - Ft.Value.DateDAdd).TotalHours >= 24)
                        {
                            Ft.Value.Close();
                            Ft.Value.DeleteFile();

                            Remove.Add(Ft.Key);
                        }
                    }

                    // Keys are removed after the loop because a Dictionary cannot be changed while
                    // it is being enumerated.
                    foreach (string c in Remove)
                    {
                        _DicFileTransation.Remove(c);

                    }
                }

                // Dictionary.Add throws when the name is already registered, so two live
                // transactions never share a name.
                _DicFileTransation.Add(NomTransaction, new FileTransation(SqlFile, NomTransaction));
            }

            return NomTransaction;
        }


        /// <summary>
        /// Ajoute une opération dans une transaction.
        /// </summary>
        /// <param name="Environment">L'environnement concerné.</param>
        /// <param name="NomTransaction">Le nom de la transaction.</param>
        /// <param name="Operation">L'opération à enregistrer.</param>
        /// <returns>Les informations de retour.</returns>
        public static NoReturns AddOperation(RepEnvironment Environment, string NomTransaction, Operation Operation)
        {
            // The operation is stored as one line holding the job's XML, which
            // _ExecuteAllOperations deserializes back into a RepJob.
            return AddOperation(Environment, NomTransaction, Operation._Job.ToXml());
        }

        public static NoReturns AddOperation(RepEnvironment Environment, string NomTransaction, string OperationXML)
        {
            FileTransation Ft = null;

            lock (_DicFileTransation)
            {
                // A name that was rolled back, or dropped by the 24-hour sweep, raises an
                // exception rather than creating a new transaction.
                if (!_DicFileTransation.ContainsKey(NomTransaction)) throw new Exception(LoadResources.LoadPack.Translate("La transaction n'existe pas !"));

                Ft = _DicFileTransation[NomTransaction];
            }

            try
            {
                // The write happens after the lock is released: the lock guards only the
                // dictionary lookup, not the FileTransation itself.
                Ft.WriteLine(OperationXML);
            }
            catch (Exception e)
            {
                // A failed write discards the whole transaction (buffer, file and dictionary
                // entry), so it can no longer be committed with an operation missing.
                RollBackTransaction(NomTransaction);

                throw new Exception(LoadResources.LoadPack.Translate("Transaction perdue !"), e);
            }

            return new NoReturns();
        }

        public static void RollBackTransaction(string NomTransaction)
        {
            FileTransation Ft = null;

            // Null or empty names and names no longer registered are ignored, so rolling back
            // twice has no further effect.
            if (NomTransaction != null && NomTransaction != "")
            {
                lock (_DicFileTransation)
                {
                    if (_DicFileTransation.ContainsKey(NomTransaction))
                    {
                        Ft = _DicFileTransation[NomTransaction];

                        _DicFileTransation.Remove(NomTransaction);
                    }
                }

                // Closing and deleting run after the lock is released, which keeps file work out
                // of the shared lock.
                if (Ft != null)
                {
                    Ft.Close();
                    Ft.DeleteFile();
                }
            }
        }

        /// <summary>
        /// Applique une transaction à une base de données.
        /// </summary>
        /// <param name="OperationTraitment">Le suiveur de traitement.</param>
        /// <param name="Environment">L'environnement concerné.</param>
        /// <param name="SqlConnection">La base concernée.</param>
        /// <param name="Way"></param>
        /// <param name="TransactionName">Le nom de la transation.</param>
        /// <param name="Slot"></param>
        /// <returns></returns>
        public static NoReturns CommitTransaction(ProgressTraitment OperationTraitment, RepEnvironment Environment, DbConnection SqlConnection, RepJob.OperationWay Way, string TransactionName, TALDABEXSlot Slot = null)
        {
            // No extra Operation is passed, so only the jobs stored under TransactionName are
            // applied; a Slot, when given, receives progress notices while the stored lines are
            // read.
            return _ExecuteAllOperations(OperationTraitment, Environment, SqlConnection, Way, TransactionName, null, Slot);
        }

        /// <summary>
        /// Applique toutes les opérations d'une transaction et la transaction en cours dans une base de données.
        /// </summary>
        /// <param name="OperationTraitment">Le suiveur de traitement.</param>
        /// <param name="Environment">L'environnement concerné.</param>
        /// <param name="SqlConnection">La base concernée.</param>
        /// <param name="Way"></param>
        /// <param name="FromFilename">Le nom de la transation.</param>
        /// <param name="AndOperation">La transaction.</param>
        /// <param name="Slot"></param>
        /// <returns></returns>
        private static NoReturns _ExecuteAllOperations(ProgressTraitment OperationTraitment, RepEnvironment Environment, DbConnection SqlConnection, RepJob.OperationWay Way, string FromFilename, Operation AndOperation = null, TALDABEXSlot Slot = null)
        {
            // Derived from the transaction name on each attempt and passed to
            // _FinalizeTransaction, where it decides whether ListMagic is filled.
            bool NotReload = false;
            // Declared outside the retry loop so the outer finally deletes the transaction's data
            // once, whatever the number of attempts and however the call ends.
            FileTransation Ft = null;
            
            //Gère le problème de dead lock par un réessai automatique.
            using (ProgressTraitment.DoLogToken Token = OperationTraitment.Doing("Ecriture d'opérations"))
                try
                {
                    // Cpt only numbers attempts for the progress text; the loop goes on while
                    // Retry is true, and Retry is set back to true only for a deadlock caught
                    // before the commit.
                    int Cpt = 0;

                    bool Retry = true;

                    while (Retry)
                    {
                        Cpt++;

                        Token.SetProgress("essai n°{0}", Cpt);

                        Retry = false;

                        // Each attempt starts a fresh DbTransaction and a fresh EspaceOperation,
                        // so nothing gathered by a failed attempt is carried into the next one.
                        DbTransaction SqlTransaction = SqlConnection.BeginTransaction();

                        EspaceOperation OpContext = new EspaceOperation(Environment);
                        OpContext._OpWay = Way;

                        try
                        {
                            bool HaveOperationDelayed = false;

                            try
                            {
                                if (FromFilename == null) FromFilename = "";

                                // A null name becomes empty and sets nothing; "transReload-..."
                                // does not contain "NotReload", so only names created by
                                // BeginTransaction with Reload false set this flag.
                                NotReload = FromFilename.Contains("NotReload");

                                if (FromFilename != "")
                                {
                                    lock (_DicFileTransation)
                                    {
                                        if (_DicFileTransation.ContainsKey(FromFilename)) Ft = _DicFileTransation[FromFilename];
                                    }

                                    // An unregistered name returns null before any job runs; the
                                    // finally below still calls _FinalizeTransaction, which
                                    // commits the empty DbTransaction.
                                    if (Ft == null) return null;

                                    // Switches the FileTransation to reading: from its memory list
                                    // if it never spilled to disk, otherwise from its file after
                                    // the writer is closed.
                                    Ft.CreateCommitReader(Slot);

                                    try
                                    {
                                        while (!Ft.EndOfStream)
                                        {
                                            // Each line is one job written by AddOperation through
                                            // RepJob.ToXml; a line that does not deserialize
                                            // aborts and rolls back the whole attempt.
                                            RepJob Job = SerializableXml<RepJob>.LoadFromXML(Ft.CommitReaderRead(OperationTraitment));

                                            if (Job == null) throw new Exception(LoadResources.LoadPack.Translate("Impossible de déserialiser le travail !"));

                                            Job.NomDeTransation = "";

                                            //Pas d'opérations perdues !
                                            if ((Job.F & OperationFlag.DejaTraitee) == OperationFlag.DejaTraitee)
                                            {
                                                Job.StoreForLater(OperationTraitment, Environment, SqlTransaction.Connection);

                                                HaveOperationDelayed = true;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    Operation op = new Operation(Job);
                                                    op._Execute(OperationTraitment, OpContext, SqlConnection, SqlTransaction);
                                                }
                                                catch (Exception x)
                                                {
                                                    // The failure is logged with this job's context,
                                                    // then rethrown so the catch below rolls back the
                                                    // whole attempt.
                                                    OperationTraitment.Logs.Error(x);

                                                    throw;
                                                }
                                            }
                                        }

                                        OperationTraitment.Stats.CurrentNbMade++;
                                    }
                                    finally
                                    {
                                        Ft.CloseCommitReader();
                                    }
                                }

                                // The optional extra operation runs after all stored jobs, inside
                                // the same DbTransaction and EspaceOperation.
                                if (AndOperation != null) 
                                    AndOperation._Execute(OperationTraitment, OpContext, SqlConnection, SqlTransaction);

                                // Jobs set aside in OpContext._DicOperation during execution are
                                // inserted now as Inner operations. They are queued with 0 where
                                // _Execute passes _Job.Id, which is the zero-OPID case that
                                // _FinalizeTransaction numbers afresh.
                                if (OpContext._DicOperation.Count > 0)
                                {
                                    Token.SetProgress("sauvegarde opérations différées");

                                    foreach (KeyValuePair<TagOperation, Dictionary<string, List<RepJob>>> KVp in OpContext._DicOperation)
                                    {
                                        foreach (KeyValuePair<string, List<RepJob>> KVp2 in KVp.Value)
                                        {
                                            foreach (RepJob j in KVp2.Value)
                                            {
                                                try
                                                {
                                                    ulong OperationId = j._InsertBase(OperationTraitment, Environment, SqlConnection, RepJob.OperationWay.Inner, OpContext._Stats, false);

                                                    OpContext.GeneratedOps.Add(new GenedOps(j.Priority, OperationId, 0, RepJob.OperationWay.Inner));

                                                    HaveOperationDelayed = true;
                                                }
                                                catch (Exception x)
                                                {
                                                    throw new UEG_Exception(x, 16777315);
                                                }
                                            }
                                        }

                                        OpContext.HaveOperationDelayed = true;
                                    }
                                }

                                Token.SetProgress("Sauvegarde des maximums");

                                // Writes each recorded maximum to maxtable: INSERT when Itm.Insert
                                // is true, otherwise UPDATE. Example: Table "articles", Max "120",
                                // Insert false gives UPDATE maxtable SET max_no_interne = '120'
                                // WHERE nomtable = 'articles'.
                                foreach (InfoTableMax Itm in OpContext._DicInfoTableMax.Values)
                                {
                                    DbCommand FichierComm = SqlConnection.CreateCommand();

                                    if (Itm.Insert)
                                    {
                                        FichierComm.CommandText = String.Format("INSERT INTO maxtable VALUES('{0}','{1}')", Itm.Table, Itm.Max);

                                        try
                                        {
                                            if (FichierComm.ExecuteNonQuery() == 0) throw new UEG_Exception(16777221, FichierComm.CommandText);
                                        }
                                        catch (Exception x)
                                        {
                                            throw new UEG_Exception(x, 16777221, FichierComm.CommandText);
                                        }
                                    }
                                    else
                                    {
                                        FichierComm.CommandText = String.Format("UPDATE maxtable SET max_no_interne = '{0}' WHERE nomtable = '{1}'", Itm.Max.ToString(), Itm.Table);

                                        try
                                        {
                                            // An UPDATE that changes no row throws inside its own
                                            // try, so the catch falls back to an INSERT of the
                                            // same pair; only a failed or zero-row INSERT aborts
                                            // the attempt.
                                            if (FichierComm.ExecuteNonQuery() == 0) throw new UEG_Exception(16777221, FichierComm.CommandText);
                                        }
                                        catch (Exception x)
                                        {
                                            FichierComm.CommandText = String.Format("INSERT INTO maxtable VALUES('{0}','{1}')", Itm.Table, Itm.Max);

                                            try
                                            {
                                                if (FichierComm.ExecuteNonQuery() == 0) throw new UEG_Exception(x, 16777221, FichierComm.CommandText);
                                            }
                                            catch (Exception r)
                                            {
                                                throw new UEG_Exception(r, 16777221, FichierComm.CommandText);
                                            }
                                        }
                                    }
                                }

                                // Same insert-or-update logic for maxcodebarre, keyed by Itm.Type
                                // instead of the table name; an UPDATE hitting no row again falls
                                // back to an INSERT.
                                foreach (InfoTableMax Itm in OpContext._DicInfoCodeMax.Values)
                                {
                                    DbCommand FichierComm = SqlConnection.CreateCommand();

                                    if (Itm.Insert)
                                    {
                                        FichierComm.CommandText = String.Format("INSERT INTO maxcodebarre (type, max_code) VALUES ('{0}', '{1}')", Itm.Type, Itm.Max);

                                        try
                                        {
                                            if (FichierComm.ExecuteNonQuery() == 0) throw new UEG_Exception(16777221, FichierComm.CommandText);
                                        }
                                        catch (Exception x)
                                        {
                                            throw new UEG_Exception(x, 16777221, FichierComm.CommandText);
                                        }
                                    }
                                    else
                                    {
                                        FichierComm.CommandText = String.Format("UPDATE maxcodebarre SET max_code = '{1}' WHERE type = '{0}'", Itm.Type, Itm.Max);

                                        try
                                        {
                                            if (FichierComm.ExecuteNonQuery() == 0) throw new UEG_Exception(16777221, FichierComm.CommandText);
                                        }
                                        catch (Exception x)
                                        {
                                            FichierComm.CommandText = String.Format("INSERT INTO maxcodebarre (type, max_code) VALUES ('{0}', '{1}')", Itm.Type, Itm.Max);

                                            try
                                            {
                                                if (FichierComm.ExecuteNonQuery() == 0) throw new UEG_Exception(x, 16777221, FichierComm.CommandText);
                                            }
                                            catch (Exception r)
                                            {
                                                throw new UEG_Exception(r, 16777221, FichierComm.CommandText);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception R)
                            {
                                // A rolled-back attempt must not announce delayed jobs, so the
                                // flag is cleared before rethrowing.
                                HaveOperationDelayed = false;

                                try
                                {
                                    // Unsent packets are cancelled before the rollback; any error
                                    // from either step is swallowed so the original exception R is
                                    // the one rethrown.
                                    _AnnulBuffer();
                                    SqlTransaction.Rollback();
                                }
                                catch { }

                                // Setting the local to null makes the finally pass null to
                                // _FinalizeTransaction, which then skips its whole commit section.
                                SqlTransaction = null;
                                
                                OperationTraitment.Logs.Warning(R);
                                
                                throw R;
                            }
                            finally
                            {
                                // Runs on success and on failure alike; on success this call
                                // performs the numbering and the commit, and an error from it
                                // reaches the catch below.
                                _FinalizeTransaction(OperationTraitment, OpContext, SqlConnection, SqlTransaction, NotReload);
                            }

                            if (HaveOperationDelayed)
                            {
                                //On envoi le signal de traiter les opérations.
                                Environment.Daemon.OnNewDelayedOperations();
                            }

                            // Results collected by every operation executed in this attempt,
                            // returned only after the commit has succeeded.
                            return OpContext.Results;
                        }
                        catch (Exception r)
                        {
                            // Only errors raised before the commit can cause a retry; once
                            // _CommitDone is set, any error is rethrown.
                            if (!OpContext._CommitDone)
                            {
                                // The PostgresException is first searched in the whole exception,
                                // then in its inner exception; only code 40P01 sets Retry, and
                                // every other error is rethrown below.
                                PostgresException outPE = (PostgresException)UEG_Exception.ContainsExceptionType(r, typeof(PostgresException));

                                if (outPE == null || r.InnerException != null)
                                    outPE = (PostgresException)UEG_Exception.ContainsExceptionType(r.InnerException, typeof(PostgresException));

                                if ((outPE != null) && (outPE != null) && (DataZalvaren.CodeErreur(outPE) == "40P01"))
                                    Retry = true;
                            }

                            if (Retry)
                            {
                                Token.SetProgress("attente pour réessai...");

                                // Waits 50 ms, then the loop starts a new transaction and reads
                                // the stored lines again from the first one.
                                System.Threading.Thread.Sleep(50);
                            }
                            else
                                throw;
                        }
                    }
                }
                finally
                {
                    // Deletes the file or clears the memory list; the dictionary entry itself
                    // stays until RollBackTransaction or the 24-hour sweep in BeginTransaction
                    // removes it.
                    if (Ft != null) Ft.DeleteFile();
                }

            return null;
        }

        /// <summary>
        /// Annule les paquets déjà conçus mais pas encore envoyés.
        /// </summary>
        internal static void _AnnulBuffer()
        {
            Instructions.AppeleMoiApresRestauration();
        }

        /// <summary>
        /// Finalise une transaction.
        /// </summary>
        /// <param name="FinalizeTraitment"></param>
        /// <param name="OpContext"></param>
        /// <param name="SqlConnection"></param>
        /// <param name="SqlTransaction"></param>
        /// <param name="NotReload"></param>
        /// <returns></returns>
        private static NoReturns _FinalizeTransaction(ProgressTraitment FinalizeTraitment, EspaceOperation OpContext, DbConnection SqlConnection, IDbTransaction SqlTransaction, bool NotReload)
        {
            ReplicationDaemon Daemon = OpContext.Environment.Daemon;

            // A null transaction means the caller has already rolled back, so numbering, commit,
            // signalling and triggers are all skipped.
            if (SqlTransaction != null)
            {
                try
                {
                    using (ProgressTraitment.DoLogToken Token = FinalizeTraitment.Doing("Enregistrement {0} opération(s)", OpContext.GeneratedOps.Count))
                    {
                        try
                        {
                            Token.SetProgress("génération OA/OPID");

                            //Commiting
                            foreach (GenedOps Go in OpContext.GeneratedOps)
                            {
                                SQLDirectReader SqlR = null;

                                // Ca peut arriver dans le cas des opérations différées !
                                if (Go.OPID == 0)
                                {
                                    // Zero OPID case: both a new OPID and a new OA are drawn, and
                                    // both are written to the row identified by PKID. Example:
                                    // PKID 812 with OPID 0 gets UPDATE operations SET op_id =
                                    // <new>, oa = <new> WHERE pk_id = 812.
                                    Go.OPID = Daemon.GetNewOPID(FinalizeTraitment, SqlConnection);
                                    Go.OA = Daemon.GetNewOA(FinalizeTraitment, SqlConnection, Go.Priority);
                                    
                                    SqlR = new SQLDirectReader(SqlConnection, String.Format("UPDATE operations SET op_id = {1}, oa = {2} WHERE pk_id = {0}", Go.PKID, Go.OPID, Go.OA));
                                }
                                else
                                {
                                    // A job that kept its OPID only receives a new OA, drawn for
                                    // its own priority.
                                    Go.OA = Daemon.GetNewOA(FinalizeTraitment, SqlConnection, Go.Priority);

                                    SqlR = new SQLDirectReader(SqlConnection, String.Format("UPDATE operations SET oa = {1} WHERE pk_id = {0}", Go.PKID, Go.OA));
                                }

                                SqlR.Execute(FinalizeTraitment);
                            }

                            // The block is checked again right before the commit, so a block set
                            // while the operations were executing still stops the commit and sends
                            // control to the rollback below.
                            if (_GeneralBlockOpSync && Blocked(OpContext.Environment.Daemon.Environment.NUR))
                                throw new Exception(LoadResources.LoadPack.Translate("Les nouvelles opérations de réplication sont rejetées jusqu'à la fin de la synchronisation !"));

                            Token.SetProgress("COMMIT");

                            SqlTransaction.Commit();
                            // From here on, _ExecuteAllOperations no longer retries on a deadlock.
                            OpContext._CommitDone = true;

                            //Il faut que la couche précédente ne tente pas de faire un rollback !
                            SqlTransaction = null;

                            // Groups directions by priority so each (priority, direction) pair is
                            // signalled once. Example: ops (P1, Inner), (P1, Inner) and (P1,
                            // another way) produce two SignalNewOperations calls for P1.
                            Dictionary<RepCommon.Constantes.RepPriorities, HashSet<RepJob.OperationWay>> Dicod = new Dictionary<RepCommon.Constantes.RepPriorities, HashSet<RepJob.OperationWay>>();

                            foreach (GenedOps Go in OpContext.GeneratedOps)
                            {
                                // After the commit, each OA is passed to ConfimOA, and
                                // LocalReplicationMap for the priority and the NUR part of the
                                // OPID is set to the OPID's ID part.
                                Daemon.ConfimOA(Go.Priority, Go.OA);
                                Daemon.LocalReplicationMap[Go.Priority, OpIdUtils.NUR(Go.OPID)] = OpIdUtils.ID(Go.OPID);

                                if (!Dicod.ContainsKey(Go.Priority)) Dicod.Add(Go.Priority, new HashSet<RepJob.OperationWay>());

                                if (!Dicod[Go.Priority].Contains(Go.OpWay)) Dicod[Go.Priority].Add(Go.OpWay);
                            }

                            //Pas forcément une seule ! LocalIn ET LocalOut
                            foreach (KeyValuePair<RepCommon.Constantes.RepPriorities, HashSet<RepJob.OperationWay>> Kvp in Dicod)
                            {
                                foreach (RepJob.OperationWay Ow in Kvp.Value)
                                {
                                    Daemon.SignalNewOperations(Kvp.Key, Ow, OpContext.Environment.IdSlot);
                                }
                            }

                            OpContext.GeneratedOps.Clear();
                        }
                        catch
                        {
                            //On annule le Commit sur pb de 40P01 par exemple :
                            //Npgsql.PostgresException (0x80004005): 40P01: deadlock détecté

                            if (SqlTransaction != null)
                            {
                                try
                                {
                                    Token.SetProgress("ROLLBACK");
                                    //On annule les paquets pas encore envoyés !
                                    _AnnulBuffer();
                                    SqlTransaction.Rollback();
                                }
                                catch (Exception)
                                {
                                    //Ca arrive si une connexion est fermé par pqexec.cpp pqReadData() read() result=0, errno=0, waiting=1
                                    Daemon.SqlPool.CloseConnections(FinalizeTraitment);
                                }
                            }

                            // On failure, every OA already drawn is still passed to ConfimOA;
                            // entries whose OA is still 0 never received one and are skipped.
                            foreach (GenedOps Go in OpContext.GeneratedOps)
                                if (Go.OA != 0) Daemon.ConfimOA(Go.Priority, Go.OA);

                            throw;
                        }
                        Token.SetProgress("Fin");

                        Daemon._PublishStats(OpContext._Stats);
                        OpContext.Results.ListMagic.Clear();
                        // ListMagic is emptied, then refilled only for reload transactions, so a
                        // NotReload commit returns an empty list.
                        if (!NotReload) OpContext.Results.ListMagic.AddRange(OpContext._ListMagic);

                        // Triggers run only after a successful commit, in their own
                        // ContexteReplicateur on the same connection, for every operation _Execute
                        // registered. Caches for all tables named by those operations'
                        // instructions are then invalidated.
                        if (OpContext._TriggersCtx != null)
                        {
                            using (FinalizeTraitment.Doing("Exécution des déclencheurs opérations"))
                            using (ContexteReplicateur TriggerCtx = new ContexteReplicateur(FinalizeTraitment, OpContext.Environment, SqlConnection))
                            {
                                foreach (Operation Op in OpContext._TriggersCtx.Operations)
                                    Daemon._ExecuteTriggersOn(TriggerCtx, OpContext._TriggersCtx, Op);

                                Daemon._FinalizeTriggersOn(TriggerCtx, OpContext._TriggersCtx);

                                // Les caches qui dépendent des tables écrites sont à relire.
                                Daemon.Caches.Invalidate(TriggerCtx, OpContext._TriggersCtx.Operations.SelectMany(o => o.Instructions.Select(i => i.Table)), true);
                            }
                        }
                    }
                }
                finally
                {
                    // Sent from the finally, so delayed jobs inserted by this attempt are
                    // announced even when a step after the commit throws.
                    if (OpContext.HaveOperationDelayed) Daemon.OnNewDelayedOperations();
                }
            }

            if (OpContext.HaveCallsAfterCommit)
            {
                // Delegates queued in OpContext.CallsAfterCommit are called in their list order
                // after the commit section.
                foreach (EspaceOperation.DelegateToCall Dtc in OpContext.CallsAfterCommit)
                {
                    Dtc.Call();
                }
            }

            if (OpContext.HaveInstrsAfterCommit)
            {
                // Jobs kept for after the commit are stored for later one by one, then the daemon
                // is told once.
                foreach (RepJob j in OpContext.JobsAfterCommit)
                    j.StoreForLater(FinalizeTraitment, OpContext.Environment, SqlConnection);

                Daemon.OnNewDelayedOperations();
            }

            return OpContext.Results;
        }

        public override string ToString()
        {
            return _Job.ToString();
        }

        /// <summary>
        /// La connexion à la base de données.
        /// </summary>
        internal DbConnection _SqlConnection;

        /// <summary>
        /// L'environnement.
        /// </summary>
        internal RepEnvironment _Environment;

        /// <summary>
        /// La connexion à la base de données.
        /// </summary>
        public DbConnection SqlConnection
        {
            get
            {
                return _SqlConnection;
            }
        }

        /// <summary>
        /// L'environnement.
        /// </summary>
        public RepEnvironment Environment
        {
            get
            {
                return _Environment;
            }
        }

        internal bool _ForceAutoIDMax = false;

        internal bool _ForceIDMax = false;

        /// <summary>
        /// Exécute l'opération.
        /// </summary>
        /// <param name="OperationTraitment">Le traitement.</param>
        /// <param name="OpContext">L'information de retour.</param>
        /// <param name="SqlConnection">La base de données à mettre à jour.</param>
        /// <param name="SqlTransaction">La transaction associée.</param>
        private void _Execute(ProgressTraitment OperationTraitment, EspaceOperation OpContext, DbConnection SqlConnection, IDbTransaction SqlTransaction)
        {
            // Set before anything else: each instruction's _WriteSql receives this operation, and
            // the SqlConnection and Environment properties return these values while the
            // instructions run.
            _EspaceOperation = OpContext;
            _Environment = OpContext.Environment;
            _SqlConnection = SqlConnection;

            using (ProgressTraitment.DoLogToken Token = OperationTraitment.Doing("Traitement opération «{0}»", ToString()))
            try
            {
                // Refused before any write when another thread holds the block for this daemon's
                // NUR.
                if (_GeneralBlockOpSync && Blocked(OpContext.Environment.Daemon.Environment.NUR))
                    throw new Exception(LoadResources.LoadPack.Translate("Les nouvelles opérations de réplication sont rejetées jusqu'à la fin de la synchronisation !"));

                Token.SetProgress("initialisation");

                _Environment.Daemon._StatsOperations(this);

                // Reset on every run and set true only when the job already exists with nothing
                // left to replay.
                DejaTraitee = false;

                _OperationProgressTraitment = OperationTraitment;
    
                // Both max dictionaries of the shared EspaceOperation are emptied before this
                // operation writes anything.
                _EspaceOperation._DicInfoTableMax.Clear();
                _EspaceOperation._DicInfoCodeMax.Clear();

                //On supprime le flag.
                _Job.F = _Job.F & ~OperationFlag.InstructionsDone & ~OperationFlag.DejaTraitee;

                Token.SetProgress("vérification existence opération");

                // Exists reports through this flag which kind of replay an already stored job
                // still needs.
                OperationFlag TraitementDeUneExistance = 0;

                //Si l'opération n'est pas en bdd ou si il y a une erreur dans la base, on l'ajoute
                if (!_Job.Exists(_OperationProgressTraitment, _Environment.Daemon, _SqlConnection, out TraitementDeUneExistance))
                {
                    // On fusionne l'opération avec les instructions de base
                    // On ajoute l'opération dans la bdd
                    for (int i = 0; i < Instructions.Count; i++)
                    {
                        Instruction Inst = Instructions[i];

                        Token.SetProgress("écriture {0}", Inst.Table);

                        Inst._WriteSql(this, Version, OpContext.Results);
                    }

                    Token.SetProgress("écriture opération");

                    // OA is reset before the insert; _FinalizeTransaction later gives the row a
                    // new OA for the job's priority.
                    _Job.OA = 0;

                    Token.SetProgress("validation opération");

                    if (!DisableTriggers)
                        _EspaceOperation._TriggersCtx.Register(this, OpContext.Results);

                    ulong OperationId = _Job._InsertBase(_OperationProgressTraitment, _Environment, _SqlConnection, _EspaceOperation._OpWay, _EspaceOperation._Stats, true);

                    // Queued for _FinalizeTransaction with the id returned by _InsertBase and the
                    // job's own Id, so only the OA is renumbered there unless that Id is 0.
                    _EspaceOperation.GeneratedOps.Add(new GenedOps(this.Priority, OperationId, _Job.Id, _EspaceOperation._OpWay));
                }
                else
                {
                    //Si l'opération existe mais qu'il reste des instructions à jouer
                    if (TraitementDeUneExistance == OperationFlag.TraitementVersionPlusRecente || TraitementDeUneExistance == OperationFlag.TraitementInstructionEnPlus)
                    {
                        Token.SetProgress("traitement des instructions");

                        for(int i =0;i< this.Instructions.Count;i++)
                            this.Instructions[i]._WriteSql(this, Version, OpContext.Results);

                        Token.SetProgress("Validation opération");

                        if (!DisableTriggers)
                            _EspaceOperation._TriggersCtx.Register(this, OpContext.Results);

                        Token.SetProgress("mise à jour de l'opération");
                        //On met juste les instructions à jour pour ne pas recréer l'opération seulement si l'opération existe déjà
                        _Job._UpdateBase(_OperationProgressTraitment, _Environment, _SqlConnection, _EspaceOperation._OpWay, true);
                    }
                    else
                    {
                        // Any other existing job is left untouched in the database and only
                        // logged.
                        DejaTraitee = true;

                        OperationTraitment.Logs.Info(
                            "Opération «{0}» existante : pas de mise à jour de la base!",
                            ToString());
                    }
                }

            }
            catch (Exception e)
            {
                // Rolls back right away; if the rollback itself fails, the connection and the
                // daemon's pool connections are closed. The catch in _ExecuteAllOperations
                // attempts a rollback again and ignores its error.
                try
                {
                    _AnnulBuffer();
                    SqlTransaction.Rollback();
                }
                catch
                {
                    try
                    {
                        _SqlConnection.Close();
                    }
                    catch { }

                    OpContext.Environment.Daemon.SqlPool.CloseConnections(OperationTraitment);
                }

                e.Data.Add("no_op", ToString());
                throw e;
            }
        }

        /// <summary>
        /// Excluded from both binary and XML serialization, so it is never carried through a
        /// transaction file; when true, _Execute skips the trigger registration.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public bool DisableTriggers;  

        /// <summary>
        /// Result of the last _Execute: true when the job was already stored and nothing was
        /// replayed.
        /// </summary>
        public bool DejaTraitee;  

        public const double CurrentBaseVersion = 0.0;

        /// <summary>
        /// One pending counter write: Insert picks INSERT or UPDATE, Table with Max fill maxtable,
        /// and Type with Max fill maxcodebarre; the values are placed into the SQL text as quoted
        /// strings.
        /// </summary>
        public class InfoTableMax
        {
            public bool Insert;
            public int Type;
            public String Table = "";
            public String Max = "";

            public InfoTableMax()
            {
            }
        }

        #region Gestion du blocage général des opérations de synhro

        /// <summary>
        /// True while at least one NUR is blocked; the checks in _Execute and _FinalizeTransaction
        /// test it first and only then call Blocked.
        /// </summary>
        private static bool _GeneralBlockOpSync = false;
        /// <summary>
        /// Maps a NUR to the one thread still allowed to create operations for it.
        /// </summary>
        private static Dictionary<int, Thread> _BlockOpSyncData = new Dictionary<int,Thread>();

        /// <summary>
        /// Adds or replaces the authorized thread. Example: after BlockAllOpExceptThisThread(5,
        /// T1), Blocked(5) is false on T1 and true on any other thread; a second call with T2 hands
        /// the right to T2.
        /// </summary>
        public static void BlockAllOpExceptThisThread(int NUR, Thread AuthorizedThread)
        {
            lock (_BlockOpSyncData)
            {
                if (!_BlockOpSyncData.ContainsKey(NUR))
                    _BlockOpSyncData.Add(NUR, AuthorizedThread);
                else
                    _BlockOpSyncData[NUR] = AuthorizedThread;

                _GeneralBlockOpSync = _BlockOpSyncData.Count > 0;
            }
        }

        /// <summary>
        /// An unknown NUR is ignored; the general flag drops to false once the last block is
        /// removed.
        /// </summary>
        public static void DeblockAllOp(int NUR)
        {
            lock (_BlockOpSyncData)
            {
                if (_BlockOpSyncData.ContainsKey(NUR))
                    _BlockOpSyncData.Remove(NUR);

                _GeneralBlockOpSync = _BlockOpSyncData.Count > 0;
            }
        }

        /// <summary>
        /// False for the authorized thread itself and for a NUR that has no entry.
        /// </summary>
        public static bool Blocked(int NUR)
        {
            lock (_BlockOpSyncData)
            {
                if (_BlockOpSyncData.ContainsKey(NUR) && _BlockOpSyncData[NUR] != Thread.CurrentThread)
                    return true;

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Holds one named transaction's lines, first in a memory list and then in an append file
        /// once their total length reaches TailleBuffer; a null _BufferMemoire means file mode.
        /// AddOperation writes to it, _ExecuteAllOperations reads it back line by line, and
        /// rollback or the sweep closes and deletes it.
        /// </summary>
        private class FileTransation
        {
            /// <summary>
            /// 10,485,760 = 10 × 1024 × 1024. It is compared with the sum of string lengths, so it
            /// counts characters rather than encoded bytes, and it also sets the StreamWriter
            /// buffer size.
            /// </summary>
            public const int TailleBuffer = 10485760; //10 méga

            private StreamWriter _Writer = null;

            public readonly string NameFileComplete = "";

            private List<string> _BufferMemoire = null;

            private int _Taille = 0;

            private int _Cpt = 0;
            private int _CptNotification = 0;
            public DateTime DateDAdd = DateTime.MinValue;
            private TALDABEXSlot Slot;

            /// <summary>
            /// Refreshed on creation, on every written line and when a commit reader is opened; the
            /// sweep in BeginTransaction measures inactivity from DateDAdd.
            /// </summary>
            public void Action()
            {
                DateDAdd = DateTime.UtcNow;
            }

            public FileTransation(string NameFileComplete, string NameFile)
            {
                this.NameFileComplete = NameFileComplete; 

                _NameFile = NameFile;

                _BufferMemoire = new List<string>();

                Action();
            }

            public void WriteLine(string ligne)
            {
                if (_BufferMemoire != null)
                {
                    _BufferMemoire.Add(ligne);
                    _Taille += ligne.Length;

                    // Example: lines of 4, 4 and 3 MiB of characters stay in memory after the
                    // first two (8 MiB) and trigger the spill on the third (11 MiB); all three go
                    // to the file, and every later line is written straight to _Writer.
                    if (_Taille >= TailleBuffer)
                    {
                        // Opened in append mode and kept open as _Writer until Close or
                        // CreateCommitReader.
                        StreamWriter SWTmp = new StreamWriter(NameFileComplete, true, UTF8Encoding.UTF8, TailleBuffer);

                        if (_BufferMemoire.Count > 0)
                        {
                            foreach (string s in _BufferMemoire)
                                SWTmp.WriteLine(s);
                        }

                        _Writer = SWTmp;
                        _BufferMemoire = null;
                    }
                }
                else
                    _Writer.WriteLine(ligne);

                Action();
            }

            public void Close()
            {
                // In memory mode only the list is dropped, because no file has been written yet.
                if (_BufferMemoire != null)
                {
                    _BufferMemoire = null;
                    return;
                }
                _Writer.Close();
            }

            private DateTime _DateRef = DateTime.MinValue;

            /// <summary>
            /// _DateRef starts the one-second clock for notices. In memory mode reading restarts at
            /// index 0; in file mode the writer is flushed and closed so the reader sees every
            /// line.
            /// </summary>
            public void CreateCommitReader(TALDABEXSlot Slot)
            {
                Action();

                _DateRef = DateTime.UtcNow;
                _CptNotification = 0;

                this.Slot = Slot;

                if (_BufferMemoire != null)
                {
                    _Cpt = 0;
                    return;
                }

                // After a first call the writer is already closed and its BaseStream is null, so a
                // retried commit skips the flush; closing it again is allowed.
                if (_Writer.BaseStream != null) _Writer.Flush();

                _Writer.Close();

                _StreamReader = new StreamReader(NameFileComplete, UTF8Encoding.UTF8);
            }

            public void DeleteFile()
            {
                // In memory mode there is no file to delete, so only the list is emptied.
                if (_BufferMemoire != null)
                {
                    _BufferMemoire.Clear();
                    return;
                }

                File.Delete(NameFileComplete);
            }

            private StreamReader _StreamReader = null;
            private string _NameFile = "";

            public void CloseCommitReader()
            {
                if (_StreamReader != null)
                {
                    _StreamReader.Close();

                    _StreamReader = null;
                }
            }

            /// <summary>
            /// Counts every read. Once more than one second has passed since CreateCommitReader and
            /// a Slot was given, every read sends a notice with the transaction name and the count.
            /// Example: the 500th line read 1.2 s in sends "500".
            /// </summary>
            public string CommitReaderRead(ProgressTraitment OperationTraitment)
            {
                _CptNotification++;

                if ((DateTime.UtcNow - _DateRef).TotalSeconds > 1 && Slot != null)
                    Slot.SendPacket(OperationTraitment, TALDABEXPacket.BuildNotice(_NameFile, _CptNotification.ToString()));

                if (_BufferMemoire != null)
                    return _BufferMemoire[_Cpt++];

                return _StreamReader.ReadLine();
            }

            /// <summary>
            /// True once every memory line has been returned, or at the end of the file in file
            /// mode; CreateCommitReader must be called first.
            /// </summary>
            public bool EndOfStream
            {
                get
                {
                    if (_BufferMemoire != null)
                        return _Cpt >= _BufferMemoire.Count;

                    return _StreamReader.EndOfStream;
                }
            }
        }
    }

    /// <summary>
    /// A CollectionClass of uint values that adds nothing to its base class.
    /// </summary>
    public class TLiens : CollectionClass<uint>
    {
        public TLiens()
        {
        }
    }

}
