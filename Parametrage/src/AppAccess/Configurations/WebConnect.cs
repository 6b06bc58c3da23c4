/*
 * Edits a WebConnectConfig held in a shared options dictionary. LoadOptions reads the entry (or a
 * default one) into the designer's controls, and SaveOptions builds a fresh config from those
 * controls and writes it back under the same key. The CheckedChanged handlers keep the enabled
 * state of dependent controls in step. One rule recurs in them: the product filter can be used
 * only unless both "use site" and "only published" are checked.
 */
using System.Collections.Generic;

using RepCommon;

namespace Parametrage.AppAccess.Configurations
{
    public partial class WebConnect : ZalvarenControl.VUserControl, IAppConfigControl
    {
        /// <summary>
        /// Dictionary key that LoadOptions reads and SaveOptions overwrites; both must use the same
        /// value for a saved config to be found again.
        /// </summary>
        const string CfgKey = "WebConnect.Cfg";

        public WebConnect()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Only hides the group: its controls are still filled by LoadOptions and read by
        /// SaveOptions, so their saved values carry over unchanged.
        /// </summary>
        public void DisableWebConnectOnlyOptions()
        {
            this.groupBoxWebConnectOnly.Visible = false;
        }


        public void LoadOptions(Dictionary<string, IAppConfig> options)
        {
            // Gives the filter component the FROM clause its filters apply to, before any saved
            // XML filter is assigned further down.
            this.frontEndFilterComponent1.FilterQuery("FROM critmod as __c LEFT JOIN modele as __m USING(no_modele)");

            // A missing key or an entry of another type both fall back to a default config, so the
            // rest of the method never sees null.
            WebConnectConfig cfg = null;
            if (options.ContainsKey(CfgKey))
            {
                cfg = options[CfgKey] as WebConnectConfig;
            }
            if (cfg == null)
            {
                cfg = new WebConnectConfig();
            }

            // A null store list means "all stores"; an empty list would leave the box unchecked
            // with nothing selected.
            this.vAllMags.Checked = cfg.NoMagasins == null;
            this.vAllMagClient.Checked = cfg.NoMagasinsClients == null;

            this.browseMagasins.Enabled = !this.vAllMags.Checked;
            this.browseMagasinsClient.Enabled = !this.vAllMagClient.Checked;
            // Saved selections can only be applied once the list exists, so this handler runs
            // after GeneListe builds it, then re-applies the enabled state.
            this.browseMagasins.BrowseGenerated += (s, e) =>
            {
                if (cfg.NoMagasins != null)
                    this.browseMagasins.IncludeListMags(cfg.NoMagasins);

                this.browseMagasins.Enabled = !this.vAllMags.Checked;
            };

            this.browseMagasins.GeneListe();
            this.browseMagasinsClient.BrowseGenerated += (s, e) =>
            {
                if (cfg.NoMagasinsClients != null)
                    this.browseMagasinsClient.IncludeListMags(cfg.NoMagasinsClients);

                this.browseMagasinsClient.Enabled = !this.vAllMagClient.Checked;
            };

            this.browseMagasinsClient.GeneListe();

            this.avMagReference.ChoixNo = cfg.NoMagasin;
            this.avRechFileSiteInternet.ChoixNo = cfg.NoSite;

            this.textBoxPrefix.Text = cfg.Prefix;
            // A site number of 0 stands for "no site", matching SaveOptions, which writes 0 when
            // the box is unchecked.
            this.vCheckBoxUseSite.Checked = cfg.NoSite != 0;
            
            this.vCheckBoxExportClients.Checked = cfg.ExportClients;
            this.vClientMail.Checked = cfg.ExportClientsMail;
            this.vCheckBoxImportClients.Checked = cfg.ImportClients;

            this.vCheckBoxExportBons.Checked = cfg.ExportBons;
            this.vCheckBoxImportBons.Checked = cfg.ImportBons;

            this.vCheckBoxChangeClients.Checked = cfg.ModifyClients;
            this.vCheckBoxImportTransfert.Checked = cfg.ImportTransferts;
            this.vCheckBoxImportVenteEnGros.Checked = cfg.ImportVenteEnGros;
            this.vCheckBoxImportVentes.Checked = cfg.ImportVentes;
            this.vCheckBoxExportResa.Checked = cfg.ExportReservations;
            this.vCheckBoxImportResa.Checked = cfg.ImportReservations;
            this.vCheckBoxExportPA.Checked = cfg.ExportPA;
            this.vCheckEVente.Checked = cfg.ExportVentes;
            this.vTextBoxCodeCaisse.Text = cfg.CodeCaisse.ToString();
            this.vTextBoxCodeVendeur.Text = cfg.CodeCaissier.ToString();
            this.vStokMin.ValueInt= cfg.StockMin;

            // The "only published" choice is kept only when a positive site number is stored.
            this.vCBOnlyPublicated.Checked = cfg.NoSite > 0 ? cfg.QueProduitsPublies : false;

            // Called directly so the site, filter and button enabled states follow the values just
            // loaded, whether or not the assignments above raised events.
            vCheckBoxUseSite_CheckedChanged(this, System.EventArgs.Empty);
            vCheckFiltre.Enabled = !vCheckBoxUseSite.Checked || !vCBOnlyPublicated.Checked;
            // A null XMLFilter means no filter was saved, so the box starts unchecked.
            vCheckFiltre.Checked = cfg.XMLFilter != null && vCheckFiltre.Enabled;
            filtreBouton1.Enabled = vCheckFiltre.Checked && (!vCheckBoxUseSite.Checked || !vCBOnlyPublicated.Checked);
            // When the button is disabled, the component keeps its designer default filter.
            if (filtreBouton1.Enabled)
                this.frontEndFilterComponent1.XMLFilter = cfg.XMLFilter ?? "";

        }


