/*
 * Travail mis en file par un service de réplication : à la mise en file
 * (OnEnqueue, qui peut le refuser) puis à son exécution (Run) à la date prévue.
 */
using System;
using System.Data.Common;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepCommon
{
    public abstract class RepQueuedWork
    {
        /// <summary>
        /// Appelé à la mise en file, sur la connexion du contexte qui l'envoie ; faux refuse le travail.
        /// </summary>
        public virtual bool OnEnqueue(ProgressTraitment traitment, DbConnection sqlConnection, TALDABEXDaemon daemon)
        {
            return true;
        }

        /// <summary>
        /// Exécute le travail.
        /// </summary>
        public abstract void Run(ProgressTraitment workingTraitment, TALDABEXDaemon parentDaemon, DateTime ExecutionDate);
    }
}
