/*
 * Shows a display-commands parameter inside a PanelIndicateur and keeps ParamValue equal to the
 * control's Commandes. ConstructControl builds a fresh ControlAfficheur, loads ParamValue into it
 * and listens to both its validation event and its position-change event. Each of these copies
 * Commandes back to ParamValue. SetParametre writes straight to whichever ControlAfficheur the
 * field currently holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ZalvarenControl;

namespace Parametrage.Controls
{
    class CParamControlAfficheur : CParam
    {
        /// <summary>
        /// ConstructControl replaces this instance, so a value set through SetParametre before that
        /// call is not kept.
        /// </summary>
        Afficheur.ControlAfficheur _CtrlAff = new Parametrage.Controls.Afficheur.ControlAfficheur ();

        public override object SetParametre
        {
            set
            {
                this._CtrlAff.Commandes = (RepCommon.Constantes.Afficheur.Commandes)value;
            }
        }

        public CParamControlAfficheur(TemplateObjet.ParamsControl.Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        public override int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right)
        {
            this._OriginalEnabledFlag = Right;

            // Height shared by the panel and the inner control.
            int heightMax = 184;

            this._CtrlAff = new Parametrage.Controls.Afficheur.ControlAfficheur ();
            this.GeneratedControl = new PanelIndicateur(this.Definition.SaveMethod, toolTip);


            this.GeneratedControl.Size = new System.Drawing.Size(264, heightMax);

            
            this._CtrlAff.Text = Definition.Title;
            // The cast requires ParamValue to hold a Commandes value.
            this._CtrlAff.Commandes = (RepCommon.Constantes.Afficheur.Commandes)ParamValue;

            this._CtrlAff.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)))); this._CtrlAff.Size = new Size(248, heightMax); this._CtrlAff.Location = new Point(0, 0); this.GeneratedControl.Controls.Add(this._CtrlAff);

            // The caller's handler is attached before the handler that copies Commandes into
            // ParamValue.
            if (myEventHandler != null) { this._CtrlAff.EventApresValidation += myEventHandler; this._CtrlAff.EvChangePosition += myEventHandler; }
            // Validation reuses the position-change handler, because both only need to copy
            // Commandes into ParamValue.
            this._CtrlAff.EventApresValidation += new EventHandler(myNewControl_EvChangePosition);


            this.GeneratedControl.Location = new System.Drawing.Point(pParent.DisplayRectangle.X + 8, WhereIAm + 8);
            this.GeneratedControl.Width = pParent.DisplayRectangle.Width - 16;
            this.GeneratedControl.Height = heightMax;
            this.GeneratedControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GeneratedControl.Tag = this;

            
            if (toolTip != null) { toolTip.SetToolTip(_CtrlAff, Definition.Description); }

            this.GeneratedControl.Enabled = Right;
            this.GeneratedControl.TabIndex = TabIndex++;

            pParent.Controls.Add(this.GeneratedControl);

            _CtrlAff.EvChangePosition += new System.EventHandler(myNewControl_EvChangePosition);

            // Space used: the 8-pixel top gap, the 184-pixel panel and 8 pixels below, 200 in all.
            return this.GeneratedControl.Height + 16;
        }

        void myNewControl_EvChangePosition(object sender, EventArgs e)
        {
            // Reads the field rather than the sender, so it reflects the control built by the
            // latest ConstructControl.
            this.ParamValue = this._CtrlAff.Commandes;
        }
    }
}
