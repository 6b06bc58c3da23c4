/*
 * Dialog that edits a TOptionLPT: the parallel port's name, chosen among LPT1 to LPT3. Only OK
 * writes the choice back to the option.
 */
using System;
using System.Windows.Forms;
using Port;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace SPMWindowsForm
{
    public class SaisieParamLPT : AvForm.VForm
    {
        private readonly TOptionLPT _OptionLPT;
        private readonly VComboBox vComboBoxPort = new VComboBox { Name = "vComboBoxPort" };

        public SaisieParamLPT(TOptionLPT OptionLPT)
        {
            _OptionLPT = OptionLPT;
            Text = LoadResources.LoadPack.Translate("Paramétrage parallèle (LPT/ECP)");
            vComboBoxPort.DropDownStyle = ComboBoxStyle.DropDownList;
            vComboBoxPort.Items.AddRange(new object[] { "LPT1", "LPT2", "LPT3" });
            vComboBoxPort.SelectedItem = OptionLPT.PortName;
            if (vComboBoxPort.SelectedIndex < 0)
            {
                vComboBoxPort.SelectedIndex = 0;
            }
            SaisiePort.Disposer(this, new[] { new Tuple<string, Control>(LoadResources.LoadPack.Translate("&Port"), vComboBoxPort) }, vOk_Click);
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            _OptionLPT.PortName = (string)vComboBoxPort.SelectedItem;
            Close();
        }
    }

    /// <summary>
    /// Mise en page commune des dialogues de port : une ligne libellé + contrôle par réglage,
    /// puis Valider et Annuler.
    /// </summary>
    internal static class SaisiePort
    {
        public static void Disposer(AvForm.VForm Fenetre, Tuple<string, Control>[] Lignes, EventHandler Valider)
        {
            int y = 12;
            foreach (Tuple<string, Control> ligne in Lignes)
            {
                Fenetre.Controls.Add(new VLabel { Text = ligne.Item1, Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
                ligne.Item2.Location = new System.Drawing.Point(140, y);
                ligne.Item2.Width = 180;
                Fenetre.Controls.Add(ligne.Item2);
                y += 28;
            }
            VButtonTemplate vOk = new VButtonTemplate { Name = "vOk", ButtonTemplate = VButtonTemplateType.Validate, Text = "&Valider", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(164, y + 8), Size = new System.Drawing.Size(75, 23) };
            VButtonTemplate vAnnule = new VButtonTemplate { Name = "vAnnule", ButtonTemplate = VButtonTemplateType.Cancel, Text = "&Annuler", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(245, y + 8), Size = new System.Drawing.Size(75, 23) };
            vOk.Click += Valider;
            vAnnule.Click += delegate { Fenetre.Close(); };
            Fenetre.Controls.Add(vOk);
            Fenetre.Controls.Add(vAnnule);
            Fenetre.AcceptButton = vOk;
            Fenetre.CancelButton = vAnnule;
            Fenetre.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Fenetre.ClientSize = new System.Drawing.Size(332, y + 43);
        }
    }
}
