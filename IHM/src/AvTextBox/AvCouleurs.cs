/*
 * Choix d'une couleur : un bouton qui montre la couleur choisie (Color) et
 * ouvre le sélecteur de couleurs ; DefaultColor est la couleur de départ.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AvTextBox
{
    public class AvCouleurs : Button
    {
        private Color _Color = Color.Empty;

        /// <summary>
        /// Couleur de départ quand aucune n'est choisie.
        /// </summary>
        public Color DefaultColor { get; set; } = Color.Empty;

        /// <summary>
        /// Couleur choisie.
        /// </summary>
        public Color Color
        {
            get { return _Color.IsEmpty ? DefaultColor : _Color; }
            set
            {
                _Color = value;
                Text = _Color.IsEmpty ? "" : ColorTranslator.ToHtml(_Color);
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color couleur = Color;
            if (!couleur.IsEmpty)
            {
                var pastille = new Rectangle(4, 4, Height - 8, Height - 8);
                using (var pinceau = new SolidBrush(couleur))
                {
                    e.Graphics.FillRectangle(pinceau, pastille);
                }
                e.Graphics.DrawRectangle(SystemPens.ControlDark, pastille);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            using (var choix = new ColorDialog { Color = Color, FullOpen = true })
            {
                if (choix.ShowDialog(FindForm()) == DialogResult.OK)
                {
                    Color = choix.Color;
                }
            }
            base.OnClick(e);
        }
    }
}
