/*
 * Trait de séparation horizontal, d'une couleur (ColorStart) ou en dégradé de
 * ColorStart à ColorEnd (Degrade).
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VSeparator : Control
    {
        private Color _ColorStart = SystemColors.ControlDark;
        private Color _ColorEnd = SystemColors.Control;
        private bool _Degrade = true;

        public VSeparator()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
        }

        public Color ColorStart
        {
            get { return _ColorStart; }
            set
            {
                _ColorStart = value;
                Invalidate();
            }
        }

        public Color ColorEnd
        {
            get { return _ColorEnd; }
            set
            {
                _ColorEnd = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Le trait passe en dégradé de ColorStart à ColorEnd ; sinon il est de la couleur ColorStart.
        /// </summary>
        [DefaultValue(true)]
        public bool Degrade
        {
            get { return _Degrade; }
            set
            {
                _Degrade = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Width <= 0)
            {
                return;
            }
            var trait = new Rectangle(0, Height / 2 - 1, Width, 2);
            if (_Degrade)
            {
                using (var pinceau = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), _ColorStart, _ColorEnd, LinearGradientMode.Horizontal))
                {
                    e.Graphics.FillRectangle(pinceau, trait);
                }
            }
            else
            {
                using (var pinceau = new SolidBrush(_ColorStart))
                {
                    e.Graphics.FillRectangle(pinceau, trait);
                }
            }
        }
    }
}
