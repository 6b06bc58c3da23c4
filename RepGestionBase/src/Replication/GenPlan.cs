/*
 * Defers the purchase plan generation of a critmod. When written as Master with real-time purchase
 * plans enabled, it registers an InstPlantAchat under the PlanAchat tag, built from its own
 * fields, size levels and movement type. It then marks itself Replicateur. It writes no SQL, no
 * child instructions and no NoReturn itself.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using RepCommon;
using RepGestionSQL;
namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction orienter génération plan d'achat
    /// </summary>
    public class GenPlan : GenerationInst
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public GenPlan() : base() { }
        
        #region Variables
        private InstPlantAchat.TypeMouvement _TMvt;
        /// <summary>
        /// Indique le typemouvement qu'on veut générer
        /// </summary>
        public InstPlantAchat.TypeMouvement TMvt { get { return _TMvt; } set { _TMvt = value; } }

        private List<InstPlantAchat.NiveauTaille> _NTailles = new List<InstPlantAchat.NiveauTaille>();

        /// <summary>
        /// Liste des niveaux sans libtaille lors des ventes
        /// </summary>
        public List<InstPlantAchat.NiveauTaille> NTailles { get { return _NTailles; } }
        #endregion

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="Field"></param>
        public GenPlan(Field[] Field, List<InstPlantAchat.NiveauTaille> NTailles, InstPlantAchat.TypeMouvement TMvt)
            : base("critmod", Field)
        {
            // The caller's list is stored as a reference, not copied, so later changes to that
            // list are seen here.
            _NTailles = NTailles;
            _TMvt = TMvt;
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="Fields"></param>
        public GenPlan(Fields Fields, List<InstPlantAchat.NiveauTaille> NTailles, InstPlantAchat.TypeMouvement TMvt)
            : base("critmod", Fields)
        {
            _NTailles = NTailles;
            _TMvt = TMvt;
        }

        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            this._Operation = Operation;
            
            if(TypeInstruction == TypeInstruction.Master 
                && Operation._Environment.UserParams.LocalComportement.PlanAchatTempReel)
            {
                // The remaining arguments are passed to AddDifferer as given. Nothing is deferred
                // when the option is off or the instruction is not Master.
                AddDifferer(TagOperation.PlanAchat, new InstPlantAchat(this.Fields, this._NTailles, this._TMvt).NewIdReplicateur(), "", false, 30);
            }

            
            // The type is set in every case, so writing the instruction again never defers a
            // second plan.
            this.TypeInstruction = TypeInstruction.Replicateur;
                
        }
    }
}
