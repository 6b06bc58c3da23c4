/*
 * Dialog that lists key/value tuples in a browse control, with a checkbox for mailing the ticket.
 * A valid selection in the list is stored in _Selected and announced through SelectionChanged.
 * Toggling the checkbox calls the browse's OnSelectedIndexChanged, so that listeners can also pick
 * up the new Email value. OK records the current valid selection and closes; Cancel closes with
 * DialogResult.Cancel.
 */
using AvForm;
using Listes;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LoadResources;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Parametrage.PortUI
{
    public partial class SaisieParamDriver : VForm
    {
        /// <summary>
        /// Set only by a valid list selection or by OK; the Selected setter never writes it.
        /// </summary>
        Tuple<String, Object> _Selected = null;

        public event EventHandler SelectionChanged;

        public SaisieParamDriver()
        {
            InitializeComponent();
        }

        public SaisieParamDriver(string Explain)
        {
            InitializeComponent();
            vExplainations1.Text = Explain;
        }

        public List<Tuple<String, Object>> Liste
        {
            get
            {
                return browse.Liste;
            }
            set
            {
                browse.Liste = value;
            }
        }
        public Tuple<String, Object> Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                // Only asks the browse to select the entry whose value is value.Item2. The value
                // must not be null, and the getter keeps returning the previous tuple until a
                // selection event replaces it.
                browse.GeneListe(value.Item2);
            }
        }
        public Boolean Email
        {
            get
            {  return vCheckEmail.Checked; }
            set
            {  vCheckEmail.Checked= value; }
        }

        private void vButtonTemplateOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            if (this.browse.SelectValide())
                _Selected = new Tuple<string, object>(((object)browse.SelectedItem.data[0].donnee).ToString(), browse.SelectedItem.data[1].donnee);
            Close();
        }

        private void vButtonTemplateCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void browse_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.browse.SelectValide())
            {
                _Selected = new Tuple<string, object>(((object)browse.SelectedItem.data[0].donnee).ToString(), browse.SelectedItem.data[1].donnee);
                // Raised only after _Selected has been set, so handlers can read Selected.Item2
                // directly; the EventArgs passed are null.
                if (SelectionChanged != null)
                    SelectionChanged(this, null);
            }
        }

        private void vCheckEmail_CheckedChanged(object sender, EventArgs e)
        {
            browse.OnSelectedIndexChanged();
        }
    }
}
