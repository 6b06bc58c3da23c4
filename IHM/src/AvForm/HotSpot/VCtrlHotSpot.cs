/*
 * Signalement d'une saisie à corriger : une bulle posée sur le contrôle, avec
 * un titre et un texte (ou un numéro de message, montré avec son numéro faute
 * de table des textes), dont la forme dépend du mode (VCtrlHotSpotMode). Le
 * contrôle reçoit le focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm.HotSpot;
using LoadResources;
using logger;

namespace AvForm.HotSpot
{
    public enum VCtrlHotSpotMode
    {
        /// <summary>
        /// Erreur longue : la bulle reste jusqu'à ce que l'utilisateur la ferme ou change de contrôle.
        /// </summary>
        LongError,

        /// <summary>
        /// Alerte brève : la bulle s'efface d'elle-même.
        /// </summary>
        PUISE
    }
}

namespace AvForm
{
    public class VCtrlHotSpot
    {
        private const int DureeBreve = 4000;

        private readonly ToolTip _Bulle;

        /// <summary>
        /// Signale le contrôle avec le message numéroté.
        /// </summary>
        public VCtrlHotSpot(Control Controle, int NoMessage)
            : this(Controle, LoadPack.Translate("Saisie incorrecte"), new UEG_Exception(NoMessage).Message, VCtrlHotSpotMode.PUISE)
        {
        }

        public VCtrlHotSpot(Control Controle, string Titre, string Texte, VCtrlHotSpotMode Mode)
        {
            if (Controle == null || Controle.IsDisposed)
            {
                return;
            }
            _Bulle = new ToolTip
            {
                IsBalloon = true,
                ToolTipIcon = Mode == VCtrlHotSpotMode.LongError ? ToolTipIcon.Error : ToolTipIcon.Warning,
                ToolTipTitle = Titre ?? ""
            };
            Controle.Focus();
            var position = new Point(Controle.Width / 2, Controle.Height);
            if (Mode == VCtrlHotSpotMode.LongError)
            {
                _Bulle.Show(Texte ?? "", Controle, position);
            }
            else
            {
                _Bulle.Show(Texte ?? "", Controle, position, DureeBreve);
            }
            EventHandler fermer = null;
            fermer = delegate
            {
                Controle.Leave -= fermer;
                Controle.Disposed -= fermer;
                _Bulle.Hide(Controle);
                _Bulle.Dispose();
            };
            Controle.Leave += fermer;
            Controle.Disposed += fermer;
        }
    }
}
