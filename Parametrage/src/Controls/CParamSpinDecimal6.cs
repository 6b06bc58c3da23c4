/*
 * Edits a decimal parameter with six decimal places through a numeric spinner and a label inside a
 * PanelIndicateur. ConstructControl creates the spinner, limits it to 0 through 10,000,000 and
 * loads ParamValue into it. ValueChanged copies the value back to ParamValue. SetParametre writes
 * to the spinner, so it needs ConstructControl to have run first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using ZalvarenControl;

namespace Parametrage.Controls
{
    class CParamSpinDecimal6 : CParam
    {
        VNumericUpDown vNumericUpDown1;
        public override object SetParametre
        {
            set
            {
                // Unboxing needs exactly a boxed decimal; a boxed int or double throws
                // InvalidCastException.
                vNumericUpDown1.Value = (decimal)value;
            }
        }

        public CParamSpinDecimal6(TemplateObjet.ParamsControl.Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        public override int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right)
        {
            this._OriginalEnabledFlag = Right;

            this.GeneratedControl = new PanelIndicateur(this.Definition.SaveMethod, toolTip);
            vNumericUpDown1 = new VNumericUpDown ();
            VLabel _Label = new VLabel();

            this.GeneratedControl.Size = new System.Drawing.Size(264, 28);

            // Anchored right so the spinner stays against the panel's right edge as the panel
            // widens.
            vNumericUpDown1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Right))));
            // Minimum, Maximum and DecimalPlaces are set before Value is loaded from ParamValue,
            // which must be a boxed decimal.
            vNumericUpDown1.Location = new Point(104, 0); vNumericUpDown1.Size = new Size(144, 24); vNumericUpDown1.TabIndex = 0; vNumericUpDown1.Minimum = decimal.Zero; vNumericUpDown1.Maximum = 10000000; vNumericUpDown1.DecimalPlaces = 6; vNumericUpDown1.Value = (decimal)ParamValue; if (toolTip != null) { toolTip.SetToolTip(vNumericUpDown1, Definition.Description); }

            _Label.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right))));
            _Label.Location = new Point(0, 4); _Label.Size = new Size(88, 20); _Label.TabIndex = 1; _Label.Text = Definition.Title; if (toolTip != null) { toolTip.SetToolTip(_Label, Definition.Description); } this.GeneratedControl.Controls.Add(_Label);

            this.GeneratedControl.Controls.Add(vNumericUpDown1);
            this.GeneratedControl.Location = new System.Drawing.Point(pParent.DisplayRectangle.X + 8, WhereIAm + 8);
            this.GeneratedControl.Width = pParent.DisplayRectangle.Width - 16;
            // Replaces the height of 28 set above, so the row takes 24 plus the 8-pixel top gap,
            // returned as 32.
            this.GeneratedControl.Height = 24;
            this.GeneratedControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.GeneratedControl.Tag = this;


            // The internal handler comes first and the caller's handler after it.
            vNumericUpDown1.ValueChanged += new EventHandler(vNumericUpDown1_ValueChanged);

            if (myEventHandler != null)
                vNumericUpDown1.ValueChanged += myEventHandler;

            this.GeneratedControl.Enabled = Right;
            this.GeneratedControl.TabIndex = TabIndex++;

            pParent.Controls.Add(this.GeneratedControl);

            return this.GeneratedControl.Height + 8;
        }

        void vNumericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            // Stores the spinner's value as a decimal, so ParamValue keeps the type that the
            // setter and ConstructControl unbox.
            this.ParamValue = System.Convert.ToDecimal(((VNumericUpDown)sender).Value);
        }
    }
}