        public bool SaveOptions(Dictionary<string, IAppConfig> options)
        {
            WebConnectConfig cfg = new WebConnectConfig();

            cfg.NoMagasin = this.avMagReference.ChoixNo;
            // Storing 0 here makes LoadOptions leave "use site" unchecked next time.
            cfg.NoSite =  this.vCheckBoxUseSite.Checked ? this.avRechFileSiteInternet.ChoixNo: 0;

            // Null is saved for "all stores"; otherwise the reference store is added if missing.
            // Example: selection {3, 5} with reference store 7 saves {3, 5, 7}.
            if (this.vAllMags.Checked)
            {
                cfg.NoMagasins = null;
            }
            else
            {
                cfg.NoMagasins = this.browseMagasins.GetNoMagains();
                if (!cfg.NoMagasins.Contains(cfg.NoMagasin))
                {
                    cfg.NoMagasins.Add(cfg.NoMagasin);
                }
            }

            if (this.vAllMagClient.Checked)
            {
                cfg.NoMagasinsClients = null;
            }
            else
            {
                cfg.NoMagasinsClients = this.browseMagasinsClient.GetNoMagains();
                if (!cfg.NoMagasinsClients.Contains(cfg.NoMagasin))
                {
                    cfg.NoMagasinsClients.Add(cfg.NoMagasin);
                }
            }

            cfg.QueProduitsPublies = this.vCheckBoxUseSite.Checked ? this.vCBOnlyPublicated.Checked : false;
            cfg.ImportClients = this.vCheckBoxImportClients.Checked;
            cfg.ExportClients = this.vCheckBoxExportClients.Checked;
            cfg.ExportClientsMail = this.vClientMail.Checked;
            // A blank prefix is replaced by a UTC timestamp; with an unpadded hour it has 11 or 12
            // digits.
            cfg.Prefix = this.textBoxPrefix.Text.Trim()==""? System.DateTime.UtcNow.ToString("yyMMddHmmss") : this.textBoxPrefix.Text.Trim() ;
            cfg.ExportBons = this.vCheckBoxExportBons.Checked;
            cfg.ImportBons = this.vCheckBoxImportBons.Checked;

            cfg.ModifyClients = this.vCheckBoxChangeClients.Checked;
            cfg.ImportTransferts = this.vCheckBoxImportTransfert.Checked;
            cfg.ImportVenteEnGros = this.vCheckBoxImportVenteEnGros.Checked;
            cfg.ImportVentes = this.vCheckBoxImportVentes.Checked;
            cfg.ExportPA = this.vCheckBoxExportPA.Checked;
            cfg.ExportVentes = this.vCheckEVente.Checked;
            cfg.ExportReservations = this.vCheckBoxExportResa.Checked;
            cfg.ImportReservations = this.vCheckBoxImportResa.Checked;

            // Empty or non-numeric text saves 0, the same value LoadOptions displays as "0".
            if (!int.TryParse(this.vTextBoxCodeCaisse.Text, out cfg.CodeCaisse))
            {
                cfg.CodeCaisse = 0;
            }
            if (!int.TryParse(this.vTextBoxCodeVendeur.Text, out cfg.CodeCaissier))
            {
                cfg.CodeCaissier = 0;
            }

            cfg.StockMin = this.vStokMin.ValueInt; 

            // The filter is saved only under the same condition that enables it in the UI;
            // otherwise null, so reload shows it unchecked.
            if ((!vCheckBoxUseSite.Checked || !vCBOnlyPublicated.Checked) && vCheckFiltre.Checked)
            {
                cfg.XMLFilter = frontEndFilterComponent1.XMLFilter;
            }
            else
            {
                cfg.XMLFilter = null;
            }

            options[CfgKey] = cfg;
            // No input is rejected here, so the method returns true.
            return true;
        }


