/*
 * Resets the synchronisation requests of the replicators. Every row of rep_sync is deleted, and
 * when DoSync is set, one new request row is inserted for each replicator not in quarantine. All
 * commands run on the operation's connection set up by _InitEnvironement. The instruction then
 * reports itself as an Update through its NoReturn.
 */
using RepCommon;
using System;
using System.ComponentModel;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Demande de resynchronisation des réplicateurs
    /// </summary>
    public class InstGeneralResync : InstructionInsert
    {
        /// <summary>
        /// Serializers that honour DefaultValue, such as XmlSerializer, leave this member out when
        /// it is false, and a missing value reads back as false, which means clear only.
        /// </summary>
        [DefaultValue(false)]
        public bool DoSync;

        public InstGeneralResync()
        {
            _Table = "rep_sync";
        }

        public InstGeneralResync(bool DoSync) : this()
        {
            this.DoSync = DoSync;
        }

        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }


        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn SqlReturn = new NoReturn(this, Table);

            System.Data.Common.DbCommand C1 = this._Operation._SqlConnection.CreateCommand();
            // The delete runs whether or not DoSync is set, so with DoSync false the instruction
            // only empties the table.
            C1.CommandText = "DELETE FROM rep_sync";
            C1.ExecuteNonQuery();
            C1.Dispose();

            if (DoSync)
            {
                // All identifiers are read and the reader closed before any insert runs, so no
                // insert is issued while the reader is still open on the same connection.
                System.Collections.Generic.List<string> ListReplicateur = new System.Collections.Generic.List<string>();
                //on cherche la liste des replicateurs
                var Com1 = _Operation._SqlConnection.CreateCommand();
                Com1.CommandText = "SELECT no_rep_replicateur FROM rep_replicateur AS r WHERE r.quarantaine = 0";
                System.Data.IDataReader Reader = new DataZalvaren(Com1.ExecuteReader());
                {
                    try
                    {
                        while (Reader.Read())
                        {
                            ListReplicateur.Add(Reader.GetString(0));
                        }
                    }
                    finally
                    {
                        Reader.Close();
                        Com1.Dispose();
                    }
                }

                //pour chaque replicateur, on envoi une instruction pour se lancer
                foreach (string ReplicateurTemp in ListReplicateur)
                {
                    var Com = _Operation._SqlConnection.CreateCommand();
                    // Each row gets one UTC timestamp for both date_request and date_modif, and
                    // the integer value of RequestSync as text for its state. Example: two active
                    // replicators give two rows.
                    string DateRequest = StringSQL.FormatSQLDate(DateTime.Now.ToUniversalTime());
                    Com.CommandText = $"INSERT INTO rep_sync (no_rep_replicateur, date_request, date_modif, state, no_rep_sync) VALUES ('{ReplicateurTemp}', '{DateRequest}', '{DateRequest}', '{Convert.ToString(Convert.ToInt32(RepSyncStates.RequestSync))}', '{CalNoInterne()}')";
                    Com.ExecuteNonQuery();
                    Com.Dispose();
                }
            }

            TypeInstruction = TypeInstruction.Update;
            NoReturns.Add(SqlReturn);
        }
    }
}
