/*
 * Shows one external application as a clickable tile with its title, description and image, and
 * works out how many seats the licence allows for it. The constructor takes the smallest count
 * among the main licence option and every specific option listed, and then sets NbHave. Each later
 * assignment to NbHave enables or greys out the tile and decides whether the out-of-seats label
 * shows. Hover highlighting and clicks are wired on the tile and on its child controls, so the
 * tile reacts the same wherever the pointer is.
 */
using norroZo;
using norroZo.Core;
using PlugIns;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZalvarenControl;
using RepGestionBase;
using RepCommon;
using RepMetier;
using LienSGBDM;
using Listes.Vue;
using TemplateRecord;
using IOLicence;

namespace Parametrage.AppAccess
{
    internal partial class AppChoiceItem : VUserControl
    {
        public AppInfo AppInfo;
        public int NbAllowed => _NbAllowed;
        /// <summary>
        /// Stays at int.MaxValue when the application names no licence restriction, so such a tile
        /// is never limited by seats.
        /// </summary>
        private int _NbAllowed = int.MaxValue;
        public bool Available => NbAllowed > 0;
        public int NbHave {
            get => _NbHave; 
            set
            {
                _NbHave = value;
                this.vLabelOut.Visible = false;
                // With 3 seats allowed and 3 held, the tile is disabled and the label shows. With
                // 0 allowed, the tile is disabled but the label stays hidden, because none were
                // ever available.
                if(!Available || _NbHave >= _NbAllowed)
                {
                    this.Enabled = false;
                    this.Cursor = Cursors.No;
                    if(_NbHave >= _NbAllowed && _NbAllowed > 0)
                    {
                        this.vLabelOut.Visible = true;
                    }
                }
                else
                {
                    this.Enabled = true;
                    this.Cursor = Cursors.Hand;
                }
            }
        }
        private int _NbHave = 0;

        public AppChoiceItem()
        {
            InitializeComponent();
            // Moving the pointer onto a child raises MouseLeave on the tile. The child's
            // MouseEnter then puts the highlight back.
            foreach (var c in new Control[] { vLabel2, vLabel3, pictureBox })
            {
                c.MouseEnter += AppChoiceItem_MouseEnter;
                c.MouseLeave += AppChoiceItem_MouseLeave;
            }
        }
        public AppChoiceItem(AppInfo appInfo) : this()
        {
            this.AppInfo = appInfo;
            if(appInfo.RestrictByLicence != 0)
            {
                // The main licence option number comes from the application record and is cast to
                // the licence option enum.
                _NbAllowed = SGBDM.Replicateur.CurrentLicence.GetOptionNb((IOLicenceOptions)appInfo.RestrictByLicence);
            }
            if(appInfo.RestrictByLicenceOption != null && appInfo.RestrictByLicenceOption != "")
            {
                foreach(var opt in appInfo.RestrictByLicenceOption.Split(','))
                {
                    // Each comma-separated option can only lower the limit. For example, a base of
                    // 5 with options giving 2 and 4 ends at 2.
                    _NbAllowed = Math.Min(_NbAllowed, SGBDM.Replicateur.CurrentLicence.OptionsSpecifics(opt));
                }
            }
            this.vLabel2.Text = appInfo.Title;
            this.vLabel3.Text = appInfo.Description;
            // Runs only after _NbAllowed is final, so the initial enabled state and cursor match
            // the licence.
            NbHave = 0;
            try
            {
                // If the image cannot be loaded, the exception is swallowed and the designer's
                // default picture stays.
                this.pictureBox.Image = LoadResources.LoadPack.GetImage("app-" + appInfo.Id + ".png");
            }
            catch { }
        }

        private void AppChoiceItem_MouseEnter(object sender, EventArgs e)
        {
            if(this.Enabled)
            {
                // Disabled tiles get no highlight.
                this.BackColor = SystemColors.ActiveCaption;
                this.vLabel2.ColorFix = true;
                this.vLabel2.ForeColor = SystemColors.ActiveCaptionText;
                this.vLabel3.ColorFix = true;
                this.vLabel3.ForeColor = SystemColors.ActiveCaptionText;
            }
        }

        private void AppChoiceItem_MouseLeave(object sender, EventArgs e)
        {
            // Runs whether or not the tile is enabled, so colours always go back to normal.
            this.BackColor = SystemColors.Control;
            this.vLabel2.ColorFix = false;
            this.vLabel2.ForeColor = SystemColors.ControlText;
            this.vLabel3.ColorFix = false;
            this.vLabel3.ForeColor = SystemColors.ControlText;
        }

        private void vLabel3_Click(object sender, EventArgs e)
        {
            // The label, the title and the picture all pass their clicks to OnClick, so handlers
            // on the tile's own Click see them.
            this.OnClick(e);
        }

        private void vLabel2_Click(object sender, EventArgs e)
        {
            this.OnClick(e);
        }

        private void pictureBox_Click(object sender, EventArgs e)
        {
            this.OnClick(e);
        }
    }
}
