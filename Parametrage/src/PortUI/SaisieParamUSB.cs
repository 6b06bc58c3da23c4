/*
 * Lets the user choose which USB printer driver or device path a TOptionUSB stores in DiversUSB.
 * The parameterless constructor fills the combo. It puts a translated "Aucun" entry at index 0,
 * followed by the results of ListeDriverUSB. The option constructor then selects the stored value.
 * ListeDriverUSB gathers entries from three sources in order: DeviceDesc names under the USBPRINT
 * registry enumeration, device paths of USB devices served by usbprint, and USBUtilits paths
 * prefixed "NEXT:". Only the OK handler writes back to the option, so cancelling leaves it
 * untouched.
 */
using Microsoft.Win32;
using Port;
using Port.OpenPort;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TemplateObjet.ParamsControl;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Parametrage.PortUI
{
    /// <summary>
    /// Summary description for SaisieParamUSB.
    /// </summary>
    public class SaisieParamUSB : AvForm.VForm
    {
		/// <summary>
		/// Set only by the option constructor; vOk_Click writes the chosen combo text back into it.
		/// </summary>
		private TOptionUSB _OptionUSB;
        private System.ComponentModel.IContainer components;
        private VButtonTemplate vAnnule;
        private VButtonTemplate vOk;
        private VGroupBox vGroupBox1;
        private VComboBox vComboBox1;
        private VLabel vLabel1;

        public SaisieParamUSB()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            vComboBox1.Items.Add(LoadResources.LoadPack.Translate("Aucun"));
            foreach (string s in ListeDriverUSB())
            {
                vComboBox1.Items.Add(s);
            }
		}

		public SaisieParamUSB(TOptionUSB OptionUSB) : this()
		{
			_OptionUSB = OptionUSB;

            // If the stored value is no longer among the detected entries, the selection does not
            // match it, and the "Aucun" entry at index 0 is chosen instead.
            vComboBox1.SelectedItem = _OptionUSB.DiversUSB;
            if ((string)vComboBox1.SelectedItem != _OptionUSB.DiversUSB)
            {
                vComboBox1.SelectedIndex = 0;
            }
		}

		private void vAnnule_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void vOk_Click(object sender, System.EventArgs e)
		{
			// The stored text may be the translated "Aucun" entry itself. The form then closes
			// with OK through the button's DialogResult.
			_OptionUSB.DiversUSB = (string)vComboBox1.SelectedItem;
			this.Close();
		}
		#region Code pour récupérer la liste des drivers USB
        /// <summary>
        /// Reads the machine registry and USBUtilits on every call. A missing enumeration key skips
        /// that source, so the result can be empty.
        /// </summary>
        public static List<string> ListeDriverUSB()
        {
            List<string> liste = new List<string>();
            using (RegistryKey rkUSBPRINT = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USBPRINT"))
            {
            if (rkUSBPRINT != null)
            {
                foreach (string s in rkUSBPRINT.GetSubKeyNames())
                {
                    using (RegistryKey rkID = rkUSBPRINT.OpenSubKey(s))
                    {
                        foreach (string ss in rkID.GetSubKeyNames())
                        {
                            using (RegistryKey rk = rkID.OpenSubKey(ss))
                            {
                                string str = "";
                                try
                                {
                                    // A missing or non-string value is swallowed here and leaves
                                    // the empty string.
                                    str = (string)rk.GetValue("DeviceDesc", "");
                                }
                                catch { }
                                // Empty descriptions are skipped and duplicates dropped. The two
                                // later sources are added without this duplicate check.
                                if (str != "" && liste.IndexOf(str) < 0)
                                {
                                    liste.Add(str);
                                }
                            }
                        }
                    }
                }
            }
            }
            // Récupération des imprimantes bi directionnelles
            using (RegistryKey rkUSB = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
            {
            if (rkUSB != null)
            {
                foreach (string s in rkUSB.GetSubKeyNames())
                {
                    using (RegistryKey rkID = rkUSB.OpenSubKey(s))
                    {
                        foreach (string ss in rkID.GetSubKeyNames())
                        {
                            using (RegistryKey rk = rkID.OpenSubKey(ss))
                            {
                                string str = "";
                                try
                                {
                                    // Only devices whose Service value equals usbprint, compared
                                    // case-insensitively, go on to the device path lookup.
                                    str = (string)rk.GetValue("Service", "");
                                }
                                catch { }

                                if (str.ToLower() == "usbprint")
                                {
                                    using (RegistryKey rkParam = rk.OpenSubKey(@"Device Parameters"))
                                    {
                                        str = "";
                                        try
                                        {
                                            str = (string)rkParam.GetValue("SymbolicName", "");
                                        }
                                        catch { }
                                        if (str != "")
                                        {
                                            // Keeps the symbolic name up to and including its
                                            // first '}', then drops its first four characters. For
                                            // example, "abcdXYZ{k}#tail" becomes "abcdXYZ{k}" and
                                            // then "XYZ{k}", which is checked as \\.\XYZ{k}.
                                            str = str.Split('}')[0] + "}";
                                            // Only paths that xPort reports as xAvailable are
                                            // listed, so a port already open elsewhere is left
                                            // out.
                                            if (xPort.IsPortAvailable(@"\\.\" + str.Substring(4)) == xPort.PortStatus.xAvailable)
                                            {
                                                liste.Add(str.Substring(4));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            }
            // Entries from this source get a "NEXT:" prefix, which separates them in DiversUSB
            // from the plain paths of the registry scan.
            foreach (USBUtilits.USBPrinNextGen u in USBUtilits.GetEnumNextGen())
            {
                if (xPort.IsPortAvailable(@"\\.\" + u.USBPRINT.Substring(4)) == xPort.PortStatus.xAvailable)
                {
                    liste.Add("NEXT:" + u.USBPRINT.Substring(4));
                }
            }
            return liste;
        }
        #endregion


		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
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
            this.vAnnule = new ZalvarenControl.Templates.VButtonTemplate();
            this.vOk = new ZalvarenControl.Templates.VButtonTemplate();
            this.vGroupBox1 = new ZalvarenControl.VGroupBox();
            this.vComboBox1 = new ZalvarenControl.VComboBox();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vAnnule
            // 
            this.vAnnule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vAnnule.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Cancel;
            this.vAnnule.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.vAnnule.IconSize = 32;
            this.vAnnule.Image = null;
            this.vAnnule.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vAnnule.ImageFromIconPack = "Annuler";
            this.vAnnule.Location = new System.Drawing.Point(347, 61);
            this.vAnnule.MultiLineLabel = true;
            this.vAnnule.Name = "vAnnule";
            this.vAnnule.Size = new System.Drawing.Size(75, 23);
            this.vAnnule.TabIndex = 2;
            this.vAnnule.Text = "&Annuler";
            this.vToolTip.SetToolTip(this.vAnnule, "Annule la modification des données et revient aux valeurs précédentes");
            this.vAnnule.UseVisualStyleBackColor = true;
            this.vAnnule.Click += new System.EventHandler(this.vAnnule_Click);
            // 
            // vOk
            // 
            this.vOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vOk.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Validate;
            this.vOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.vOk.IconSize = 32;
            this.vOk.Image = null;
            this.vOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vOk.ImageFromIconPack = "Ok";
            this.vOk.Location = new System.Drawing.Point(266, 61);
            this.vOk.MultiLineLabel = true;
            this.vOk.Name = "vOk";
            this.vOk.Size = new System.Drawing.Size(75, 23);
            this.vOk.TabIndex = 1;
            this.vOk.Text = "&Valider";
            this.vToolTip.SetToolTip(this.vOk, "Valide les modifications et ferme la fenêtre");
            this.vOk.UseVisualStyleBackColor = true;
            this.vOk.Click += new System.EventHandler(this.vOk_Click);
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vComboBox1);
            this.vGroupBox1.Controls.Add(this.vLabel1);
            this.vGroupBox1.Location = new System.Drawing.Point(12, 12);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Size = new System.Drawing.Size(410, 43);
            this.vGroupBox1.TabIndex = 0;
            this.vGroupBox1.TabStop = false;
            this.vToolTip.SetToolTip(this.vGroupBox1, "");
            // 
            // vComboBox1
            // 
            this.vComboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vComboBox1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.vComboBox1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.vComboBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.vComboBox1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.vComboBox1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.vComboBox1.FormattingEnabled = true;
            this.vComboBox1.Location = new System.Drawing.Point(133, 13);
            this.vComboBox1.Name = "vComboBox1";
            this.vComboBox1.Size = new System.Drawing.Size(271, 21);
            this.vComboBox1.TabIndex = 1;
            this.vToolTip.SetToolTip(this.vComboBox1, "");
            // 
            // vLabel1
            // 
            this.vLabel1.AutoSize = true;
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(6, 16);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(58, 13);
            this.vLabel1.TabIndex = 0;
            this.vLabel1.Text = "&Pilote USB";
            this.vToolTip.SetToolTip(this.vLabel1, "");
            // 
            // SaisieParamUSB
            // 
            this.AcceptButton = this.vOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.vAnnule;
            this.ClientSize = new System.Drawing.Size(434, 96);
            this.Controls.Add(this.vGroupBox1);
            this.Controls.Add(this.vOk);
            this.Controls.Add(this.vAnnule);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SaisieParamUSB";
            this.Text = "Paramétrage du port USB";
            this.vToolTip.SetToolTip(this, "");
            this.vGroupBox1.ResumeLayout(false);
            this.vGroupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion
    }
}
