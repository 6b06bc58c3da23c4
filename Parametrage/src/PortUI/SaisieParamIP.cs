/*
 * Dialog that edits a TOptionIP's address. The text box starts with the option's PortName, and OK
 * parses the text as a Uri and passes it to SetUri.
 */
using System;
using System.Windows.Forms;
using Port;
using NetworkLayer;
using ZalvarenControl;
using LoadResources;
using AvForm;

namespace Parametrage.PortUI
{
    public partial class SaisieParamIP : VForm
	{
        private TOptionIP _OptionIP=null;
		public SaisieParamIP()
		{
			InitializeComponent();
		}
        public SaisieParamIP(TOptionIP OptionIP)
            : this()
        {
            _OptionIP = OptionIP;
            vTextBox1.Text = _OptionIP.PortName;
        }

        private void vAnnule_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            try
            {
                this._OptionIP.SetUri(new Uri(this.vTextBox1.Text));
                this.Close();
            }
            catch
            {
                // On any exception the dialog stays open and the text box is marked. A parse
                // failure means SetUri is never called.
                new VCtrlHotSpot(vTextBox1, 150994947);
            }
        }
    }
}
