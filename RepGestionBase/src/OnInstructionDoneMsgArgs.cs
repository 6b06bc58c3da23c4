using System.Collections.Generic;
using System.Data.Common;

using RepGestionBase.Replication;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// Cette classe est retournée à chaque instruction qui etait similaire et ou les triggers ont été inhibés... Ainsi, on peux assurer le maintient des tables annexes ou autres
    /// </summary>
    public class OnInstructionDoneMsgArgs : OnHandlerMsgArgs
    {
        /// <summary>Numero de l'instruction</summary>
        public readonly NoReturn No;
        /// <summary>Permet de creer une instance du tite</summary>
        /// <param name="No"></param>
        /// <param name="SqlConnection"></param>
        /// <param name="OperationTraitment"></param>
        /// <param name="Context"></param>
        public OnInstructionDoneMsgArgs(NoReturn No, DbConnection SqlConnection, ProgressTraitment OperationTraitment, Dictionary<string, object> Context)
            : base(SqlConnection, OperationTraitment, Context)
        {
            this.No = No;
        }
    }


}
