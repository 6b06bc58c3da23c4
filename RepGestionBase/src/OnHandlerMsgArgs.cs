using System.Collections.Generic;
using System.Data.Common;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>Permet de créer un objet passé en paramètre aux déclanchements des Triggers ou handler</summary>
    public class OnHandlerMsgArgs
    {
        /// <summary>Permet de recuperer la connexion SQL associée au traitement</summary>
        public readonly DbConnection SqlConnection;
        /// <summary>Permet de recuperer le progressTraitement de l'operation en cours</summary>
        public readonly ProgressTraitment OperationTraitment;
        /// <summary>Contexte associé à l'opération</summary>
        private readonly Dictionary<string, object> Context;

        /// <summary>Permet de creer un nouveau contexte</summary>
        /// <param name="ContextName"></param>
        /// <param name="Context"></param>
        /// <returns></returns>
        public object CreateContext(string ContextName, object Context)
        {
            this.Context.Add(ContextName, Context);
            return Context;
        }
        /// <summary>Permet de recuperer un objet associé à une opération</summary>
        /// <param name="ContextName"></param>
        /// <returns></returns>
        public object GetContext(string ContextName)
        {
            if (Context != null && Context.ContainsKey(ContextName))
            {
                return Context[ContextName];
            }
            return null;
        }

        /// <summary>Permet de créer un objet de type contexte</summary>
        /// <param name="SqlConnection"></param>
        /// <param name="OperationTraitment"></param>
        /// <param name="Context"></param>
        public OnHandlerMsgArgs(DbConnection SqlConnection, ProgressTraitment OperationTraitment, Dictionary<string, object> Context)
        {
            this.SqlConnection = SqlConnection;
            this.OperationTraitment = OperationTraitment;
            this.Context = Context;
        }
    }
}
