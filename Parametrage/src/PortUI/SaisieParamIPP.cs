/*
 * Edits a TOptionIPP in the same way. PortName fills the text box, and OK hands the parsed Uri to
 * SetUri before closing.
 */
using System;
using System.Windows.Forms;
using Port;
using NetworkLayer;
using ZalvarenControl;
using AvForm;
using LoadResources;

namespace Parametrage.PortUI
{
    public partial class SaisieParamIPP : VForm
	{
        private TOptionIPP _OptionIPP = null;
		public SaisieParamIPP()
		{
			InitializeComponent();
		}
        public SaisieParamIPP(TOptionIPP OptionIPP)
            : this()
        {
            _OptionIPP = OptionIPP;
            vTextBox1.Text = _OptionIPP.PortName;
        }

        private void vAnnule_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            try
            {
                this._OptionIPP.SetUri(new Uri(this.vTextBox1.Text));
                this.Close();
            }
            catch 
            {
                // new Uri throws on text that is not an absolute URI; the dialog then stays open
                // and the text box is flagged.
                new VCtrlHotSpot(vTextBox1,150994947);
            }
        }
    }
}
