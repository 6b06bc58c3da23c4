/*
 * Lists the applications of a given type as clickable items, leaving out those whose Id is in
 * alreadyHave and, when supportLauncherOnly is set, those without launcher support, and returns
 * the clicked one through ChoosenApp. Once shown, the form stays disabled while a background query
 * counts, per application Id, the active app_access rows that list it. The counts are then written
 * to each item's NbHave before the form is enabled. If no item passed the filters, the form closes
 * instead.
 */
using System;
using System.Collections.Generic;
using ZalvarenControl;
using AvForm;
using System.Windows.Forms;
using DesignProgress;
using TemplateObjet;
using LienSGBDM;
using RepGestionSQL;
using RepGestionBase;

namespace Parametrage.AppAccess
{
    class AppChoice : VForm
	{
		/// <summary>
		/// Stays null unless an item is clicked, so callers can tell a choice from a cancel.
		/// </summary>
		public norroZo.Core.AppInfo ChoosenApp = null;

		private System.ComponentModel.IContainer components = null;
		private ZalvarenControl.VPanel vPanel1;
		private ZalvarenControl.VLabel vLabel2;
		private ZalvarenControl.VPanel vPanelContent;

		public AppChoice() : this(norroZo.Core.AppInfo.AppType.Any) { }

		public AppChoice(norroZo.Core.AppInfo.AppType appType, bool supportLauncherOnly = false, HashSet<string> alreadyHave = null)
		{
			InitializeComponent();

			foreach (var app in norroZo.Core.MetierAppAccess.GetApplications(appType)) {
				if (!(alreadyHave != null && alreadyHave.Contains(app.Id)))
				{
					if (!supportLauncherOnly || app.SupportLauncherMode)
					{
						var item = new AppChoiceItem(app) { Dock = System.Windows.Forms.DockStyle.Top };
						item.Click += C_Click;
						vPanelContent.Controls.Add(item);
					}
				}
			}

			if(appType == norroZo.Core.AppInfo.AppType.Api) {
				vLabel2.Text = "Quelle API souhaitez-vous ouvrir à votre prestataire ?";
			} else {
				vLabel2.Text = "Quelle application souhaitez-vous ajouter sur votre appareil ?";
			}

			// Disabled until the counts arrive, so that no item can be picked before its NbHave is
			// set.
			this.Enabled = false;
			Shown += (s, e) => {
				if (vPanelContent.Controls.Count == 0)
				{
					Close();
					MessageBox.Show("Toutes les applications ont déjà été installées", "Erreur", MessageBoxButtons.OK);
				}
				else
				{
					Dictionary<string, int> counts = new Dictionary<string, int>();
					new Traitment().OnDo((tt, stats) =>
					{
						using (ContexteFrontEnd ctx = new ContexteFrontEnd(tt)) {
							ctx.SQLReader("SELECT apps_id FROM app_access WHERE suspended = 0 AND quarantaine = 0",
								(SQLReaderResult c) =>
								{
									// apps_id holds comma-separated Ids; a row "a,b" adds one to
									// both "a" and "b".
									foreach (string app_id in c.DataReader.GetString(0).Split(',')) {
										if (!counts.ContainsKey(app_id)) { counts[app_id] = 0; }
										counts[app_id]++;
									}
								});
						}
					}).OnNoError(tt =>
					{
						// Interface Update
						foreach (var pControl in vPanelContent.Controls) {
							AppChoiceItem pItem = pControl as AppChoiceItem;
							if (pItem != null) {
								// An application missing from every row gets 0.
								pItem.NbHave = counts.ContainsKey(pItem.AppInfo.Id) ? counts[pItem.AppInfo.Id] : 0;
							}
						}
						this.Enabled = true;
					}).BeginExecute(this);
				}
			};
		}

		private void C_Click(object sender, EventArgs e)
		{
			AppChoiceItem c = sender as AppChoiceItem;
			ChoosenApp = c.AppInfo;
			this.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.vPanel1 = new ZalvarenControl.VPanel();
			this.vLabel2 = new ZalvarenControl.VLabel();
			this.vPanelContent = new ZalvarenControl.VPanel();
			this.vPanel1.SuspendLayout();
			this.SuspendLayout();
			// vPanel1
			this.vPanel1.Controls.Add(this.vLabel2);
			this.vPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.vPanel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.vPanel1.Location = new System.Drawing.Point(2, 2);
			this.vPanel1.Name = "vPanel1";
			this.vPanel1.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.vPanel1.Size = new System.Drawing.Size(565, 42);
			this.vPanel1.TabIndex = 7;
			this.vToolTip.SetToolTip(this.vPanel1, "");
			// vLabel2
			this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.vLabel2.Location = new System.Drawing.Point(11, 8);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.vLabel2.Size = new System.Drawing.Size(537, 28);
			this.vLabel2.TabIndex = 5;
			this.vLabel2.Text = "Quelle application souhaitez-vous connecter au système ?";
			this.vToolTip.SetToolTip(this.vLabel2, "");
			// vPanelContent
			this.vPanelContent.AutoScroll = true;
			this.vPanelContent.BackColor = System.Drawing.SystemColors.Window;
			this.vPanelContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vPanelContent.Location = new System.Drawing.Point(2, 44);
			this.vPanelContent.Name = "vPanelContent";
			this.vPanelContent.Padding = new System.Windows.Forms.Padding(8);
			this.vPanelContent.Size = new System.Drawing.Size(565, 386);
			this.vPanelContent.TabIndex = 8;
			this.vToolTip.SetToolTip(this.vPanelContent, "");
			// AppChoice
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(569, 432);
			this.Controls.Add(this.vPanelContent);
			this.Controls.Add(this.vPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AppChoice";
			this.ShowIcon = false;
			this.Text = "Choix du type d'application";
			this.vToolTip.SetToolTip(this, "");
			this.vPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
