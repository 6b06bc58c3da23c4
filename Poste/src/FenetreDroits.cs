/*
 * Les droits d'un profil : le profil tapé par son nom d'utilisateur, ses droits chargés dans
 * l'arbre des droits (UserRightsControl) et enregistrés dans profil.rights par le service.
 */
using System.Drawing;
using System.Windows.Forms;
using AvControl;
using AvTextBox;
using LienSGBDM;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Replication;

namespace Poste
{
    public class FenetreDroits : AvForm.VForm
    {
        public readonly AvRechFile Profil = new AvRechFile { TableToUse = AvRechFile.table.Profil, Location = new Point(70, 8), Width = 180 };
        public readonly UserRightsControl Droits = new UserRightsControl { Dock = DockStyle.Fill };
        public readonly Button Charger = new Button { Location = new Point(260, 6), Width = 90 };
        public readonly Button Enregistrer = new Button { Location = new Point(360, 6), Width = 90, Enabled = false };
        private string _NoProfil;

        public FenetreDroits()
        {
            Text = LoadPack.Translate("Droits des profils");
            ClientSize = new Size(680, 520);
            Charger.Text = LoadPack.Translate("Charger");
            Enregistrer.Text = LoadPack.Translate("Enregistrer");
            Panel haut = new Panel { Dock = DockStyle.Top, Height = 36 };
            haut.Controls.AddRange(new Control[] { new Label { Text = LoadPack.Translate("Profil"), Location = new Point(8, 11), Width = 60 }, Profil, Charger, Enregistrer });
            Controls.Add(Droits);
            Controls.Add(haut);
            Charger.Click += (s, e) =>
            {
                if (!Profil.CheckMustExist(true))
                    return;
                _NoProfil = Profil.Choix;
                Droits.LoadUserRights(_NoProfil, this);
                Enregistrer.Enabled = true;
            };
            Enregistrer.Click += (s, e) =>
            {
                string no = _NoProfil, droits = Droits.UserRightsString;
                SGBDM.Action(this, c => c.SendToReplicateur(new Instructions { new InstructionUpdate("profil", new Field("rights", droits), no) }),
                    t => MessageBox.Show(this, LoadPack.Translate("Droits enregistrés"), Text));
            };
        }
    }
}
