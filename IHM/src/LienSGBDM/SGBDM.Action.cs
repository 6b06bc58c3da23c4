/*
 * Un travail d'écran fait hors du fil de l'interface, dans un contexte du poste : sa fin est
 * signalée sur le fil de la fenêtre ; une erreur est passée au gestionnaire donné, et celle qu'il
 * ne prend pas est montrée à l'utilisateur.
 */
using System;
using System.Windows.Forms;
using DesignProgress;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>
        /// Lance le travail ; Discret : sans fenêtre d'avancement. Fin est appelée quand il réussit,
        /// Erreur quand il échoue (vrai : l'erreur est prise en charge).
        /// </summary>
        public static void Action(Form Fenetre, Action<ContexteFrontEnd> Travail, Action<Traitment> Fin, Func<Traitment, Exception, bool> Erreur = null, bool Discret = false)
        {
            Traitment traitment = new Traitment(LoadResources.LoadPack.Translate("Traitement"));
            if (Discret)
                traitment.QuietTime = -1;
            traitment.TraitmentProc += (Traitment source, TemplateObjet.ProgressStats stats) =>
            {
                using (ContexteFrontEnd ctx = new ContexteFrontEnd(source))
                    Travail(ctx);
            };
            traitment.TraitmentComplete += (Traitment source, Exception erreur, ref bool prise) =>
            {
                if (erreur == null)
                    Fin?.Invoke(source);
                else if (Erreur != null)
                    prise = Erreur(source, erreur);
            };
            traitment.BeginExecute(Fenetre);
        }
    }
}
