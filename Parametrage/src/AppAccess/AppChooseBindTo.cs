/*
 * Dialog that asks who should receive the access code for pairing an application. It opens with
 * the application's profile number already listed as a recipient. OK closes it and sets IsOk only
 * when the recipient list is not empty. After the dialog closes, callers read IsOk and
 * Destinataires.
 */
using norroZo.Core;
using System;
using System.Windows.Forms;
using ZalvarenControl;
using RepGestionBase;
using RepCommon;
using RepMetier;
using LienSGBDM;
using Listes.Vue;
using TemplateRecord;
using IOLicence;
using norroZo;
using LoadResources;
using logger;

namespace Parametrage.AppAccess
{
    internal partial class AppChooseBindTo : AvForm.VForm
    {
        public bool IsOk { get; set; }
        /// <summary>
        /// Read live from the recipient control each time, so it reflects edits made up to the
        /// moment it is read.
        /// </summary>
        public string Destinataires { get { return vDestinataires.GetDestinatairesList(); } }

        public AppChooseBindTo()
        {
            InitializeComponent();
        }

        public AppChooseBindTo(MetierAppAccess app) : this()
        {
            this.Text = string.Format("Association {0}", app.GetAppAccessTitle());
            vDestinataires.AddDestinataireWithNo(app.GetAppAccessNoProfil().ToString());
        }


        private void vButtonTemplateOk_Click(object sender, EventArgs e)
        {
            if (this.Destinataires != "")
            {
                this.IsOk = true;
                this.Close();
            }
            else
            {
                // The dialog stays open, and IsOk stays false.
                ULog.AppLog.Error("Vous n'avez pas sélectionné de destinataire !");
            }
        }
    }
}
