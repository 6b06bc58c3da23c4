/*
 * Edits a serial-port setting stored as a SerialiseurOption, using a ControlParamPort inside a
 * PanelIndicateur. The TypeTest given to the constructor is kept and passed to the control before
 * it shows data. Each time the option is set, whether from ParamValue or through SetParametre,
 * AfficheDonnee follows so the display matches it. Validation copies the option back to
 * ParamValue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ZalvarenControl;

namespace Parametrage.Controls
{
    class CParamPort : CParam
    {
        ControlParamPort _CtrlPort;
        /// <summary>
        /// Handed to ControlParamPort.TypeTest whenever ConstructControl builds a new control.
        /// </summary>
        int _TypeTest;

        public override object SetParametre
        {
            set
            {
                this._CtrlPort.SerialiseurOption = (global::Port.SerialiseurOption)value;
                // Needed after the assignment for the control to show the new option. SetParametre
                // also needs ConstructControl to have run, because _CtrlPort is created there.
                this._CtrlPort.AfficheDonnee();
            }
        }

        public CParamPort(TemplateObjet.ParamsControl.Param definition, norroZo.Parametre.MetierParametre MetierParametre, int TypeTest, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
            _TypeTest = TypeTest;
        }

        public override int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right)
        {
            this._OriginalEnabledFlag = Right;

            this._CtrlPort = new ControlParamPort ();
            this._CtrlPort.TypeTest = this._TypeTest;
            this.GeneratedControl = new PanelIndicateur(this.Definition.SaveMethod, toolTip);


            this._CtrlPort.Info = Definition.Title;
            // The cast requires ParamValue to hold a SerialiseurOption.
            this._CtrlPort.SerialiseurOption = (global::Port.SerialiseurOption)ParamValue;
            this._CtrlPort.AfficheDonnee();

            this.GeneratedControl.Size = new System.Drawing.Size(264, 44);

            _CtrlPort.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right))));
            _CtrlPort.Size = new Size(248, 44);
            _CtrlPort.Location = new Point(0, 0);
            this.GeneratedControl.Controls.Add(this._CtrlPort);
            // Keeps ParamValue in step with the option after each validation. The caller's handler
            // is attached after this one.
            this._CtrlPort.EventApresValidation += delegate(object o, EventArgs e)
            {
                this.ParamValue = _CtrlPort.SerialiseurOption;
            };

            if (myEventHandler != null)
            {
                this._CtrlPort.EventApresValidation += myEventHandler;
            }

            this.GeneratedControl.Location = new System.Drawing.Point(pParent.DisplayRectangle.X + 8, WhereIAm + 8);
            this.GeneratedControl.Width = pParent.DisplayRectangle.Width - 16;
            this.GeneratedControl.Height = 44;
            this.GeneratedControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GeneratedControl.Tag = this;

            if (toolTip != null)
                toolTip.SetToolTip(_CtrlPort, Definition.Description);

            this.GeneratedControl.Enabled = Right;
            this.GeneratedControl.TabIndex = TabIndex++;

            pParent.Controls.Add(this.GeneratedControl);

            // Space used: the 8-pixel top gap, the 44-pixel panel and 8 pixels below, 60 in all.
            return this.GeneratedControl.Height + 16;
        }
    }
}
