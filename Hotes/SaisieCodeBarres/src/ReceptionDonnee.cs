/*
 * Réception des données d'un terminal de saisie de codes-barres qu'une application web
 * désigne : le contexte donne la sorte de saisie (barreent : entrée en stock) et les références
 * reçues, montrées une par ligne. Valider ferme avec DialogResult OK, Annuler sans.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using LoadResources;
using ZalvarenControl.Templates;

namespace SaisieCodeBarres.Communication
{
    public class ReceptionDonnee : VForm
    {
        /// <summary>
        /// Les références reçues.
        /// </summary>
        public readonly ListBox Donnees = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public ReceptionDonnee()
        {
            Text = LoadPack.Translate("Réception des données");
            ClientSize = new Size(360, 300);
            Panel bas = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            VButtonTemplate ok = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Validate, Location = new Point(190, 6) };
            VButtonTemplate annuler = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Cancel, Location = new Point(271, 6) };
            ok.Click += (s, e) =>
            {
                DialogResult = DialogResult.OK;
                Close();
            };
            annuler.Click += (s, e) => Close();
            bas.Controls.Add(ok);
            bas.Controls.Add(annuler);
            Controls.Add(Donnees);
            Controls.Add(bas);
        }

        /// <summary>
        /// Contexte : { sorte de saisie, références reçues (string[]) }.
        /// </summary>
        public override void SetContext(object Context)
        {
            base.SetContext(Context);
            object[] contexte = (object[])Context;
            Text = LoadPack.StringFormat("Réception des données ({0})", contexte[0]);
            Donnees.Items.Clear();
            Donnees.Items.AddRange(((string[])contexte[1] ?? new string[0]).Where(r => !string.IsNullOrEmpty(r)).ToArray<object>());
        }
    }
}
