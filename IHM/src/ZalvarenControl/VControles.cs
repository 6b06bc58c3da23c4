/*
 * Contrôles simples de la boîte à outils : VUserControl, VGroupBox, VPanel,
 * VLabel (ColorFix : couleurs gardées par le thème), VCheckBox et VPictureBox
 * (image du pack d'icônes), VTooltip, VSplitContainer, VNumericUpDown (valeur
 * entière ValueInt).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VUserControl : UserControl
    {
    }

    public class VGroupBox : GroupBox
    {
    }

    public class VPanel : Panel
    {
    }

    public class VLabel : Label
    {
        /// <summary>
        /// Les couleurs du libellé sont fixées par l'écran : un thème ne les change pas.
        /// </summary>
        [DefaultValue(false)]
        public bool ColorFix { get; set; }
    }

    public class VCheckBox : CheckBox
    {
        private string _ImageFromIconPack;

        /// <summary>
        /// Nom de l'image du pack d'icônes affichée à côté de la case (null : aucune).
        /// </summary>
        [DefaultValue(null)]
        public string ImageFromIconPack
        {
            get { return _ImageFromIconPack; }
            set
            {
                _ImageFromIconPack = value;
                if (!string.IsNullOrEmpty(value))
                {
                    Image = IconPack.Charger(value, 16);
                }
            }
        }
    }

    public class VPictureBox : PictureBox
    {
        private string _ImageFromIconPack;

        /// <summary>
        /// Nom de l'image du pack d'icônes affichée (null : aucune).
        /// </summary>
        [DefaultValue(null)]
        public string ImageFromIconPack
        {
            get { return _ImageFromIconPack; }
            set
            {
                _ImageFromIconPack = value;
                if (!string.IsNullOrEmpty(value))
                {
                    Image = IconPack.Charger(value, 0);
                }
            }
        }
    }

    public class VTooltip : ToolTip
    {
        public VTooltip()
        {
        }

        public VTooltip(IContainer Conteneur)
            : base(Conteneur)
        {
        }
    }

    public class VSplitContainer : SplitContainer
    {
    }

    public class VNumericUpDown : NumericUpDown
    {
        /// <summary>
        /// Valeur arrondie à l'entier.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ValueInt
        {
            get { return Convert.ToInt32(Math.Round(Value)); }
            set { Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }
    }
}
