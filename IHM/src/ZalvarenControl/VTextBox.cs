/*
 * Zone de saisie : un texte d'invite (TextInterieur) affiché en gris tant que la
 * zone est vide et sans focus ; ForceColor garde les couleurs posées par l'écran
 * (un thème ne les change pas) ; SupportTransparency accepte un fond transparent.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VTextBox : TextBox
    {
        private const int WM_PAINT = 0x000F;

        private string _TextInterieur = "";
        private bool _SupportTransparency;

        /// <summary>
        /// Texte d'invite affiché quand la zone est vide et n'a pas le focus.
        /// </summary>
        [DefaultValue("")]
        public string TextInterieur
        {
            get { return _TextInterieur; }
            set
            {
                _TextInterieur = value ?? "";
                Invalidate();
            }
        }

        /// <summary>
        /// Les couleurs de la zone sont celles de l'écran : un thème ne les change pas.
        /// </summary>
        [DefaultValue(false)]
        public bool ForceColor { get; set; }

        /// <summary>
        /// La zone accepte une couleur de fond transparente.
        /// </summary>
        [DefaultValue(false)]
        public bool SupportTransparency
        {
            get { return _SupportTransparency; }
            set
            {
                _SupportTransparency = value;
                SetStyle(ControlStyles.SupportsTransparentBackColor, value);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && _TextInterieur.Length > 0 && TextLength == 0 && !Focused)
            {
                using (Graphics g = CreateGraphics())
                {
                    TextFormatFlags format = TextFormatFlags.Top | TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis;
                    if (TextAlign == HorizontalAlignment.Center)
                    {
                        format |= TextFormatFlags.HorizontalCenter;
                    }
                    else if (TextAlign == HorizontalAlignment.Right)
                    {
                        format |= TextFormatFlags.Right;
                    }
                    Rectangle zone = ClientRectangle;
                    zone.Inflate(-1, -1);
                    TextRenderer.DrawText(g, _TextInterieur, Font, zone, SystemColors.GrayText, format);
                }
            }
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
    }
}
