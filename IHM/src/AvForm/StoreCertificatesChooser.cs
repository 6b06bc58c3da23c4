/*
 * Choix d'un certificat dans les magasins de certificats du système (personnels et racines de
 * confiance, de l'utilisateur et de la machine) : ChoosedCertificate est le certificat choisi
 * quand la fenêtre est validée, null sinon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using LoadResources;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace AvForm
{
    public class StoreCertificatesChooser : VForm
    {
        private readonly ListBox vListe = new ListBox { Name = "vListe", Location = new Point(12, 12), Size = new Size(456, 200), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };

        public X509Certificate2 ChoosedCertificate { get; private set; }

        public StoreCertificatesChooser()
        {
            Text = LoadPack.Translate("Choisir un certificat");
            ClientSize = new Size(480, 256);
            vListe.Format += (s, e) => e.Value = ((X509Certificate2)e.ListItem).GetNameInfo(X509NameType.SimpleName, false) + " (" + ((X509Certificate2)e.ListItem).Thumbprint + ")";
            foreach (StoreLocation lieu in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                foreach (StoreName nom in new[] { StoreName.My, StoreName.Root })
                {
                    X509Store magasin = new X509Store(nom, lieu);
                    try
                    {
                        magasin.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                        foreach (X509Certificate2 certificat in magasin.Certificates)
                        {
                            vListe.Items.Add(certificat);
                        }
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                    }
                    finally
                    {
                        magasin.Close();
                    }
                }
            }
            VButtonTemplate vOk = new VButtonTemplate { Name = "vOk", ButtonTemplate = VButtonTemplateType.Validate, Text = "&Valider", Location = new Point(312, 222), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            VButtonTemplate vAnnule = new VButtonTemplate { Name = "vAnnule", ButtonTemplate = VButtonTemplateType.Cancel, Text = "&Annuler", Location = new Point(393, 222), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            vOk.Click += delegate
            {
                ChoosedCertificate = vListe.SelectedItem as X509Certificate2;
                Close();
            };
            vAnnule.Click += delegate { Close(); };
            Controls.Add(vListe);
            Controls.Add(vOk);
            Controls.Add(vAnnule);
        }
    }
}
