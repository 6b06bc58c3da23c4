/*
 * Groupe repliable : une barre de titre (Title) qui replie ou déplie, d'un clic,
 * le panneau vPanelContainer où l'écran pose ses contrôles.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VRetractGroup2 : VUserControl
    {
        private const int HauteurTitre = 20;

        /// <summary>
        /// Panneau des contrôles du groupe.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public readonly Panel vPanelContainer;

        private string _Title = "";
        private bool _Replie;
        private int _HauteurDepliee;

        public VRetractGroup2()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            vPanelContainer = new Panel();
            vPanelContainer.Name = "_vPanelContainer";
            vPanelContainer.Location = new Point(18, HauteurTitre + 1);
            vPanelContainer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            Controls.Add(vPanelContainer);
        }

        /// <summary>
        /// Titre de la barre du groupe.
        /// </summary>
        [DefaultValue("")]
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value ?? "";
                Invalidate();
            }
        }

        private Rectangle ZoneTitre
        {
            get { return new Rectangle(0, 0, ClientSize.Width, HauteurTitre); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle titre = ZoneTitre;
            // Flèche : vers le bas quand le groupe est déplié, vers la droite quand il est replié.
            int cx = 8, cy = titre.Height / 2;
            Point[] fleche = _Replie
                ? new[] { new Point(cx - 2, cy - 4), new Point(cx + 2, cy), new Point(cx - 2, cy + 4) }
                : new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) };
            using (var pinceau = new SolidBrush(ForeColor))
            {
                e.Graphics.FillPolygon(pinceau, fleche);
            }
            var zoneTexte = new Rectangle(18, 0, titre.Width - 18, titre.Height);
            Size texte = TextRenderer.MeasureText(e.Graphics, _Title, Font);
            TextRenderer.DrawText(e.Graphics, _Title, Font, zoneTexte, ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            int debutLigne = 18 + texte.Width + 4;
            if (debutLigne < titre.Width - 4)
            {
                e.Graphics.DrawLine(SystemPens.ControlDark, debutLigne, cy, titre.Width - 4, cy);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button == MouseButtons.Left && ZoneTitre.Contains(e.Location))
            {
                _Basculer();
            }
        }

        private void _Basculer()
        {
            _Replie = !_Replie;
            if (_Replie)
            {
                _HauteurDepliee = Height;
                vPanelContainer.Visible = false;
                Height = HauteurTitre + Padding.Vertical;
            }
            else
            {
                Height = _HauteurDepliee;
                vPanelContainer.Visible = true;
            }
            Invalidate();
        }
    }
}
