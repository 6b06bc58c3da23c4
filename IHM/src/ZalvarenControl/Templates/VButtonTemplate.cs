/*
 * Boutons standard des fenêtres : VButtonTemplateType choisit le libellé, la
 * taille et l'image (prise dans le pack d'icônes) d'un VButtonTemplate.
 */
using System.ComponentModel;
using System.Drawing;
using LoadResources;

namespace ZalvarenControl.Templates
{
    public enum VButtonTemplateType
    {
        Aucun,
        Ok,
        Cancel,
        Annuler,
        Apply,
        Fermer,
        Supprimer,
        Validate,
        Creer,
        Modifier
    }

    public class VButtonTemplate : VButton
    {
        private VButtonTemplateType _ButtonTemplate = VButtonTemplateType.Aucun;

        public VButtonTemplate()
        {
            IconSize = 16;
            ImageAlign = ContentAlignment.MiddleLeft;
            TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        }

        /// <summary>
        /// Modèle du bouton : il pose son libellé, sa taille et son image.
        /// </summary>
        [DefaultValue(VButtonTemplateType.Aucun)]
        public VButtonTemplateType ButtonTemplate
        {
            get { return _ButtonTemplate; }
            set
            {
                _ButtonTemplate = value;
                if (value == VButtonTemplateType.Aucun)
                {
                    return;
                }
                Text = _Libelle(value);
                Size = new Size(100, 30);
                ImageFromIconPack = "Template" + value + "16";
            }
        }

        private static string _Libelle(VButtonTemplateType Modele)
        {
            switch (Modele)
            {
                case VButtonTemplateType.Ok:
                    return LoadPack.Translate("OK");
                case VButtonTemplateType.Cancel:
                case VButtonTemplateType.Annuler:
                    return LoadPack.Translate("Annuler");
                case VButtonTemplateType.Apply:
                    return LoadPack.Translate("Appliquer");
                case VButtonTemplateType.Fermer:
                    return LoadPack.Translate("Fermer");
                case VButtonTemplateType.Supprimer:
                    return LoadPack.Translate("Supprimer");
                case VButtonTemplateType.Validate:
                    return LoadPack.Translate("Valider");
                case VButtonTemplateType.Creer:
                    return LoadPack.Translate("Créer");
                case VButtonTemplateType.Modifier:
                    return LoadPack.Translate("Modifier");
                default:
                    return "";
            }
        }
    }
}
