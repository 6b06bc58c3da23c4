/*
 * Base of the editors whose value is a reference to a row of a table (season, label, keyboard...):
 * a title and a search box. The derived editor picks the table and the starting text in
 * UpdateControl. A typed code that matches no row is refused: the box is flagged and goes back to
 * the previous value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AvTextBox;
using TemplateObjet.ParamsControl;
using ZalvarenControl;

namespace Parametrage.Controls
{
    public abstract class CParamAvTextBox : CParam
    {
        protected AvRechFile _AvRechFile;

        public override object SetParametre
        {
            set
            {
                _AvRechFile.Choix = (string)value;
                ParamValue = _AvRechFile.Choix;
            }
        }

        protected CParamAvTextBox(Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        protected virtual void UpdateControl(AvRechFile AvRechFile)
        {
        }

        /// <summary>
        /// Shows the code of the row the value points at.
        /// </summary>
        protected void AffichageLibelle()
        {
            _AvRechFile.Choix = (string)ParamValue;
        }

        public override int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right)
        {
            this._OriginalEnabledFlag = Right;
            this.GeneratedControl = new PanelIndicateur(this.Definition.SaveMethod, toolTip);
            VLabel _Label = new VLabel { Location = new Point(0, 4), Size = new Size(98, 15), AutoEllipsis = true, Text = Definition.Title };
            _AvRechFile = new AvRechFile { Name = "avRechFile", Location = new Point(104, 0), Size = new Size(144, 20), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            UpdateControl(_AvRechFile);
            _AvRechFile.DataValidated += AvRechFile_DataValidated;
            if (myEventHandler != null)
                _AvRechFile.DataValidated += myEventHandler;
            if (toolTip != null)
            {
                toolTip.SetToolTip(_Label, Definition.Description);
                toolTip.SetToolTip(_AvRechFile, Definition.Description);
            }
            this.GeneratedControl.Controls.Add(_Label);
            this.GeneratedControl.Controls.Add(_AvRechFile);
            this.GeneratedControl.Location = new Point(pParent.DisplayRectangle.X + 8, WhereIAm + 8);
            this.GeneratedControl.Width = pParent.DisplayRectangle.Width - 16;
            this.GeneratedControl.Height = 24;
            this.GeneratedControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.GeneratedControl.Tag = this;
            this.GeneratedControl.Enabled = Right;
            this.GeneratedControl.TabIndex = TabIndex++;
            pParent.Controls.Add(this.GeneratedControl);
            return this.GeneratedControl.Height + 8;
        }

        private void AvRechFile_DataValidated(object sender, EventArgs e)
        {
            if (_AvRechFile.Text.Trim() != "" && _AvRechFile.Choix == "")
            {
                _AvRechFile.CheckMustExist(true);
                _AvRechFile.Choix = (string)ParamValue;
                return;
            }
            if (_AvRechFile.Choix != (string)ParamValue)
            {
                ParamValue = _AvRechFile.Choix;
            }
        }
    }
}
