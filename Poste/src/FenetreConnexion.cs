/*
 * La fenêtre qui demande l'utilisateur et le mot de passe.
 */
using System.Drawing;
using System.Windows.Forms;
using LoadResources;

namespace Poste
{
    public class FenetreConnexion : Form
    {
        private readonly TextBox _Utilisateur = new TextBox { Left = 120, Top = 15, Width = 160 };
        private readonly TextBox _MotDePasse = new TextBox { Left = 120, Top = 45, Width = 160, UseSystemPasswordChar = true };

        public string Utilisateur => _Utilisateur.Text;

        public string MotDePasse => _MotDePasse.Text;

        public FenetreConnexion()
        {
            Text = LoadPack.Translate("Connexion");
            ClientSize = new Size(300, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Button ok = new Button { Text = LoadPack.Translate("Connexion"), Left = 120, Top = 80, Width = 75, DialogResult = DialogResult.OK };
            Button annuler = new Button { Text = LoadPack.Translate("Annuler"), Left = 205, Top = 80, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = LoadPack.Translate("Utilisateur"), Left = 15, Top = 18, Width = 100 },
                _Utilisateur,
                new Label { Text = LoadPack.Translate("Mot de passe"), Left = 15, Top = 48, Width = 100 },
                _MotDePasse, ok, annuler
            });
            AcceptButton = ok;
            CancelButton = annuler;
        }
    }
}
