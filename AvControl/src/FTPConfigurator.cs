/*
 * Edits a connection URL for FTP, SFTP, IMAP or Google Sheets and can test it. The URL property
 * builds a new VNWURL from the fields, and its setter spreads a VNWURL back into them. The port is
 * written in the host box only when it differs from the default for the chosen server type and SSL
 * mode. The check button logs into the server on a background action. For Google Sheets, it
 * instead calls the Drive client directly and waits for it. Changing the server type relabels the
 * fields and shows or hides them.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Parametre;
using System.IO;
using System.ComponentModel;
using ZalvarenControl;
using LoadResources;
using NetworkLayer.Utilitaires;
using LienSGBDM;
using DesignProgress;
using RepGestionBase;
using logger;

namespace AvControl
{
    public partial class FTPConfigurator : VUserControl
    {
        /// <summary>
        /// Renvoie l'URL en cours
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public VNWURL URL
        {
            get
            {
                // The default port depends on both the server type and the SSL box, so both must
                // be set before this property is read.
                ushort defaultPort = FtpClient.PortDefaut((FtpClient.TypeServeur)avTypeServeur.SelectedItem, vCheckBoxSSL.Checked);
                VNWURL result = new VNWURL();
                string[] sp = vTextBoxHost.Text.Trim().Split(':');
                // With "srv:2121" the host is "srv" and the port is 2121. With "a:b:21" the host
                // is the second-to-last piece, "b".
                if (sp.Length > 1)
                {
                    result.Host = sp[sp.Length - 2];
                    try
                    {
                        // The default is assigned first, so "srv:abc" keeps the default port when
                        // the conversion throws.
                        result.Port = defaultPort; result.Port = (ushort)Convert.ToInt32(sp[sp.Length - 1]);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    result.Host = sp[0];
                    result.Port = defaultPort;
                }

                result.Password = vTextBoxPass.Text;
                result.User = vTextBoxUser.Text;
                result.Protocol = FtpClient.ProtocoleToLibelle((FtpClient.TypeServeur)avTypeServeur.SelectedItem, vCheckBoxSSL.Checked);
                // Backslashes become slashes and a trailing slash is added, so "dir\sub" gives
                // "dir/sub/".
                result.Path = vTextBoxPath.Repertoire.Replace("\\", "/");
                if (!result.Path.EndsWith("/")) result.Path += "/";
                return result;
            }

            set
            {
                if (value == null) return;
                vTextBoxPass.Text = value.Password;
                vTextBoxUser.Text = value.User;
                vTextBoxPath.Repertoire = value.Path;
                bool bSSL = false;
                // The type and SSL box are set before the host, because the port test below uses
                // both.
                avTypeServeur.SelectedItem = (FtpClient.TypeServeur)FtpClient.LibelleToProtocole(value.Protocol, ref bSSL);
                vCheckBoxSSL.Checked = bSSL;
                vTextBoxHost.Text = value.Host.Trim('/');
                // A default port is not shown, so reading the property back gives the same port.
                if (value.Port != FtpClient.PortDefaut((FtpClient.TypeServeur)avTypeServeur.SelectedItem, vCheckBoxSSL.Checked))
                    vTextBoxHost.Text += ":" + Convert.ToString(value.Port);
                vTextBoxPass.UseSystemPasswordChar = !vTextBoxPass.Text.StartsWith("privkey://");
            }
        }

        public FTPConfigurator()
        {
            InitializeComponent();
        }

        private void vButtonCheck_Click(object sender, EventArgs e)
        {
            if ((FtpClient.TypeServeur)avTypeServeur.SelectedItem != FtpClient.TypeServeur.GoogleSheets)
            {
                // The URL is built once here, before the action starts, and the closure uses that
                // object.
                VNWURL url = URL;
                SGBDM.Action(base.FindForm(), (ContexteFrontEnd c) =>
                {
                    // The client takes the proxy settings stored in the user's "ParamsProxy"
                    // parameter.
                    FtpClient cl = new FtpClient((VNWURL.FromString(CurrentUser.Params.GetString("ParamsProxy")))) { URL = url };
                    try
                    {
                        cl.Login(c.ProgressTraitment);
                    }
                    finally
                    {
                        // Closed even when Login throws.
                        cl.Close();
                    }
                },
                delegate (Traitment t)
                {
                    MessageBox.Show(LoadPack.Translate("Félicitations, le serveur est correctement paramétré !"), LoadPack.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }, null, true);
            }
            else
            {
                try
                {
                    // For Google Sheets, the user field holds the account tag that GoogleDrive is
                    // created with.
                    if (URL.User == null || URL.User.Trim() == "")
                    {
                        MessageBox.Show(LoadPack.Translate("Veuillez renseigner une Nom/URL de connexion valide pour tester la connexion au serveur Google Drive !"), LoadPack.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    GoogleDrive gd = new GoogleDrive(URL.User);
                    // Both calls are awaited synchronously, so the success message appears only
                    // after the connection test and a file listing both succeed.
                    gd.TestConnect().GetAwaiter().GetResult();
                    gd.GetFiles("", "sheet", "*").GetAwaiter().GetResult();
                    MessageBox.Show(LoadPack.Translate("Félicitations, le serveur est correctement paramétré !"), LoadPack.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // A failure is only logged here, and no message box is shown.
                    ULog.AppLog.Error(ex, "Une erreur est survenue lors du test de connexion au serveur");
                }
            }
        }

        private void vTextBoxPass_TextChanged(object sender, EventArgs e)
        {
            vTextBoxPass.UseSystemPasswordChar = !vTextBoxPass.Text.StartsWith("privkey://");
        }

        private void avTypeServeur_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch ((FtpClient.TypeServeur)avTypeServeur.SelectedItem)
            {
                case FtpClient.TypeServeur.FTPPassif:
                case FtpClient.TypeServeur.SFTP:
                // Any type other than IMAP or GoogleSheets gets the FTP layout.
                default:
                    vLabel1.Text = LoadPack.Translate("Adresse FTp");
                    vTextBoxHost.Enabled = true;
                    vLabel4.Visible = true;
                    vTextBoxPass.Visible = true;
                    vCheckBoxSSL.Visible = true;
                    vLabel2.Text = "&Nom d'utilisateur :";
                    break;
                case FtpClient.TypeServeur.IMAP:
                    vLabel1.Text = LoadPack.Translate("Imap");
                    vTextBoxHost.Enabled = true;
                    vLabel4.Visible = true;
                    vTextBoxPass.Visible = true;
                    vCheckBoxSSL.Visible = true;
                    vLabel2.Text = "&Nom d'utilisateur :";
                    break;
                case FtpClient.TypeServeur.GoogleSheets:
                    vLabel1.Text = LoadPack.Translate("Nom");
                    // The host is forced to "google" and locked. The password and SSL fields are
                    // hidden, since this path uses the user field alone.
                    vTextBoxHost.Text = "google";
                    vTextBoxHost.Enabled = false;
                    vLabel4.Visible = false;
                    vTextBoxPass.Visible = false;
                    vCheckBoxSSL.Visible = false;
                    vLabel2.Text = "Tag Compte";
                    break;
            }
        }
    }
}
