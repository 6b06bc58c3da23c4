using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Listes;
using norroZo.Parametre;
using Parametrage.Controls;
using Parametrage.PortUI;
using Port;
using SPMWindowsForm;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Tests.Parametrage
{
    /// <summary>
    /// Les fenêtres de réglage des ports d'impression (sous Xvfb).
    /// </summary>
    [Collection("Base")]
    public class PortsTests
    {
        private static T Ouverte<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Single();
        }

        private static Control Controle(Form Fenetre, string Nom)
        {
            return Fenetre.Controls.Find(Nom, true).Single();
        }

        internal static ToolStripItem Menu(Poste.FenetrePrincipale Principale, string Titre)
        {
            return Principale.Menu.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).Single(i => i.Text == Titre);
        }

        private static void Cliquer(Control Fenetre, string Nom)
        {
            ((Button)Fenetre.Controls.Find(Nom, true).Single()).PerformClick();
        }

        [Fact]
        public void ChaqueTypeDePortOuvreSaFenetreEtRendSesReglages()
        {
            using (Form parent = new Form())
            {
                parent.Show();

                TOptionIPP ipp = new TOptionIPP();
                ipp.Param(parent);
                SaisieParamIPP fenetreIPP = Ouverte<SaisieParamIPP>();
                Controle(fenetreIPP, "vTextBox1").Text = "pas une adresse";
                Cliquer(fenetreIPP, "vOk");
                Assert.False(fenetreIPP.IsDisposed);
                Controle(fenetreIPP, "vTextBox1").Text = "ipp://127.0.0.1:631/printers/etiquettes";
                Cliquer(fenetreIPP, "vOk");
                Assert.Equal("ipp://127.0.0.1:631/printers/etiquettes", ipp.PortName);
                Assert.True(parent.Enabled);

                TOptionPrinterDriver pilote = new TOptionPrinterDriver();
                pilote.Param(parent);
                SaisieParamDriver fenetrePilote = Ouverte<SaisieParamDriver>();
                Assert.Equal(PrinterSettings.InstalledPrinters.Count, ((BrowseMemKeyValue)Controle(fenetrePilote, "browse")).Liste.Count);
                ((BrowseMemKeyValue)Controle(fenetrePilote, "browse")).Liste = new System.Collections.Generic.List<System.Tuple<string, object>> { System.Tuple.Create<string, object>("Etiquettes", "Etiquettes") };
                fenetrePilote.Selected = System.Tuple.Create<string, object>("Etiquettes", "Etiquettes");
                Assert.Equal("Etiquettes", pilote.PrinterName);
                Cliquer(fenetrePilote, "vButtonTemplateCancel");
                Assert.Equal("Aucune", pilote.PrinterName);

                TOptionLPT lpt = new TOptionLPT();
                lpt.Param(parent);
                ((ComboBox)Controle(Ouverte<SaisieParamLPT>(), "vComboBoxPort")).SelectedItem = "LPT2";
                Cliquer(Ouverte<SaisieParamLPT>(), "vOk");
                Assert.Equal("LPT2", lpt.PortName);

                TOptionUSB usb = new TOptionUSB { DiversUSB = "un pilote disparu" };
                usb.Param(parent);
                Cliquer(Ouverte<SaisieParamUSB>(), "vOk");
                Assert.Equal("Aucun", usb.DiversUSB);

                // Depuis la fenêtre principale : le contrôle d'un port ouvre la fenêtre du type choisi.
                using (Poste.FenetrePrincipale principale = new Poste.FenetrePrincipale())
                {
                    principale.Show();
                    Menu(principale, "Port d'impression").PerformClick();
                    ControlParamPort controle = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<ControlParamPort>()).Single();
                    int validations = 0;
                    controle.EventApresValidation += delegate { validations++; };
                    ComboBox type = (ComboBox)controle.Controls.Find("vComboType", true).Single();
                    type.SelectedItem = TypeDePort.RS232;
                    typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(type, new object[] { System.EventArgs.Empty });
                    SaisieParamRS232 fenetreRS232 = Ouverte<SaisieParamRS232>();
                    ((ComboBox)Controle(fenetreRS232, "vComboBoxVitesse")).SelectedItem = 19200;
                    ((ComboBox)Controle(fenetreRS232, "vComboBoxParite")).SelectedItem = Parity.Even;
                    Cliquer(fenetreRS232, "vOk");
                    TOptionRS232 rs232 = (TOptionRS232)controle.SerialiseurOption.OptionPort;
                    Assert.Equal(19200, rs232.Vitesse);
                    Assert.Equal(Parity.Even, rs232.Parite);
                    Assert.Equal(2, validations);
                        Assert.Equal(19200, ((TOptionRS232)SerialiseurOption.Parse(controle.SerialiseurOption.ToString()).OptionPort).Vitesse);
                }
            }
        }

        [Fact]
        public void LeChoixDImprimanteOffreUnBoutonParImprimanteReglee()
        {
            ParamsSet set = new ParamsSet();
            set.AddParam(new Param("Imprimantes", "ParamsIEltron", "Imprimante", ParamType.TYP_PORT, new SerialiseurOption(), ParamLocation.Local, ""));
            for (int n = 0; n < IP.NbImprimante; n++)
            {
                set.AddParam(new Param("Imprimantes", "ParamsIEltron" + n, "Imprimante", ParamType.TYP_PORT, new SerialiseurOption(), ParamLocation.Local, ""));
                set.AddParam(new Param("Imprimantes", "ParamsIEltronLibelle" + n, "Libellé", ParamType.UStart, "", ParamLocation.Local, ""));
            }
            MetierParametre valeurs = new MetierParametre(set, null, "", "");
            valeurs.SetValue("ParamsIEltron1", new SerialiseurOption { OptionPort = new TOptionIP { PortName = "socket://127.0.0.1:9100/" } });
            valeurs.SetValue("ParamsIEltronLibelle1", "Étiquettes");
            LienSGBDM.SGBDM.Parametres = valeurs;
            try
            {
                using (Poste.FenetrePrincipale principale = new Poste.FenetrePrincipale())
                {
                    principale.Show();
                    Menu(principale, "Choix d'une imprimante d'étiquettes").PerformClick();
                    SelectionImprimantes choix = Ouverte<SelectionImprimantes>();
                    Assert.Equal(new[] { "Défaut", "Étiquettes" }, choix.Controls.OfType<Button>().Select(b => b.Text).OrderBy(t => t));
                    choix.Controls.OfType<Button>().Single(b => b.Text == "Étiquettes").PerformClick();
                    Assert.Equal(DialogResult.OK, choix.DialogResult);
                    Assert.Equal("socket://127.0.0.1:9100/", ((TOptionIP)choix.Port).PortName);
                    Assert.Equal("Étiquettes", choix.Libelle);
                }
            }
            finally
            {
                LienSGBDM.SGBDM.Parametres = new ParametresParDefaut();
            }
        }
    }
}
