/*
 * Boutons : VButton (image prise dans le pack d'icônes à la taille IconSize,
 * libellé sur une ou plusieurs lignes) et BoutonSansFocus (un VButton qui ne
 * prend pas le focus quand on clique dessus).
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VButton : Button
    {
        private string _ImageFromIconPack;
        private int _IconSize = 32;
        private bool _MultiLineLabel = true;

        /// <summary>
        /// Côté en pixels de l'image du bouton.
        /// </summary>
        [DefaultValue(32)]
        public int IconSize
        {
            get { return _IconSize; }
            set
            {
                _IconSize = value;
                _ChargerImage();
            }
        }

        /// <summary>
        /// Nom de l'image du pack d'icônes affichée sur le bouton (null : aucune).
        /// </summary>
        [DefaultValue(null)]
        public string ImageFromIconPack
        {
            get { return _ImageFromIconPack; }
            set
            {
                _ImageFromIconPack = value;
                _ChargerImage();
            }
        }

        /// <summary>
        /// Le libellé peut passer à la ligne ; sinon il tient sur une ligne, coupé par des points de suspension.
        /// </summary>
        [DefaultValue(true)]
        public bool MultiLineLabel
        {
            get { return _MultiLineLabel; }
            set
            {
                _MultiLineLabel = value;
                AutoEllipsis = !value;
            }
        }

        private void _ChargerImage()
        {
            if (!string.IsNullOrEmpty(_ImageFromIconPack))
            {
                Image = IconPack.Charger(_ImageFromIconPack, _IconSize);
            }
        }
    }

    public class BoutonSansFocus : VButton
    {
        public BoutonSansFocus()
        {
            SetStyle(ControlStyles.Selectable, false);
        }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }
    }
}
