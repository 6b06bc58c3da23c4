/*
 * Menu contextuel dessiné par le programme : VContextMenu (une barre de couleur
 * ColorBar à gauche des entrées, et l'image IconMenu en tête de cette barre) et
 * ses entrées VMenuItem (une image, prise directement ou dans le pack d'icônes ;
 * le texte « - » fait un séparateur).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VContextMenu : ContextMenu
    {
        /// <summary>
        /// Largeur de la barre de couleur à gauche des entrées.
        /// </summary>
        internal const int LargeurBarre = 24;

        /// <summary>
        /// Couleur de la barre à gauche des entrées.
        /// </summary>
        public Color ColorBar { get; set; } = SystemColors.Highlight;

        /// <summary>
        /// Image dessinée en haut de la barre (null : aucune).
        /// </summary>
        [DefaultValue(null)]
        public Image IconMenu { get; set; }
    }

    public class VMenuItem : MenuItem
    {
        private const int Marge = 4;
        private const int TailleImage = 16;

        private string _ImageFromIconPack;

        public VMenuItem()
        {
            OwnerDraw = true;
        }

        /// <summary>
        /// Image de l'entrée (null : aucune).
        /// </summary>
        [DefaultValue(null)]
        public Image Image { get; set; }

        /// <summary>
        /// Nom de l'image du pack d'icônes de l'entrée (null : aucune).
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
                    Image = IconPack.Charger(value, TailleImage);
                }
            }
        }

        private VContextMenu MenuV
        {
            get { return GetContextMenu() as VContextMenu; }
        }

        private int Gauche
        {
            get { return MenuV != null ? VContextMenu.LargeurBarre : 0; }
        }

        private Font Police
        {
            get { return SystemInformation.MenuFont; }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if (Text == "-")
            {
                e.ItemHeight = 2 * Marge + 1;
                e.ItemWidth = 0;
                return;
            }
            Size texte = TextRenderer.MeasureText(e.Graphics, Text.Replace("&", ""), Police);
            e.ItemHeight = Math.Max(TailleImage, texte.Height) + 2 * Marge;
            e.ItemWidth = Gauche + TailleImage + 3 * Marge + texte.Width;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle zone = e.Bounds;
            bool selection = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            VContextMenu menu = MenuV;
            using (var fond = new SolidBrush(selection && Enabled ? SystemColors.Highlight : SystemColors.Menu))
            {
                g.FillRectangle(fond, zone);
            }
            if (menu != null)
            {
                var barre = new Rectangle(zone.Left, zone.Top, VContextMenu.LargeurBarre, zone.Height);
                using (var pinceau = new SolidBrush(menu.ColorBar))
                {
                    g.FillRectangle(pinceau, barre);
                }
                if (menu.IconMenu != null && Index == 0)
                {
                    g.DrawImage(menu.IconMenu, new Rectangle(zone.Left + (VContextMenu.LargeurBarre - TailleImage) / 2, zone.Top + Marge, TailleImage, TailleImage));
                }
            }
            int x = zone.Left + Gauche + Marge;
            if (Text == "-")
            {
                int y = zone.Top + zone.Height / 2;
                g.DrawLine(SystemPens.ControlDark, x, y, zone.Right - Marge, y);
                return;
            }
            if (Image != null)
            {
                var cadre = new Rectangle(x, zone.Top + (zone.Height - TailleImage) / 2, TailleImage, TailleImage);
                if (Enabled)
                {
                    g.DrawImage(Image, cadre);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(g, Image, cadre.X, cadre.Y, SystemColors.Menu);
                }
            }
            var zoneTexte = new Rectangle(x + TailleImage + Marge, zone.Top, zone.Right - x - TailleImage - Marge, zone.Height);
            Color couleur = !Enabled ? SystemColors.GrayText : (selection ? SystemColors.HighlightText : SystemColors.MenuText);
            TextRenderer.DrawText(g, Text, Police, zoneTexte, couleur, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }
}
