/*
 * Envoi d'instructions au service depuis un écran : le travail (RepJob) part hors du fil de
 * l'interface, dans une fenêtre d'avancement titrée, et la réponse du service est rendue sur le
 * fil de la fenêtre.
 */
using System;
using System.Windows.Forms;
using DesignProgress;
using NetworkLayer.Comm;
using RepClient;
using RepCommon.Constantes;
using RepGestionBase.Replication;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        public static void SendToReplicateur(Form Fenetre, string Titre, RepPriorities Priorite, Action<RepMessage> Reponse, JobTypes Type, Instructions Instructions)
        {
            RepMessage message = null;
            Traitment traitment = new Traitment(Titre);
            traitment.TraitmentProc += (Traitment source, TemplateObjet.ProgressStats stats) =>
            {
                RepJob travail = new RepJob(Instructions) { Priority = Priorite, JobType = Type };
                message = Replicateur.Send(source, TALDABEXPacket.BuildQuery("OPERATION", travail.ToXml()));
            };
            traitment.TraitmentComplete += (Traitment source, Exception erreur, ref bool prise) =>
            {
                if (erreur == null)
                    Reponse?.Invoke(message);
            };
            traitment.BeginExecute(Fenetre);
        }
    }
}
