/*
 * A three-step wizard dialog that binds this application to a remote service. Step 1 turns the
 * typed address into its root URL, then runs a background request to /api/Core so that the TLS
 * handshake passes the server certificate to a callback that stores its fingerprint. Step 2 shows
 * that fingerprint read-only so the user can compare it. Step 3 sends the PIN through a client
 * pinned to that fingerprint, stores the response in BindResult and closes the form; BindResult
 * stays null on cancel. _Step, _ServiceURL and _CertificateFP carry state between the steps and
 * the background work.
 */
using System;
using ZalvarenControl;
using Listes;
using ZalvarenControl.Templates;
using AvForm;
using System.Windows.Forms;
using DesignProgress;
using TemplateObjet;

using System.Net;

namespace Parametrage.AppAccess
{
	public class AppBind : VForm
	{
		private norroZo.Core.MetierAppAccess.AppIdResponse _BindResult = null;
		private string _ServiceURL;
		private string _CertificateFP;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label vLabel1;
		private ZalvarenControl.Templates.VButtonTemplate vCancel;
		private System.Windows.Forms.TextBox textBoxEntry;
		private ZalvarenControl.VButton vButtonNext;
		private ZalvarenControl.VLabel vLabelEtape;
		private ZalvarenControl.VLabel vLabelAction;
		private ZalvarenControl.VLabel vLabelEtapeTxt;

		public norroZo.Core.MetierAppAccess.AppIdResponse BindResult
		{
			get
			{
				return _BindResult;
			}
		}

		/// <summary>
		/// Current wizard step, starting at 1; it is advanced only in SetStep(++_Step) after a step
		/// succeeds, so a failed request leaves the user on the same step.
		/// </summary>
		int _Step = 1;

		public AppBind()
		{
			InitializeComponent();
			SetStep(_Step);
			Shown += (s, e) => { textBoxEntry.Focus(); };
		}

		/// <summary>
		/// Resets the shared entry box for a step: it clears the box, makes it read-only only on
		/// step 2, and forces lower case for the URL and upper case for the fingerprint and PIN.
		/// </summary>
		void SetStep(int idx)
		{
			textBoxEntry.Text = "";
			vLabelEtape.Text = idx.ToString();
			vLabelEtapeTxt.Text = String.Format("Etape {0}", idx);
			textBoxEntry.ReadOnly = (idx == 2);

			switch (idx)
			{
				case 1:
					vLabelAction.Text = "Entrez l'adresse (URL) du service :";
					textBoxEntry.CharacterCasing = CharacterCasing.Lower;
					break;
				case 2:
					vLabelAction.Text = "Vérifiez que l'empreinte du certificat correspond avant de continuer...";
					textBoxEntry.CharacterCasing = CharacterCasing.Upper;
					break;
				case 3:
					vLabelAction.Text = "Entrez le code PIN que vous a donné l'administrateur :";
					textBoxEntry.CharacterCasing = CharacterCasing.Upper;
					break;
			}

			textBoxEntry.Focus();
		}

		bool CustomCertificateValidation(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			// Records the certificate hash as uppercase hex; it is displayed at step 2 and passed
			// to SetPinnedCertificate at step 3.
			_CertificateFP = certificate.GetCertHashString().ToUpper();
			return true;
		}

