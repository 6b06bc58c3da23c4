/*
 * Runs a stored SQL command template, with an optional internal number, as a replication
 * instruction whose two values travel as the XML attributes ComSQL and No. _WriteSql first puts
 * the internal number into Fields under the ChampInterne() name, so _SqlQuery can put it in place
 * of {0} in the template. The instruction then runs, switches to Update and writes its child
 * instructions before its own return entry is added to NoReturns.
 */
using RepCommon;
using System;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction contenant une commande sql
    /// </summary>
    public class InstCommande : InstructionIU
    {
        /// <summary>
        /// This is a composite format template where {0} receives the internal field value, so any
        /// literal braces in the SQL must be doubled or String.Format throws a FormatException.
        /// </summary>
        private string _CommandeSQL = "";

        [XmlAttribute("ComSQL")]
        public string CommandeSQL
        {
            get => _CommandeSQL;
            set => _CommandeSQL = value;
        }
        private string _No_Interne = "";

        [XmlAttribute("No")]
        public string No_Interne
        {
            get => _No_Interne;
            set => _No_Interne = value;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public InstCommande() { }
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="CommandeSQL"></param>
        public InstCommande(string Table, string CommandeSQL) 
        {
            _Table = Table;
            _CommandeSQL = CommandeSQL;
        }
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="Table">table</param>
        /// <param name="CommandeSQL">commande sql</param>
        /// <param name="No_Interne">numero interne</param>
        public InstCommande(string Table, string CommandeSQL, string No_Interne)
            : this(Table, CommandeSQL)
        {
            _No_Interne = No_Interne;
        }
        /// <summary>
        /// Retourne la commande sql
        /// </summary>
        /// <returns></returns>
        protected internal override string _SqlQuery() { return String.Format(CommandeSQL, Fields.ValeurChamp(ChampInterne())); }
        /// <summary>
        /// Retourne sql
        /// </summary>
        /// <param name="Operation">opération</param>
        /// <param name="Version">version</param>
        /// <param name="NoReturns">pas de retour</param>
		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn SqlReturn = new NoReturn(this, Table);
            // An empty number adds no field, so {0} is filled from whatever Fields already holds
            // under that name. Example: template "... WHERE no_x = '{0}'" with No_Interne "42"
            // gives "... WHERE no_x = '42'".
            if (_No_Interne != "")
                Fields.Add(new Field(ChampInterne(), _No_Interne));
            _ChangeNumeroKey();
            _Execute();
            TypeInstruction = TypeInstruction.Update;
            if (Instructions.Count > 0)
            {
                foreach (Instruction Inst in Instructions)
                    Inst._WriteSql(Operation, Version, NoReturns);
            }
            NoReturns.Add(SqlReturn);

        }

    }
}
