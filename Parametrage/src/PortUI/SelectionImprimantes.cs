/*
 * Shows one large button per configured label printer plus a "Défaut" button. The choice is
 * returned through the public Port and Libelle fields. The constructor reads the current user's
 * parameters and adds a button for each slot whose port type is not Aucun. The default button
 * takes its port from ParamsIEltron. Each button carries its TOptionPort in Tag, and B_Click
 * copies it and the button text, sets OK and closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Port;
using TemplateObjet.ParamsControl;
using ZalvarenControl;

namespace Parametrage.PortUI
{
	/// <summary>
	/// Summary description for SelectionImprimantes.
	/// </summary>
	public class SelectionImprimantes : AvForm.VForm
	{
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Keep their initial values unless a button is clicked.
        /// </summary>
        public TOptionPort Port = new TOptionPort();
        public String Libelle = "";
#region Constructeur

		public SelectionImprimantes()
		{
			InitializeComponent();
            this.DialogResult = DialogResult.Cancel;
            IParamsValues values = Parametre.CurrentUser.Params;
            // Each new docked-Top button sits above the earlier ones, so counting down makes the
            // list read Défaut, then slot 0, 1 and onward from the top.
            for (int n = IP.NbImprimante - 1; n >= 0; n--)
            {
                // For n = 2 this reads ParamsIEltron2, and the button label comes from
                // ParamsIEltronLibelle2.
                TOptionPort P = (values.GetValue("ParamsIEltron" + n.ToString()) as SerialiseurOption)?.OptionPort;
                if (P != null && P.TypeDePort != TypeDePort.Aucun)
                {
                    VButton B = new VButton();
                    B.Dock = DockStyle.Top;
                    B.Text = values.GetString("ParamsIEltronLibelle" + n.ToString());
                    B.Height = 60;
                    B.Font = new Font("Microsoft Sans Serif", 16);
                    Controls.Add(B);
                    B.Tag = P;
                    B.Click += new System.EventHandler(B_Click);
                }
            }
            VButton BD = new VButton();
            BD.Dock = DockStyle.Top;
            BD.Text = "Défaut";
            BD.Height = 60;
            BD.Font = new Font("Microsoft Sans Serif", 16);
            // The default button is added even when its port type is Aucun (or no printer slot is declared).
            BD.Tag = (values.GetValue("ParamsIEltron") as SerialiseurOption)?.OptionPort;
            BD.Click += new System.EventHandler(B_Click);
            this.Controls.Add(BD);
        }
        private void B_Click(object sender, System.EventArgs e)
        {
            // The Tag was set in the constructor to the slot's TOptionPort.
            Port = (TOptionPort)((VButton)sender).Tag;
            Libelle = ((VButton)sender).Text;
            DialogResult = DialogResult.OK;
            this.Close();
        }
#endregion
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(426, 548);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "ElectionImprimantes";
			this.Text = "Sélectionner une imprimante";
			this.vToolTip.SetToolTip(this, "");
			this.ResumeLayout(false);

		}
	}
}
