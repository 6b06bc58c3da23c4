/*
 * Style d'une cellule, choisi par son Apparence (StyleCase[Apparence - 2]) :
 * une image (Image, ImageIndex dans la SmallImageList de la liste), et, si
 * EcritureStyleDefaut est faux, ses propres couleurs et polices à la place de
 * celles de la ligne.
 */
using System.ComponentModel;
using System.Drawing;

namespace Listes
{
    [ToolboxItem(false), DesignTimeVisible(false)]
    public class BStyle : Component
    {
        public BStyle()
        {
        }

        public BStyle(BListView Liste)
            : this()
        {
        }

        public Color BackColor { get; set; } = SystemColors.Window;
        public Color ForeColor { get; set; } = SystemColors.WindowText;
        public Color CadreColor { get; set; } = Color.Black;
        public Font Font { get; set; }
        public Color SelectBackColor { get; set; } = SystemColors.Highlight;
        public Color SelectForeColor { get; set; } = SystemColors.HighlightText;
        public Font SelectFont { get; set; }

        /// <summary>
        /// Vrai : la cellule garde les couleurs et la police de sa ligne, le style
        /// n'apporte que son image.
        /// </summary>
        [DefaultValue(true)]
        public bool EcritureStyleDefaut { get; set; } = true;

        [DefaultValue(null)]
        public Image Image { get; set; }

        [DefaultValue(-1)]
        public int ImageIndex { get; set; } = -1;

        /// <summary>
        /// Nom d'image du paquet d'icônes (gardé pour le concepteur).
        /// </summary>
        public string IconPackImg { get; set; }

        [DefaultValue(16)]
        public int IconSize { get; set; } = 16;
    }
}
