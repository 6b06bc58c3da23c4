/*
 * La fenêtre principale du poste : son menu mène aux écrans des parties, et sa barre d'état dit
 * l'utilisateur et le service connectés.
 */
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;

namespace Poste
{
    public class FenetrePrincipale : Form
    {
        public readonly MenuStrip Menu = new MenuStrip();

        public FenetrePrincipale()
        {
            Text = LoadPack.ProductName;
            Width = 1024;
            Height = 700;
            StartPosition = FormStartPosition.CenterScreen;
            ToolStripMenuItem fichier = new ToolStripMenuItem(LoadPack.Translate("Fichier"));
            fichier.DropDownItems.Add(new ToolStripMenuItem(LoadPack.Translate("Quitter"), null, (s, e) => Close()));
            Menu.Items.Add(fichier);
            StatusStrip etat = new StatusStrip();
            etat.Items.Add(LoadPack.StringFormat("{0} sur le service {1}", SGBDM.Replicateur.CurrentUser.Name, SGBDM.Replicateur.CurrentService.NoReplicateur));
            Controls.Add(etat);
            Controls.Add(Menu);
            MainMenuStrip = Menu;
        }
    }
}
