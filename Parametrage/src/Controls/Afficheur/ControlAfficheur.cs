/*
 * Saisie des commandes d'un afficheur client, sous un cadre titré : séquences d'initialisation
 * et d'effacement (EventApresValidation quand l'une est validée) et de placement au début
 * des deux lignes (EvChangePosition quand l'une est validée).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RepCommon.Constantes.Afficheur;
using ZalvarenControl;

namespace Parametrage.Controls.Afficheur
{
    public class ControlAfficheur : VUserControl
    {
        private readonly VGroupBox _Cadre = new VGroupBox { Dock = DockStyle.Fill };
        private readonly VTextBox vTextInitialisation = new VTextBox { Name = "vTextInitialisation" };
        private readonly VTextBox vTextEffacement = new VTextBox { Name = "vTextEffacement" };
        private readonly VTextBox vTextLigne1 = new VTextBox { Name = "vTextLigne1" };
        private readonly VTextBox vTextLigne2 = new VTextBox { Name = "vTextLigne2" };

        public event EventHandler EventApresValidation;

        public event EventHandler EvChangePosition;

        public ControlAfficheur()
        {
            Controls.Add(_Cadre);
            Ligne(0, LoadResources.LoadPack.Translate("Initialisation"), vTextInitialisation, () => EventApresValidation);
            Ligne(1, LoadResources.LoadPack.Translate("Effacement"), vTextEffacement, () => EventApresValidation);
            Ligne(2, LoadResources.LoadPack.Translate("Début de ligne 1"), vTextLigne1, () => EvChangePosition);
            Ligne(3, LoadResources.LoadPack.Translate("Début de ligne 2"), vTextLigne2, () => EvChangePosition);
        }

        private void Ligne(int Rang, string Libelle, VTextBox Saisie, Func<EventHandler> Evenement)
        {
            _Cadre.Controls.Add(new VLabel { Text = Libelle, Location = new Point(8, 22 + Rang * 28), Size = new Size(110, 20), AutoEllipsis = true });
            Saisie.Location = new Point(120, 19 + Rang * 28);
            Saisie.Width = 120;
            Saisie.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Saisie.Validated += (s, e) => Evenement()?.Invoke(this, EventArgs.Empty);
            _Cadre.Controls.Add(Saisie);
        }

        public override string Text
        {
            get { return _Cadre.Text; }
            set { _Cadre.Text = value; }
        }

        public Commandes Commandes
        {
            get
            {
                return new Commandes
                {
                    Initialisation = vTextInitialisation.Text,
                    Effacement = vTextEffacement.Text,
                    PositionLigne1 = vTextLigne1.Text,
                    PositionLigne2 = vTextLigne2.Text
                };
            }
            set
            {
                Commandes commandes = value ?? new Commandes();
                vTextInitialisation.Text = commandes.Initialisation;
                vTextEffacement.Text = commandes.Effacement;
                vTextLigne1.Text = commandes.PositionLigne1;
                vTextLigne2.Text = commandes.PositionLigne2;
            }
        }
    }
}
