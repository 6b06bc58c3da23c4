/*
 * Edits a list-valued parameter through a sortable AvControl.ControlList inside a PanelIndicateur,
 * with the value carried as a single string. When the definition's configuration is a plugin menu
 * array, entries are first filtered by the current user's licence, so entries that fail the
 * licence check are not listed. CheckChanged copies the list's Value back to ParamValue.
 * SetParametre needs ConstructControl to have created the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using TemplateObjet.ParamsControl;
using PlugIns;
using ZalvarenControl;

namespace Parametrage.Controls
{
    class CParamSortedMultiList : CParam
    {
        AvControl.ControlList _CtrlList;

        public override object SetParametre
        {
            set
            {
                this._CtrlList.Value = (string)value;
            }
        }

        public CParamSortedMultiList(Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {

        }

        public override int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right)
        {
            this._OriginalEnabledFlag = Right;

            int heightMax = 184;


            // Ajout du filtre de licence
            if (this.Definition.Configuration is AvForm.PluginMenuEntry[])
            {
                // Holds only the licensed entries. For example, 5 configured entries of which 3
                // pass ControlLicence leave 3 in the list.
                List<AvForm.PluginMenuEntry> ListeMenu = new List<AvForm.PluginMenuEntry>();


                foreach (AvForm.PluginMenuEntry plugin in this.Definition.Configuration as AvForm.PluginMenuEntry[])
                {
                    if (plugin.ControlLicence(Parametre.CurrentUser.Params.Licence))
                    {
                        ListeMenu.Add(plugin);
                    }
                }

                this._CtrlList = new AvControl.ControlList(this.Definition.Title, ListeMenu.ToArray());
            }
            else
            {
                // Any other configuration must be an array; a non-array value throws
                // InvalidCastException.
                this._CtrlList = new AvControl.ControlList(this.Definition.Title, (System.Array)this.Definition.Configuration);
            }


            // Turns on sorting of the entries before the control is shown.
            this._CtrlList.ActiveSorting();
            this.GeneratedControl = new PanelIndicateur(this.Definition.SaveMethod, toolTip);


            this.GeneratedControl.Size = new System.Drawing.Size(264, heightMax);
            
            this._CtrlList.Text = Definition.Title;
            // A null ParamValue passes the cast as null; any non-string throws
            // InvalidCastException.
            this._CtrlList.Value = (string)this.ParamValue;

            this._CtrlList.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right))));
            this._CtrlList.Size = new Size(248, heightMax);
            this._CtrlList.Location = new Point(0, 0);

            this.GeneratedControl.Controls.Add(_CtrlList);

            // The caller's handler is attached before the internal one that is added at the end.
            if (myEventHandler != null)
                this._CtrlList.CheckChanged += myEventHandler;


            this.GeneratedControl.Location = new System.Drawing.Point(pParent.DisplayRectangle.X + 8, WhereIAm + 8);
            this.GeneratedControl.Width = pParent.DisplayRectangle.Width - 16;
            this.GeneratedControl.Height = heightMax;
            this.GeneratedControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.GeneratedControl.Tag = this;

            this.GeneratedControl.Enabled = Right;
            this.GeneratedControl.TabIndex = TabIndex++;

            if (toolTip != null)
                toolTip.SetToolTip(_CtrlList, Definition.Description);

            pParent.Controls.Add(this.GeneratedControl);

            // Attached last, after the panel is in the parent, so ParamValue follows each check
            // change.
            this._CtrlList.CheckChanged += new EventHandler(myNewControl_CheckedChanged);

            // Space used: the 8-pixel top gap, the 184-pixel panel and 8 pixels below, 200 in all.
            return this.GeneratedControl.Height + 16;
        }

        void myNewControl_CheckedChanged(object sender, EventArgs e)
        {
            this.ParamValue = ((AvControl.ControlList)sender).Value;
        }
    }
}
