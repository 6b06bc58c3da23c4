/*
 * Travail du service qui transforme en modèles les fiches en attente dans tmpmodele
 * (UtilitaireTmpModele.Traitement), mis en file par l'importation.
 */
using System;
using NetworkLayer.Comm;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace mellaNia.Utilitaire
{
    public class TravailTmpModele : RepQueuedWork
    {
        public override void Run(ProgressTraitment workingTraitment, TALDABEXDaemon parentDaemon, DateTime ExecutionDate)
        {
            using (ContexteReplicateur ctx = ((ReplicationDaemon)parentDaemon).CreateContext(workingTraitment))
            {
                UtilitaireTmpModele.Traitement(ctx);
            }
        }
    }
}