        private void vAllMags_CheckedChanged(object sender, System.EventArgs e)
        {
            this.browseMagasins.Enabled = !this.vAllMags.Checked;
        }


        private void vCheckBoxUseSite_CheckedChanged(object sender, System.EventArgs e)
        {
            this.avRechFileSiteInternet.Enabled = vCheckBoxUseSite.Checked;
            this.vCBOnlyPublicated.Enabled = vCheckBoxUseSite.Checked;

            // Unchecking "use site" frees the filter even if "only published" is still checked,
            // since that box is then ignored.
            vCheckFiltre.Enabled = !vCheckBoxUseSite.Checked || !vCBOnlyPublicated.Checked;
            filtreBouton1.Enabled = vCheckFiltre.Checked && (!vCheckBoxUseSite.Checked || !vCBOnlyPublicated.Checked);
        }


        private void vAllMagClient_CheckedChanged(object sender, System.EventArgs e)
        {
            this.browseMagasinsClient.Enabled = !this.vAllMagClient.Checked;
        }

        private void vCheckBoxExportClients_CheckedChanged(object sender, System.EventArgs e)
        {
            // The e-mail restriction applies to client exports, so it is usable only while exports
            // are checked.
            this.vClientMail.Enabled = this.vCheckBoxExportClients.Checked;
        }

        private void vCBOnlyPublicated_CheckedChanged(object sender, System.EventArgs e)
        {
            vCheckFiltre.Enabled = !vCheckBoxUseSite.Checked || !vCBOnlyPublicated.Checked;
            filtreBouton1.Enabled = vCheckFiltre.Checked && (!vCheckBoxUseSite.Checked || !vCBOnlyPublicated.Checked);
        }

        private void vCheckFiltre_CheckedChanged(object sender, System.EventArgs e)
        {
            // The button also needs the site condition, because vCheckFiltre may keep its check
            // after being disabled.
            filtreBouton1.Enabled = vCheckFiltre.Checked && (!vCheckBoxUseSite.Checked || !vCBOnlyPublicated.Checked);
        }
    }
}
