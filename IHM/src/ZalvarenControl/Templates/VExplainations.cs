/*
 * Texte d'explication d'un écran : une image placée selon ImageAlign, et le
 * texte à côté d'elle (à droite d'une image à gauche, à gauche d'une image à
 * droite, sous une image en haut), qui passe à la ligne dans la place restante.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl.Templates
{
    public class VExplainations : VLabel
    {
        private const int Marge = 4;

        public VExplainations()
        {
            AutoSize = false;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle zone = new Rectangle(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical);
            Rectangle zoneTexte = zone;
            if (Image != null)
            {
                Size taille = Image.Size;
                int x, y;
                switch (ImageAlign)
                {
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        x = zone.Right - taille.Width;
                        zoneTexte.Width -= taille.Width + Marge;
                        break;
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        x = zone.Left + (zone.Width - taille.Width) / 2;
                        break;
                    default:
                        x = zone.Left;
                        zoneTexte.X += taille.Width + Marge;
                        zoneTexte.Width -= taille.Width + Marge;
                        break;
                }
                switch (ImageAlign)
                {
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        y = zone.Top + (zone.Height - taille.Height) / 2;
                        break;
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        y = zone.Bottom - taille.Height;
                        break;
                    default:
                        y = zone.Top;
                        break;
                }
                if (ImageAlign == ContentAlignment.TopCenter)
                {
                    zoneTexte.Y += taille.Height + Marge;
                    zoneTexte.Height -= taille.Height + Marge;
                }
                e.Graphics.DrawImage(Image, new Rectangle(x, y, taille.Width, taille.Height));
            }
            TextFormatFlags format = TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl;
            switch (TextAlign)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    format |= TextFormatFlags.HorizontalCenter;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    format |= TextFormatFlags.Right;
                    break;
            }
            switch (TextAlign)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    format |= TextFormatFlags.VerticalCenter;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    format |= TextFormatFlags.Bottom;
                    break;
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, zoneTexte, Enabled ? ForeColor : SystemColors.GrayText, format);
        }
    }
}
