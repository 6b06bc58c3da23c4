/*
 * Lets the user pick a custom report definition by UID, shown as a label and a picker inside a
 * PanelIndicateur. The picker is created in the constructor, which also sets its default UID and
 * loads the stored value, so SetParametre works even before ConstructControl. ConstructControl
 * reuses that same picker and maps its selection back to ParamValue as a string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using ZalvarenControl;

namespace Parametrage.Controls
{
    class CParamCustomReportDef : CParam
    {
        /// <summary>
        /// Created once per parameter and reused by every ConstructControl call.
        /// </summary>
        AvControl.CustomReportDefParam _DefParam;

        public override object SetParametre
        {
            set
            {
                _DefParam.SelectedUID = (string)value;
            }
        }

        public CParamCustomReportDef (TemplateObjet.ParamsControl.Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base (definition, MetierParametre, ListDesControlParametre)
        {
            _DefParam = new AvControl.CustomReportDefParam ();
            // Convert.ToString turns a null default into an empty string.
            _DefParam.DefaultUID = Convert.ToString (definition.DefaultValue);
            // Loads the saved UID by the parameter's name through the setter, which selects it in
            // the picker.
            SetParametre = MetierParametre.GetString (definition.Name);
        }

        public override int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right)
        {
            this._OriginalEnabledFlag = Right;
            this.GeneratedControl = new PanelIndicateur(this.Definition.SaveMethod, toolTip);
            AvControl.CustomReportDefParam _myNewControl = this._DefParam;
            VLabel _Label = new VLabel();

            this.GeneratedControl.Size = new System.Drawing.Size(364, 20);
            // Anchored top, bottom and right so the picker stays against the panel's right edge
            // when the panel widens.
            _myNewControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            // Starts at x 104, just to the right of the 98-pixel label.
            _myNewControl.Location = new System.Drawing.Point(104, 0);
            _myNewControl.Size = new System.Drawing.Size(216, 17);
            _myNewControl.TabIndex = 0;
            _myNewControl.ValueChanged += delegate
            {
                // A cleared selection is stored as "", so ParamValue set by this handler is never
                // null.
                if (_DefParam.SelectedUID == null)
                {
                    this.ParamValue = "";
                }
                else
                {
                    this.ParamValue = _DefParam.SelectedUID;
                }
            };
            string myInfo = this.Definition.Description;
            if (toolTip != null)
                toolTip.SetToolTip(_myNewControl, myInfo);

            _Label.Anchor = ((System.Windows.Forms.AnchorStyles)(((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right))));
            // A fixed label size with AutoEllipsis cuts long titles with an ellipsis instead of
            // growing the label.
            _Label.AutoSize = false;
            _Label.AutoEllipsis = true;
            _Label.Location = new System.Drawing.Point(0, 4);
            _Label.Size = new System.Drawing.Size(98, 15);
            _Label.TabIndex = 1;
            _Label.Text = Definition.Title;
            if (toolTip != null)
                toolTip.SetToolTip(_Label, myInfo);

            this.GeneratedControl.Controls.Add(_Label);
            this.GeneratedControl.Controls.Add(_myNewControl);
            this.GeneratedControl.Location = new System.Drawing.Point(pParent.DisplayRectangle.X + 8, WhereIAm + 8);
            this.GeneratedControl.Width = pParent.DisplayRectangle.Width - 16;
            // Overrides the height of 20 set above. The returned advance is this 26 plus the
            // 8-pixel gap, so 34.
            this.GeneratedControl.Height = 26;
            this.GeneratedControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GeneratedControl.Tag = this;

            this.GeneratedControl.Enabled = Right;
            this.GeneratedControl.TabIndex = TabIndex++;

            pParent.Controls.Add(this.GeneratedControl);

            return this.GeneratedControl.Height + 8;
        }
    }
}
