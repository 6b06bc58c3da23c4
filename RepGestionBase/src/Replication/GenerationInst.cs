/*
 * Base type for generation instructions. Its constructors forward the table and fields to
 * InstructionIU, and both of its SQL steps throw, so a subclass must override _WriteSql to do any
 * work, as GenPlan does with a deferred instruction.
 */
using RepCommon;
using RepGestionSQL;
using System;
using System.Xml.Serialization;


namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction orienter génération
    /// </summary>
    public class GenerationInst : InstructionIU
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public GenerationInst() : base() { }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="Field"></param>
        public GenerationInst(string Table, Field[] Field)
            : base(Table, Field)
        {
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="Fields"></param>
        public GenerationInst(string Table, Fields Fields)
            : base(Table, Fields)
        {
        }

        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// This is reached only when a subclass does not override the write step.
        /// </summary>
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
