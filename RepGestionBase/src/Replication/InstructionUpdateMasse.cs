/*
 * Updates many rows of one table in one statement, either by matching the internal key against a
 * list of numbers or by using a WHERE format string supplied by the caller. Numbers are mapped
 * before the SQL is built. On the Replicateur side the update may also queue a follow-up update
 * for real-time replication, unless cascading was stopped through IInstructionCascade.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using RepGestionSQL;
using RepCommon;

using TemplateObjet.API;
using TemplateObjet.Compare;
using System.Data.SqlClient;

using LoadResources;
using logger;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    [Serializable]
    public class InstructionUpdateMasse : InstructionIU, IInstructionCascade
    {

        /// <summary>
        /// A composite format string for the WHERE clause: {0} receives the mapped list, and {1}
        /// onward receive the mapped INumbers.
        /// </summary>
        protected string _Condition = "";
        public string Condition { get { return _Condition; } set { _Condition = value; } }


        protected Field[] _INumbers = new Field[0];
        /// <summary>
        /// Permet d'associer à chaque numéro correspondant au critere where indiquée,le champ et le numéro souhaité.
        /// Examples ne changer que le numéro du magasin et ne pas mettre les codes <br/>
        /// No_Specifique_Client = Env_UP.Specifique(RepClient_a.Operation.AUTOGENERE.CreateNumeroInterne(),&quot;No_specifique&quot;);<br/>
        /// Write_InstructionIU(RepClient_a.Operation, Article, 0,new string[]{" WHERE No_Interne = {1}"},new Field[]{Env_UP.Specifique(No_Specifique_Client, "No_Magasin", RepClient_a.Frame.Ag_Trans.Table_Article),new Field("No_Specifique", No_Specifique_Client)});
        /// </summary>
        public Field[] INumbers { get { return _INumbers; } set { _INumbers = value; } }
        /// <summary>
        /// Rebuilt on every _WriteSql from ListNo and INumbers, so it is not serialized.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore()]
        protected string[] _IMappedNo = new string[0];
		
        
		
		protected List<string> _ListNo = new List<string>();
        public List<string> ListNo { get { return _ListNo; } set { _ListNo = value; } }

        /// <summary>
        /// Cleared by StopCascade; when false, no real-time follow-up update is queued.
        /// </summary>
        public bool MAJUpdate = true;

        public InstructionUpdateMasse()
        {
        }

        /// <summary>
        /// These two constructors keep the caller's list as is, while the two constructors below
        /// copy its numbers into the instruction's own list, which throws on a null list.
        /// </summary>
        public InstructionUpdateMasse(string table, Field[] fields, List<string> Numeros)
            : base(table, fields)
        {
            _ListNo = Numeros;
        }

        public InstructionUpdateMasse(string table, Fields fields, List<string> Numeros)
            : base(table, fields)
        {
            _ListNo = Numeros;
        }
        public InstructionUpdateMasse(string table, Fields fields, List<string> Numeros, string Condition, Field[] no_internes)
            : base(table, fields)
        {
            _ListNo.AddRange(Numeros);
            _Condition = Condition;
            _INumbers = no_internes;
        }
        public InstructionUpdateMasse(string table, Field[] fields, List<string> Numeros, string Condition, Field[] no_internes)
            : base(table, fields)
        {
            _ListNo.AddRange(Numeros);
            _Condition = Condition;
            _INumbers = no_internes;
        }


        /// <summary>
        /// Two instructions are equal when AutoObject.StaticCompareTo returns 0.
        /// </summary>
        public override bool CompareTo(Instruction Instr)
        {
            return AutoObject.StaticCompareTo(this, Instr) == 0;
        }

        protected internal override string _SqlQuery()
        {
            // --- setup the SQL text
            StringBuilder Sql = new StringBuilder();

            Sql.Append("UPDATE ");
            Sql.Append(_Table);
            Sql.Append(" SET ");

            // Each field writes its own assignment through SafeValue, and the trailing ", " after
            // the last field is removed once the loop ends.
            foreach (Field Field in _Fields)
            {
                Field.SafeValue(Sql,_Operation._Environment, _Operation._SqlConnection, false);
                Sql.Append(", ");
            }
            Sql = Sql.Remove(Sql.Length - 2, 2);

            if (_Condition == "")
            {
                // The internal key is matched against ListNo after TraitementMasseMappage, joined
                // by StringSQL.GenerationIN.
                Sql.AppendFormat(" WHERE {0} IN({1})", _ChampInterne, StringSQL.GenerationIN( TraitementMasseMappage(_ListNo)));
            }
            else
            {
                Sql.Append(" WHERE ");
                // Example: Condition "no_magasin = {1}" with one INumbers field gives WHERE
                // no_magasin = <mapped store number>, and {0} would insert the mapped list. This
                // relies on _IMappedNo, which only _WriteSql fills.
                Sql.AppendFormat(_Condition, _IMappedNo);
            }
            return Sql.ToString();

        }


        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {

            _InitEnvironement(Operation);

            NoReturn No = new NoReturn(this, this._Table);

            _ChangeNumeroKey();

            int cptnumber = 1;
            // Slot 0 holds the mapped list, and slots 1 onward hold the INumbers in their order.
            _IMappedNo = new string[_INumbers.Length + 1];
            _IMappedNo[0] = StringSQL.GenerationIN(TraitementMasseMappage(_ListNo));
            foreach(Field f in _INumbers)
            {
                // The first three characters of the field name are dropped to form the third
                // argument of _ReturnRNoInterne; a name shorter than three characters throws.
                string champ = f.Champ.Substring(3);
                _IMappedNo[cptnumber] = _ReturnRNoInterne(f.Champ, f.Value, champ, null);
                // The mapped number also replaces the field's own value.
                f.Value = _IMappedNo[cptnumber];
                cptnumber ++;
            }

            // Replicateur executes directly. Master resolves magic fields first and never queues
            // the follow-up.
            if (TypeInstruction == TypeInstruction.Replicateur)
            {
                _Execute();

                // temps réel
                if (_Operation._Environment.Daemon.IsTLR && MAJUpdate)
                {
                    Fields fields = new Fields();
                    // on ajoute pas un champ dans order si le champ par défaut est un UField (en UF)
                    foreach (Field f in _Fields)
                    {
                        // UFields and the internal key field are left out, and if no field
                        // remains, no follow-up is queued.
                        if (!(f is UField) && f.Champ != _ChampInterne)
                            fields.Add(f);
                    }

                    // on ajoute pas d'instruction si la table ordre ne contient pas DField et UField
                    if (fields.Count > 0)
                    {
                        // The follow-up matches on ListNo only, not on Condition or INumbers. It
                        // copies DNRAM and gets a new replication id.
                        InstructionUpdateMasse ins = new InstructionUpdateMasse(_Table, fields, _ListNo);
                        ins.DNRAM = this.DNRAM;
                        ins.NewIdReplicateur();
                        this.AddUpdate(ins);
                    }
                }
            }
            else
            {
                // mise à jour des champs magic map
                GetUpdateMagicField(Operation, false, null, true);

                _Execute();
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

        /// <summary>
        /// Part of IInstructionCascade: stopping the cascade clears MAJUpdate, which DoCascade then
        /// reports.
        /// </summary>
        public void StopCascade()
        {
            this.MAJUpdate = false;
        }

        public bool DoCascade()
        {

            return this.MAJUpdate;
        }

        public void SetReplicateurInstruction()
        {
            this.TypeInstruction = TypeInstruction.Replicateur;
        }

        public Instruction GetInstruction()
        {
            return this;
        }
        
    }
}
