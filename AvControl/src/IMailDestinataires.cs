/*
 * Destinataires d'un message : des profils (adresse interne « imsg:// » suivie du numéro du
 * profil), choisis par leur nom d'utilisateur, ou des adresses tapées. La liste se lit en un
 * texte, les adresses séparées par « ; ».
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvTextBox;
using LoadResources;
using ZalvarenControl;

namespace AvControl
{
    public class IMailDestinataires : VUserControl
    {
        private readonly AvRechFile avRechFileProfil = new AvRechFile { TableToUse = AvRechFile.table.Profil, Location = new Point(0, 2), Width = 170, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        private readonly VButton vButtonAjouter = new VButton { Text = "+", Location = new Point(174, 0), Size = new Size(24, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly VButton vButtonRetirer = new VButton { Text = "-", Location = new Point(200, 0), Size = new Size(24, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly ListBox vListe = new ListBox { Location = new Point(0, 27), Size = new Size(224, 80), IntegralHeight = false, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };

        public IMailDestinataires()
        {
            Size = new Size(224, 108);
            Controls.AddRange(new Control[] { avRechFileProfil, vButtonAjouter, vButtonRetirer, vListe });
            vButtonAjouter.Click += (s, e) => _Ajouter();
            vButtonRetirer.Click += (s, e) =>
            {
                if (vListe.SelectedIndex >= 0)
                    vListe.Items.RemoveAt(vListe.SelectedIndex);
            };
        }

        /// <summary>
        /// Le profil tapé, s'il existe ; sinon le texte tapé comme adresse s'il en a la forme.
        /// </summary>
        private void _Ajouter()
        {
            string texte = avRechFileProfil.Text.Trim();
            if (avRechFileProfil.CheckMustExist(!texte.Contains("@")))
                AddDestinataireWithNo(avRechFileProfil.Choix);
            else if (texte.Contains("@"))
                _AjouterAdresse(texte);
            else
                return;
            avRechFileProfil.Text = "";
        }

        private void _AjouterAdresse(string Adresse)
        {
            if (!vListe.Items.Contains(Adresse))
                vListe.Items.Add(Adresse);
        }

        /// <summary>
        /// Ajoute le profil de ce numéro aux destinataires.
        /// </summary>
        public void AddDestinataireWithNo(string NoProfil)
        {
            _AjouterAdresse("imsg://" + NoProfil);
        }

        /// <summary>
        /// Les destinataires séparés par « ; » ("" : aucun).
        /// </summary>
        public string GetDestinatairesList()
        {
            return string.Join(";", vListe.Items.Cast<string>());
        }
    }
}
