/*
 * Edits a Point parameter with a ControlPoint that is itself the generated control, with no
 * surrounding panel. ConstructControl loads ParamValue into it, and its DataChanged event writes
 * the new point back to ParamValue. SetParametre only works after ConstructControl has created the
 * control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using TemplateObjet.ParamsControl;
using ZalvarenControl;

namespace Parametrage.Controls
{
    class CParamPoints : CParam
    {
        /// <summary>
        /// Same instance as GeneratedControl once ConstructControl has run.
        /// </summary>
        ControlPoint ControlPoint;

        public override object SetParametre
        {
            set
            {
                ControlPoint.Point = (Point)value;
            }
        }

        public CParamPoints(Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        public override int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right)
        {
            this._OriginalEnabledFlag = Right;

            this.ControlPoint = new ControlPoint();
            this.GeneratedControl = this.ControlPoint;

            this.GeneratedControl.Size = new System.Drawing.Size(248, 28);
            ControlPoint.Label = this.Definition.Title;
            // ParamValue must be a boxed Point; null or another type makes the unboxing throw.
            ControlPoint.Point = (Point)this.ParamValue;

            if (toolTip != null)
                toolTip.SetToolTip(ControlPoint, Definition.Description);

            this.GeneratedControl.Location = new System.Drawing.Point(pParent.DisplayRectangle.X + 8, WhereIAm + 8);
            this.GeneratedControl.Width = pParent.DisplayRectangle.Width - 16;
            // Replaces the height of 28 set above, so the row takes 24 plus the 8-pixel top gap,
            // returned as 32.
            this.GeneratedControl.Height = 24;
            this.GeneratedControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.GeneratedControl.Tag = this;

            if (toolTip != null)
                toolTip.SetToolTip(this.GeneratedControl, Definition.Description);

            // The internal handler is attached first, ahead of the caller's handler.
            ControlPoint.DataChanged += new EventHandler(ControlPoint_DataChanged);

            if (myEventHandler != null)
                ControlPoint.DataChanged += myEventHandler;

            this.GeneratedControl.Enabled = Right;
            this.GeneratedControl.TabIndex = TabIndex++;

            pParent.Controls.Add(this.GeneratedControl);

            return this.GeneratedControl.Height + 8;
        }

        void ControlPoint_DataChanged(object sender, EventArgs e)
        {
            this.ParamValue = ((ControlPoint)sender).Point;
        }
    }
}
