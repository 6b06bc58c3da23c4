/*
 * Filtre demandé par une application web : le contexte donne les références de la commande
 * (la seconde est le filtre en cours) ; OK rend le filtre saisi dans Tag et ferme avec
 * DialogResult OK.
 */
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LoadResources;
using ZalvarenControl.Templates;

namespace ExtractionWindow
{
    public class FiltersWindowWeb : VForm
    {
        /// <summary>
        /// Le filtre saisi.
        /// </summary>
        public readonly TextBox Filtre = new TextBox { Location = new Point(12, 12), Width = 336, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };

        public FiltersWindowWeb()
        {
            Text = LoadPack.Translate("Filtre");
            ClientSize = new Size(360, 80);
            VButtonTemplate ok = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Ok, Location = new Point(190, 44) };
            VButtonTemplate annuler = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Cancel, Location = new Point(271, 44) };
            ok.Click += (s, e) =>
            {
                Tag = Filtre.Text;
                DialogResult = DialogResult.OK;
                Close();
            };
            annuler.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { Filtre, ok, annuler });
            AcceptButton = ok;
            CancelButton = annuler;
        }

        /// <summary>
        /// Contexte : { "filtre", références de la commande (string[]) }.
        /// </summary>
        public override void SetContext(object Context)
        {
            base.SetContext(Context);
            string[] references = (string[])((object[])Context)[1] ?? new string[0];
            Filtre.Text = references.Length > 1 ? references[1] : "";
        }
    }
}
