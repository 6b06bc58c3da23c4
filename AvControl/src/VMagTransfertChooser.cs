/*
 * Dialog where the user picks a sending and a receiving store in two lookup fields; OK validates
 * both and only then exposes their numbers through SelectedEmetteur and SelectedRecepteur with
 * DialogResult OK.
 */
using System;
using System.Windows.Forms;
using TemplateObjet;

namespace AvControl
{
    public partial class VMagTransfertChooser : AvForm.VForm
    {
        private long _noEmet;
        private long _noRecep;
        public VMagTransfertChooser()
        {
            InitializeComponent();
        }

        public long SelectedEmetteur
        {
            get { return _noEmet; }
        }

        public long SelectedRecepteur
        {
            get { return _noRecep; }
        }
        private void vButtonTemplateOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;

            bool Mauvais = false;
            // Both checks always run, so each field gets its own validation; any failure returns
            // with DialogResult Cancel and the previous numbers unchanged.
            if (!avRechFileMagE.CheckMustExist(true))
                Mauvais = true;
            if (!avRechFileMagR.CheckMustExist(true))
                Mauvais = true;
            
            if (Mauvais)
                return;

            _noEmet = avRechFileMagE.ChoixNo;
            _noRecep = avRechFileMagR.ChoixNo;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void vButtonTemplateCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
