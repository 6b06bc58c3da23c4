/*
 * Runs a plugin named by its type and writes the instructions it returns. The type is looked up by
 * name, created with its parameterless constructor and used through IInstructionPlugin. The
 * instructions returned by Run are written in order, and the plugin's log is stored as XML in a
 * NoReturn for ULogInfo.
 */
using System;
using System.Collections.Generic;
using logger;
using RepCommon;
using TemplateObjet.API;


namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction de plugin d'instruction permettant d'écrire et de créer des instructions pour la synchronisation
    /// </summary>
    public class InstructionTache : Instruction
    {

        public List<string> Tables { get { return _Tables; } }


        private object[] _Args = null;

        private string _PlugIn = "";
        public string PlugIn { get { return _PlugIn; } set { _PlugIn = value; } }
        /// <summary>
        /// Obtient les arguments du plugin
        /// </summary>
        public object[] Args { get { return _Args; } set { _Args = value; } }

        private List<string> _Tables = new List<string>();
        /// <summary>
        /// Constructeur.
        /// </summary>
        public InstructionTache()
        {
        }

        public InstructionTache(string Plugin, params object[] Args)
        {
            _PlugIn = Plugin;
            _Args = Args;
        }

        public InstructionTache(string Plugin, string[] Tables, params object[] Args) : this(Plugin, Args)
        {
            InitialisationTable(Tables);
        }
        /// <summary>
        /// Permet d'initialiser les tables à mettre à jour.
        /// </summary>
        /// <param name="Tables"></param>
        public void InitialisationTable(params string[] Tables)
        {
            // The first table becomes this instruction's table and the rest go into Tables.
            // Example: ["a", "b", "c"] gives table a and Tables [b, c]. Tables are appended on
            // each call rather than replaced, and an empty array throws at Tables[0].
            this._Table = Tables[0];
            
            foreach (string table in Tables)
            {
                _Tables.Add(table);
            }
            _Tables.RemoveAt(0);
        }

        protected internal override string _SqlQuery()
        {
            throw new NotSupportedException();
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn No = new NoReturn(this, "ULogInfo");
            No.Tag = null;

            // This first lookup ignores case, whereas the search through loaded assemblies below
            // is case-sensitive.
            Type plugtype = Type.GetType(_PlugIn,false,true);
            if (plugtype == null)
            {
                //Ce n'est pas une dll c# on va chercher dans les assembly déjà chargé.
                foreach (System.Reflection.Assembly ass in AppDomain.CurrentDomain.GetAssemblies())
                {
                    plugtype = ass.GetType(_PlugIn);
                    if (plugtype != null)
                        break;
                }
            }
            if(plugtype == null)
                throw new UEG_Exception(16777364);

            // A type that does not implement IInstructionPlugin gives null here and is rejected
            // with the same error as a missing type. A failure inside the constructor is not
            // wrapped by the try below.
            IInstructionPlugin plugIn = Activator.CreateInstance(plugtype) as IInstructionPlugin;

            if (plugIn == null)
                throw new UEG_Exception(16777364);
            // Errors raised while the plugin runs or while its instructions are written are
            // wrapped with the plugin's treatment name. No_Interne is set to 1 and the NoReturn is
            // added only when everything succeeds.
            try
            {
                foreach(Instruction inst in  plugIn.Run(Operation, this, _Args))
                {
                    inst._WriteSql(Operation, Version, NoReturns);        
                }
                No.Tag = plugIn.ULogInfo.ToXml();
                No.No_Interne = 1;
            }
            catch (Exception e)
            {
                throw new UEG_Exception(e, 16777365, plugIn.GetTraitmentName());
            }

            NoReturns.Add(No);

        }
    }
}
