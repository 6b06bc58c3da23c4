/*
 * Puts a list of numbers into quarantine in one statement. The table's Quarantaine column is set
 * to the chosen type for every row whose internal key is in the mapped list. After the update the
 * instruction marks itself Replicateur, writes its child instructions and records a NoReturn.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

using RepCommon;

using LoadResources;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction de mis en quarantaine des numeros indiqués
    /// </summary>
    public class InstQuarantaineMasse : InstructionDelete
    {
        protected TypeQuarantaine _Quarantaine = TypeQuarantaine.Quarantaine;
        /// <summary>
        /// Spécifie le type de quarantaine à appliquer ,par défaut quarantaine site.
        /// </summary>
        [DefaultValue(TypeQuarantaine.Quarantaine)]
        [XmlAttribute("TQuarantaine")]
        public TypeQuarantaine Quarantaine { get { return _Quarantaine; } set { _Quarantaine = value; } }

        
        protected List<string> _ListNo = new List<string>();
        /// <summary>
        /// The setter replaces the list, and the constructor stores the caller's list without
        /// copying it.
        /// </summary>
        public List<string> ListNo { get { return _ListNo; } set { _ListNo = value; } }

        /// <summary>
        /// Constructeur.
        /// </summary>
        public InstQuarantaineMasse() : base() { }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="Numeros"></param>
        public InstQuarantaineMasse(string table, List<string> Numeros, TypeQuarantaine Quarantaine)
            : base(table, "")
        {
            _Quarantaine = Quarantaine;
            _ListNo = Numeros;
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="Numeros"></param>
        public InstQuarantaineMasse(string table, List<string> Numeros)
            : this(table,Numeros, TypeQuarantaine.Quarantaine) { }

        /// <summary>
        /// Crée une requête sql à partir des fields
        /// </summary>
        protected internal override string _SqlQuery()
        {
            // The numbers go through TraitementMasseMappage before being joined into the IN list,
            // and the quarantine type is written as its integer value.
            return string.Format("UPDATE {1} SET Quarantaine = {0} WHERE {2} IN({3})", (int)_Quarantaine, _Table, _ChampInterne, StringSQL.GenerationIN( TraitementMasseMappage(_ListNo)));
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            string sql = "";
            try
            {
                this._InitEnvironement(Operation);

                NoReturn No = new NoReturn(this, this._Table);


                using (System.Data.Common.DbCommand cmd = this._Operation._SqlConnection.CreateCommand())
                {
                    cmd.CommandText = this._SqlQuery();
                    // An update that matches no row is not an error; it is only logged as
                    // information.
                    if (cmd.ExecuteNonQuery() == 0)
                        this._Operation._OperationProgressTraitment.Logs.Info("Aucun numéro trouvé dans la liste de la table {0}", this._Table, this._Numero);
                }


                this.TypeInstruction = TypeInstruction.Replicateur;
                if (base.Instructions.Count != 0)
                {
                    foreach (object I in base.Instructions)
                    {
                        ((Instruction)I)._WriteSql(Operation, Version, NoReturns);
                    }
                }
                NoReturns.Add(No);

            }
            catch (Exception err)
            {
                // Any failure, including one inside a child instruction, is rethrown wrapped in a
                // UEG_Exception, and the NoReturn is then not added.
                throw new logger.UEG_Exception(err, 0, sql);
            }
        }
    }
}
