/*
 * Saisie d'un point (position à l'écran) : un libellé et les deux coordonnées X et Y.
 * DataChanged signale chaque changement d'une coordonnée.
 */
using System;
using System.Drawing;
using ZalvarenControl;

namespace Parametrage.Controls
{
    public class ControlPoint : VUserControl
    {
        private readonly VLabel _Label = new VLabel { Location = new Point(0, 4), Size = new Size(100, 20), AutoEllipsis = true };
        private readonly VNumericUpDown vNumericX = new VNumericUpDown { Name = "vNumericX", Location = new Point(104, 0), Width = 70, Minimum = -100000, Maximum = 100000 };
        private readonly VNumericUpDown vNumericY = new VNumericUpDown { Name = "vNumericY", Location = new Point(178, 0), Width = 70, Minimum = -100000, Maximum = 100000 };

        public event EventHandler DataChanged;

        public ControlPoint()
        {
            Controls.Add(_Label);
            Controls.Add(vNumericX);
            Controls.Add(vNumericY);
            vNumericX.ValueChanged += (s, e) => DataChanged?.Invoke(this, EventArgs.Empty);
            vNumericY.ValueChanged += (s, e) => DataChanged?.Invoke(this, EventArgs.Empty);
        }

        public string Label
        {
            get { return _Label.Text; }
            set { _Label.Text = value; }
        }

        public Point Point
        {
            get { return new Point((int)vNumericX.Value, (int)vNumericY.Value); }
            set
            {
                vNumericX.Value = value.X;
                vNumericY.Value = value.Y;
            }
        }
    }
}
