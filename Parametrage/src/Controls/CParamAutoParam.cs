/*
 * Shows one parameter as an AutoConfigure selector whose applied choice can fill in other
 * parameters on the same screen. ConstructControl builds the selector, loads ParamValue into it
 * and copies each new selection back to ParamValue. The apply event runs a handler taken from the
 * definition and pushes every value that handler returns into the matching sibling controls held
 * in ListDesControlParametre. SetParametre writes to the selector, so it needs ConstructControl to
 * have run first, because the selector is only created there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using TemplateObjet.ParamsControl;

using ZalvarenControl;
using norroZo.Parametre;

namespace Parametrage.Controls
{
    class CParamAutoParam : CParam
    {
        /// <summary>
        /// Read again from Definition.Configuration on every apply, so it is null whenever the
        /// configuration has no handler in its first slot.
        /// </summary>
        Param.AutoConfigureHandler AutoConfig;
        AutoConfigure autoConfigure;

        public override object SetParametre
        {
            set
            {
                this.autoConfigure.SelectedItem = value;
            }
        }

        public CParamAutoParam(Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        public override int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right)
        {
            this._OriginalEnabledFlag = Right;

            this.autoConfigure = new AutoConfigure();
            // The enumeration is identified by the runtime type of DefaultValue, so a null default
            // throws NullReferenceException here.
            this.autoConfigure.Enumeration = ((object)Definition.DefaultValue).GetType().AssemblyQualifiedName;
            this.autoConfigure.DropDown += new System.EventHandler(this.vComboBox1_DropDown);
            this.autoConfigure.Title = Definition.Title;
            this.autoConfigure.SelectedItem = ParamValue;
            this.autoConfigure.SelectedIndexChanged += new System.EventHandler(this.vComboBox1_SelectedIndexChanged);
            if (myEventHandler != null)
                this.autoConfigure.SelectedIndexChanged += myEventHandler;

            this.autoConfigure.EvAppliquer += new EventHandler(autoConfigure_EvAppliquer);

            // Leaves an 8-pixel margin on the left and on top of WhereIAm. The width keeps 8
            // pixels free on each side, so a display width of 300 gives 284.
            this.autoConfigure.Location = new System.Drawing.Point(pParent.DisplayRectangle.X + 8, WhereIAm + 8);
            this.autoConfigure.Width = pParent.DisplayRectangle.Width - 16;
            this.autoConfigure.Height = 24;
            this.autoConfigure.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.autoConfigure.Enabled = Right;
            this.autoConfigure.TabIndex = TabIndex++;

            pParent.Controls.Add(this.autoConfigure);

            // Vertical space used by this row: the 8-pixel top gap plus the 24-pixel height, so
            // 32.
            return this.autoConfigure.Height + 8;
        }

        void autoConfigure_EvAppliquer(object sender, EventArgs e)
        {
            // This yields null, and nothing is applied, when Configuration is not an object[] or
            // its first element is not a handler. An empty array throws IndexOutOfRangeException.
            this.AutoConfig = (Definition.Configuration as object[])?[0] as Param.AutoConfigureHandler;
            if (this.AutoConfig != null)
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                this.AutoConfig((((AutoConfigure)sender).SelectedItem), param, MetierParametre);
                foreach (KeyValuePair<String, Object> parametre in param)
                {
                    // Keys are lowercased before the lookup, so the control dictionary must be
                    // keyed in lower case. A key with no matching control throws
                    // KeyNotFoundException.
                    this.ListDesControlParametre[parametre.Key.ToLower()].SetParametre = parametre.Value;
                }
            }
        }

        /// <summary>
        /// Refreshes the list content just before the drop-down opens.
        /// </summary>
        void vComboBox1_DropDown(object sender, EventArgs e)
        {
            (sender as VComboBox).UpdateIU (null);
        }

        void vComboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The cast throws InvalidCastException if the sender is not an AvComboBoxEnum.
            AvComboBoxEnum lCombo = (AvComboBoxEnum)sender;
            this.ParamValue = lCombo.SelectedItem;
        }
    }
}