		private void vCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void vButtonNext_Click(object sender, EventArgs e)
		{
			switch (_Step)
			{
				case 1: // vérification de l'URL du service
					_ServiceURL = textBoxEntry.Text.Trim();
					if (_ServiceURL == "")
					{
						new VCtrlHotSpot(
							textBoxEntry,
							"Vous devez renseigner l'adresse du service !",
							"Si vous ne le connaissez pas, contactez le support informatique.",
							AvForm.HotSpot.VCtrlHotSpotMode.PUISE);
					}
					else
					{
						if (!_ServiceURL.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !_ServiceURL.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
						{
							_ServiceURL = "https://" + _ServiceURL;
						}

						Uri adresse;
						if (!Uri.TryCreate(_ServiceURL, UriKind.Absolute, out adresse))
						{
							new VCtrlHotSpot(
								textBoxEntry,
								"L'adresse du service n'est pas valide !",
								"Vérifiez l'adresse (URL) que vous a donnée le support informatique.",
								AvForm.HotSpot.VCtrlHotSpotMode.PUISE);
							break;
						}
						_ServiceURL = new Uri(adresse, "/").ToString();

						new Traitment().OnDo((tt, stats) =>
						{
							HttpWebRequest request = WebRequest.CreateHttp(new Uri(new Uri(_ServiceURL), "/api/Core"));
							request.ServerCertificateValidationCallback = CustomCertificateValidation;
							request.GetResponse().Close(); // seulement pour déclencher la validation SSL !
						}).
						OnNoError(tt =>
						{
							SetStep(++_Step);
							// The fingerprint is written after SetStep, because SetStep clears the
							// box.
							textBoxEntry.Text = _CertificateFP;
						}).
						BeginExecute(this);
					}
					break;
				case 2: // Vérification du CERTIFICAT
					// Pressing Next is the user's confirmation of the fingerprint; the code makes
					// no comparison here.
					SetStep(++_Step);
					break;
				case 3: // pincode
					string pincode = textBoxEntry.Text.Trim();
					if (pincode == "")
					{
						new VCtrlHotSpot(
							textBoxEntry,
							"Vous devez renseigner un code PIN !",
							"Le code PIN est affiché sur le panneau de l'administrateur qui a autorisé votre connexion !",
							AvForm.HotSpot.VCtrlHotSpotMode.PUISE);
					}
					else
					{
						new Traitment().OnDo((tt, stats) =>
						{
							using (piu_ClientApi.ClientApi.Core.ClientCore api = new piu_ClientApi.ClientApi.Core.ClientCore(new Uri(new Uri(_ServiceURL), "/api/Core")))
							{
								// Pinning to the fingerprint captured in step 1 ties the PIN
								// exchange to the server whose certificate the user saw at step 2.
								api.SetPinnedCertificate(_CertificateFP);
								_BindResult = api.AppGetBinding(pincode);
							}
						}).
						OnNoError(tt =>
						{
							SetStep(++_Step);
							Close();
						}).
						BeginExecute(this);
					}
					break;
				default:
					this.Close();
					break;
			}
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
			this.vLabel1 = new System.Windows.Forms.Label();
			this.vCancel = new ZalvarenControl.Templates.VButtonTemplate();
			this.textBoxEntry = new System.Windows.Forms.TextBox();
			this.vButtonNext = new ZalvarenControl.VButton();
			this.vLabelEtape = new ZalvarenControl.VLabel();
			this.vLabelAction = new ZalvarenControl.VLabel();
			this.vLabelEtapeTxt = new ZalvarenControl.VLabel();
			this.SuspendLayout();
			// vLabel1
			this.vLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.vLabel1.Location = new System.Drawing.Point(16, 13);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.vLabel1.Size = new System.Drawing.Size(391, 27);
			this.vLabel1.TabIndex = 4;
			this.vLabel1.Text = "Vous êtes en train de connecter cette application avec un service Rensaren.";
			this.vToolTip.SetToolTip(this.vLabel1, "");
			// vCancel
			this.vCancel.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Cancel;
			this.vCancel.Location = new System.Drawing.Point(365, 143);
			this.vCancel.Name = "vCancel";
			this.vCancel.TabIndex = 6;
			this.vToolTip.SetToolTip(this.vCancel, "Annule la modification des données et revient aux valeurs précédentes");
			this.vCancel.UseVisualStyleBackColor = true;
			this.vCancel.Click += new System.EventHandler(this.vCancel_Click);
			// textBoxEntry
			this.textBoxEntry.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxEntry.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.textBoxEntry.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxEntry.ForeColor = System.Drawing.Color.ForestGreen;
			this.textBoxEntry.Location = new System.Drawing.Point(19, 99);
			this.textBoxEntry.Name = "textBoxEntry";
			this.textBoxEntry.Size = new System.Drawing.Size(512, 26);
			this.textBoxEntry.TabIndex = 10;
			this.textBoxEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.vToolTip.SetToolTip(this.textBoxEntry, "");
			// vButtonNext
			this.vButtonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.vButtonNext.IconSize = 32;
			this.vButtonNext.ImageFromIconPack = null;
			this.vButtonNext.Location = new System.Drawing.Point(446, 143);
			this.vButtonNext.MultiLineLabel = true;
			this.vButtonNext.Name = "vButtonNext";
			this.vButtonNext.Size = new System.Drawing.Size(99, 23);
			this.vButtonNext.TabIndex = 12;
			this.vButtonNext.Text = "Suivant >>>";
			this.vToolTip.SetToolTip(this.vButtonNext, "");
			this.vButtonNext.UseVisualStyleBackColor = true;
			this.vButtonNext.Click += new System.EventHandler(this.vButtonNext_Click);
			// vLabelEtape
			this.vLabelEtape.BackColor = System.Drawing.SystemColors.Highlight;
			this.vLabelEtape.ColorFix = true;
			this.vLabelEtape.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.vLabelEtape.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.vLabelEtape.Location = new System.Drawing.Point(19, 49);
			this.vLabelEtape.Name = "vLabelEtape";
			this.vLabelEtape.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.vLabelEtape.Size = new System.Drawing.Size(32, 34);
			this.vLabelEtape.TabIndex = 13;
			this.vLabelEtape.Text = "1";
			this.vLabelEtape.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.vToolTip.SetToolTip(this.vLabelEtape, "");
			// vLabelAction
			this.vLabelAction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.vLabelAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.vLabelAction.Location = new System.Drawing.Point(57, 64);
			this.vLabelAction.Name = "vLabelAction";
			this.vLabelAction.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.vLabelAction.Size = new System.Drawing.Size(474, 21);
			this.vLabelAction.TabIndex = 8;
			this.vLabelAction.Text = "Entrez l'adresse du service auquel se connecter :";
			this.vToolTip.SetToolTip(this.vLabelAction, "");
			// vLabelEtapeTxt
			this.vLabelEtapeTxt.ColorFix = true;
			this.vLabelEtapeTxt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.vLabelEtapeTxt.ForeColor = System.Drawing.SystemColors.Highlight;
			this.vLabelEtapeTxt.Location = new System.Drawing.Point(57, 45);
			this.vLabelEtapeTxt.Name = "vLabelEtapeTxt";
			this.vLabelEtapeTxt.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.vLabelEtapeTxt.Size = new System.Drawing.Size(320, 20);
			this.vLabelEtapeTxt.TabIndex = 14;
			this.vLabelEtapeTxt.Text = "Etape 1";
			this.vToolTip.SetToolTip(this.vLabelEtapeTxt, "");
			// AppBind
			this.AcceptButton = this.vButtonNext;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.vCancel;
			this.ClientSize = new System.Drawing.Size(550, 171);
			this.Controls.Add(this.vLabelEtapeTxt);
			this.Controls.Add(this.vLabelEtape);
			this.Controls.Add(this.vButtonNext);
			this.Controls.Add(this.textBoxEntry);
			this.Controls.Add(this.vLabelAction);
			this.Controls.Add(this.vCancel);
			this.Controls.Add(this.vLabel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AppBind";
			this.ShowIcon = false;
			this.Text = "Jumelage";
			this.vToolTip.SetToolTip(this, "");
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}

}
