/*
 * Saisie du port d'un paramètre : son titre (Info), la liste des types de port et ce qui
 * désigne le port choisi, avec un bouton qui ouvre la fenêtre de réglage du type (PortUI,
 * choisie selon le type réel de l'option). Changer de type ou fermer la fenêtre de réglage
 * lève EventApresValidation. TypeTest est le type d'essai du port, gardé pour l'appelant.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Port;
using Parametrage.PortUI;
using ZalvarenControl;

namespace Parametrage.Controls
{
    public class ControlParamPort : VUserControl
    {
        private readonly VLabel _Info = new VLabel { Location = new Point(0, 4), Size = new Size(100, 20), AutoEllipsis = true };
        private readonly AvComboBoxEnum vComboType = new AvComboBoxEnum { Name = "vComboType", Location = new Point(104, 0), Width = 144, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly VLabel _Designation = new VLabel { Location = new Point(0, 26), Size = new Size(216, 18), AutoEllipsis = true, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        private readonly VButton vButtonRegler = new VButton { Name = "vButtonRegler", Text = "...", Location = new Point(220, 23), Size = new Size(28, 21), Anchor = AnchorStyles.Top | AnchorStyles.Right };

        public int TypeTest;

        public SerialiseurOption SerialiseurOption = new SerialiseurOption();

        public event EventHandler EventApresValidation;

        public ControlParamPort()
        {
            vComboType.Enumeration = typeof(TypeDePort).AssemblyQualifiedName;
            Controls.Add(_Info);
            Controls.Add(vComboType);
            Controls.Add(_Designation);
            Controls.Add(vButtonRegler);
            vComboType.SelectionChangeCommitted += vComboType_SelectionChangeCommitted;
            vButtonRegler.Click += (s, e) => Regler();
        }

        public string Info
        {
            get { return _Info.Text; }
            set { _Info.Text = value; }
        }

        public void AfficheDonnee()
        {
            TOptionPort option = SerialiseurOption?.OptionPort ?? new TOptionPort();
            vComboType.SelectedItem = option.TypeDePort;
            _Designation.Text = option.Designation;
            vButtonRegler.Enabled = option.TypeDePort != TypeDePort.Aucun;
        }

        private void vComboType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (SerialiseurOption == null)
            {
                SerialiseurOption = new SerialiseurOption();
            }
            SerialiseurOption.OptionPort = TOptionPort.Creer((TypeDePort)vComboType.SelectedItem);
            AfficheDonnee();
            EventApresValidation?.Invoke(this, EventArgs.Empty);
            Regler();
        }

        /// <summary>
        /// Ouvre la fenêtre de réglage de l'option ; à sa fermeture, l'affichage est remis à jour
        /// et EventApresValidation levé.
        /// </summary>
        private void Regler()
        {
            TOptionPort option = SerialiseurOption?.OptionPort;
            if (option == null || option.TypeDePort == TypeDePort.Aucun)
            {
                return;
            }
            EventHandler apres = null;
            apres = delegate
            {
                option.ApresParentReactive -= apres;
                AfficheDonnee();
                EventApresValidation?.Invoke(this, EventArgs.Empty);
            };
            option.ApresParentReactive += apres;
            // Les méthodes d'extension se lient au type déclaré : le type réel choisit ici la fenêtre.
            Form fenetre = FindForm();
            switch (option)
            {
                case TOptionIPP ipp: ipp.Param(fenetre); break;
                case TOptionIP ip: ip.Param(fenetre); break;
                case TOptionPrinterDriver pilote: pilote.Param(fenetre); break;
                case TOptionLPT lpt: lpt.Param(fenetre); break;
                case TOptionRS232 rs232: rs232.Param(fenetre); break;
                case TOptionUSB usb: usb.Param(fenetre); break;
            }
        }
    }
}
