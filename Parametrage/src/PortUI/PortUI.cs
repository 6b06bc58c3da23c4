/*
 * Extension methods that open the settings dialog for each kind of port option. Each one builds
 * the dialog from the option object, forwards the dialog's ApresParentReactive event to the
 * option's OnApresParentReactive, and then passes Parent to ShowOwned. The printer-driver overload
 * works differently. It fills the dialog with the installed printer names itself, and writes the
 * user's choices back to the option from a SelectionChanged handler instead of handing the option
 * to the dialog.
 */
using System;
using Port;
using AvForm;
using ZalvarenControl;
using System.Windows.Forms;
using SPMWindowsForm;
using LoadResources;
using System.Collections.Generic;

namespace Parametrage.PortUI
{
    public static class PortUI
    {
        #region OptionPort
		public static void Param( this global::Port.TOptionPort b, Form Parent)
		{
		}
		public static void Param( this global::Port.TOptionPrinterDriver b, Form Parent)
		{
            SaisieParamDriver p = new SaisieParamDriver(LoadPack.Translate("Choisissez une imprimante à utiliser"));
            List<Tuple<string, object>> l = new List<Tuple<string, object>>();
            // InstalledPrinters yields printer names, and each name is added as both key and
            // value, so Item2 of any selection is the printer name itself.
            foreach (string s in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                l.Add(new Tuple<string, object>(s, s));
            }
            p.Liste = l;

            // The string "Aucune" stands for no printer chosen, so in that case nothing is
            // preselected in the list.
            if (b.PrinterName != "Aucune")
                p.Selected = new Tuple<string,object>(b.PrinterName, b.PrinterName);
            p.Email= b.Email;
            string nomAvant = b.PrinterName;
            bool emailAvant = b.Email;
            // PrinterName and Email are written on every valid selection, so the option holds the
            // last choice made; Cancel puts back the values the option had when the dialog opened.
            p.SelectionChanged += delegate(object sender2, EventArgs e2)
            {
                SaisieParamDriver sp = (SaisieParamDriver)sender2;
                b.PrinterName = (string)sp.Selected.Item2;
                b.Email = sp.Email;
            };
            p.ApresParentReactive += delegate(Object sender, EventArgs e)
            {
                if (p.DialogResult == DialogResult.Cancel)
                {
                    b.PrinterName = nomAvant;
                    b.Email = emailAvant;
                }
                b.OnApresParentReactive();
            };
           
            p.ShowOwned(Parent);
		}
        public static void Param(this global::Port.TOptionIPP b, Form Parent)
        {
            SaisieParamIPP p = new SaisieParamIPP(b);
            p.ApresParentReactive += delegate(Object sender, EventArgs e) { b.OnApresParentReactive(); };
            p.ShowOwned(Parent);
        }
        public static void Param(this global::Port.TOptionIP b, Form Parent)
        {
            SaisieParamIP p = new SaisieParamIP(b);
            p.ApresParentReactive += delegate(Object sender, EventArgs e) { b.OnApresParentReactive(); };
            p.ShowOwned(Parent);
        }

        public static void Param(this global::Port.TOptionLPT b, Form Parent)
        {
            SaisieParamLPT p = new SaisieParamLPT(b);
            p.ApresParentReactive += delegate(Object sender, EventArgs e) { b.OnApresParentReactive(); };
            p.ShowOwned(Parent);
        }
        public static void Param(this global::Port.TOptionRS232 b, Form Parent)
        {
            SaisieParamRS232 p = new SaisieParamRS232(b);
            p.ApresParentReactive += delegate(Object sender, EventArgs e) { b.OnApresParentReactive(); };
            p.ShowOwned(Parent);
        }
        public static void Param(this global::Port.TOptionUSB b, Form Parent)
        {
            SaisieParamUSB p = new SaisieParamUSB(b);
            p.ApresParentReactive += delegate(Object sender, EventArgs e) { b.OnApresParentReactive(); };
            p.ShowOwned(Parent);
        }
        
        #endregion OptionPort
    }
}
