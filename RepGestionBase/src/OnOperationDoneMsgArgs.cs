using System.Collections.Generic;
using System.Data.Common;

using RepGestionBase.Replication;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// Cette classe est retournée lors de l'appelle aux post trigger handler
    /// </summary>
    public class OnOperationDoneMsgArgs : OnHandlerMsgArgs
    {
        /// <summary>Liste des numeros HF gérés dans l'instrution</summary>
        public readonly NoReturns Nos;
        /// <summary>Permet de creer une instance du tite</summary>
        public OnOperationDoneMsgArgs(NoReturns Nos, DbConnection SqlConnection, ProgressTraitment OperationTraitment, Dictionary<string, object> Context)
            : base(SqlConnection, OperationTraitment, Context)
        {
            this.Nos = Nos;
        }
    }
}
