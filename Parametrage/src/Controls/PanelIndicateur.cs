/*
 * Panneau qui porte l'éditeur d'un paramètre, avec sur son bord droit un repère coloré de
 * l'endroit où la valeur est gardée (commune, magasin, magasin et profil, utilisateur, poste),
 * expliqué par son infobulle.
 */
using System.Drawing;
using System.Windows.Forms;
using TemplateObjet.ParamsControl;
using ZalvarenControl;

namespace Parametrage.Controls
{
    public class PanelIndicateur : VPanel
    {
        public readonly ParamLocation SaveMethod;

        public PanelIndicateur(ParamLocation SaveMethod, VTooltip toolTip)
        {
            this.SaveMethod = SaveMethod;
            Label repere = new Label { Dock = DockStyle.Right, Width = 4 };
            switch (SaveMethod)
            {
                case ParamLocation.Base: repere.BackColor = Color.SteelBlue; break;
                case ParamLocation.Magasin: repere.BackColor = Color.SeaGreen; break;
                case ParamLocation.MagasinProfil: repere.BackColor = Color.Goldenrod; break;
                case ParamLocation.UserOnly: repere.BackColor = Color.IndianRed; break;
                default: repere.BackColor = Color.Gray; break;
            }
            if (toolTip != null)
            {
                toolTip.SetToolTip(repere, LoadResources.LoadPack.StringFormat("Valeur gardée : {0}", Libelle(SaveMethod)));
            }
            Controls.Add(repere);
        }

        public static string Libelle(ParamLocation SaveMethod)
        {
            switch (SaveMethod)
            {
                case ParamLocation.Base: return LoadResources.LoadPack.Translate("pour tous");
                case ParamLocation.Magasin: return LoadResources.LoadPack.Translate("pour le magasin");
                case ParamLocation.MagasinProfil: return LoadResources.LoadPack.Translate("pour le magasin et le profil");
                case ParamLocation.UserOnly: return LoadResources.LoadPack.Translate("pour l'utilisateur");
                default: return LoadResources.LoadPack.Translate("sur ce poste");
            }
        }
    }
}
