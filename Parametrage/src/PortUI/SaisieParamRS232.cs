/*
 * Dialog that edits a TOptionRS232: the serial port's name (the ports the system reports, else
 * COM1 to COM8), its speed, data bits, parity, stop bits and flow control. Only OK writes the
 * settings back to the option.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Port;
using ZalvarenControl;

namespace SPMWindowsForm
{
    public class SaisieParamRS232 : AvForm.VForm
    {
        private readonly TOptionRS232 _OptionRS232;
        private readonly VComboBox vComboBoxPort = new VComboBox { Name = "vComboBoxPort" };
        private readonly VComboBox vComboBoxVitesse = new VComboBox { Name = "vComboBoxVitesse" };
        private readonly VComboBox vComboBoxBits = new VComboBox { Name = "vComboBoxBits" };
        private readonly VComboBox vComboBoxParite = new VComboBox { Name = "vComboBoxParite" };
        private readonly VComboBox vComboBoxArret = new VComboBox { Name = "vComboBoxArret" };
        private readonly VComboBox vComboBoxFlux = new VComboBox { Name = "vComboBoxFlux" };

        public SaisieParamRS232(TOptionRS232 OptionRS232)
        {
            _OptionRS232 = OptionRS232;
            Text = LoadResources.LoadPack.Translate("Paramétrage série (RS232)");
            string[] ports = SerialPort.GetPortNames();
            Remplir(vComboBoxPort, ports.Length > 0 ? ports : Enumerable.Range(1, 8).Select(n => "COM" + n).ToArray(), OptionRS232.PortName);
            Remplir(vComboBoxVitesse, new object[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 }, OptionRS232.Vitesse);
            Remplir(vComboBoxBits, new object[] { 7, 8 }, OptionRS232.BitsDeDonnees);
            Remplir(vComboBoxParite, Enum.GetValues(typeof(Parity)).Cast<object>().ToArray(), OptionRS232.Parite);
            Remplir(vComboBoxArret, new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two }, OptionRS232.BitsDArret);
            Remplir(vComboBoxFlux, Enum.GetValues(typeof(Handshake)).Cast<object>().ToArray(), OptionRS232.ControleDeFlux);
            SaisiePort.Disposer(this, new[]
            {
                new Tuple<string, Control>(LoadResources.LoadPack.Translate("&Port"), vComboBoxPort),
                new Tuple<string, Control>(LoadResources.LoadPack.Translate("&Vitesse (bauds)"), vComboBoxVitesse),
                new Tuple<string, Control>(LoadResources.LoadPack.Translate("Bits de &données"), vComboBoxBits),
                new Tuple<string, Control>(LoadResources.LoadPack.Translate("P&arité"), vComboBoxParite),
                new Tuple<string, Control>(LoadResources.LoadPack.Translate("Bits d'a&rrêt"), vComboBoxArret),
                new Tuple<string, Control>(LoadResources.LoadPack.Translate("Contrôle de &flux"), vComboBoxFlux)
            }, vOk_Click);
        }

        private static void Remplir(VComboBox Combo, object[] Valeurs, object Actuelle)
        {
            Combo.DropDownStyle = ComboBoxStyle.DropDownList;
            Combo.Items.AddRange(Valeurs);
            Combo.SelectedItem = Actuelle;
            if (Combo.SelectedIndex < 0)
            {
                Combo.SelectedIndex = 0;
            }
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            _OptionRS232.PortName = (string)vComboBoxPort.SelectedItem;
            _OptionRS232.Vitesse = (int)vComboBoxVitesse.SelectedItem;
            _OptionRS232.BitsDeDonnees = (int)vComboBoxBits.SelectedItem;
            _OptionRS232.Parite = (Parity)vComboBoxParite.SelectedItem;
            _OptionRS232.BitsDArret = (StopBits)vComboBoxArret.SelectedItem;
            _OptionRS232.ControleDeFlux = (Handshake)vComboBoxFlux.SelectedItem;
            Close();
        }
    }
}
