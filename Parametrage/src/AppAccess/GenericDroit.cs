/*
 * Edits one profile's rights and parameters, limited to the applications currently selected.
 * changeProfil loads the profile and its store parameters inside SGBDM.Action: the first delegate
 * loads through the connection, the second fills the controls. Add and Remove keep the list of
 * selected application IDs. After each change they rebuild the regular expression of allowed
 * rights and the list of parameter keys, and reload the parameters if a profile is loaded.
 * SaveOptions writes the edited rights back and saves the profile and its parameters. The options
 * dictionary is ignored both when loading and when saving.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using AvControl;
using IOLicence;
using LienSGBDM;
using norteRo.Metier.BaseSetup;
using norroZo.Parametre;
using Parametrage.AppAccess.Configurations;
using System.Linq;
using System.Xml.Linq;
using ZalvarenControl;
using LoadResources;
using NetworkLayer;
using RepMetier;

namespace Parametrage.AppAccess
{
    public partial class GenericDroit : VUserControl, IAppConfigControl
    {
        private MetierProfil _MetierProfil;
        private MetierParametre _MetierParametre;

        /// <summary>
        /// Selected application IDs in the order they were added, with no duplicates. This list
        /// drives both the rights pattern and the parameter keys.
        /// </summary>
        List<string> ListID = new List<string>();

        public GenericDroit()
        {
            InitializeComponent();
            this.userRightsControl1.OpenDefault = true;
        }

        public void LoadOptions(Dictionary<string, RepCommon.IAppConfig> options)
        {
        }

        public bool SaveOptions(Dictionary<string, RepCommon.IAppConfig> options)
        {
            if (_MetierProfil != null)
            {
                // Copied into a local, so the save delegate keeps this profile even if another
                // profile is loaded before it runs.
                var metierProfil = _MetierProfil;
                // The edited rights must be pushed into the profile before Sauvegarde, or the save
                // writes the old rights.
                metierProfil.SetProfilRights(this.userRightsControl1.UserRights);
                SGBDM.Action(
                    this.FindForm(), 
                    c =>
                    {
                        metierProfil.Sauvegarde(c);
                        paramsUsers1.SaveParams(c.ProgressTraitment);
                    },
                    t => 
                    { 
                        return; 
                    });
            }
            // Returns true even when no profile is loaded and nothing is saved.
            return true;
        }

        public void changeProfil(long? no_profil)
        {
            if (no_profil == null)
            {
                // Clearing the profile empties the rights editor. The parameters tab and
                // _MetierParametre are left as they were.
                this._MetierProfil = null;
                this.userRightsControl1.UserRights = new Rights();
            }
            else if (this._MetierProfil == null || this._MetierProfil.GetNoProfil() != no_profil)
            {
                MetierProfil prof = null;
                MetierParametre setParams = null;
                SGBDM.Action(
                    this.FindForm(), 
                    c =>
                    {
                        List<PluginMetier> plugs = new List<PluginMetier>();
                        plugs.Add(new PMGroupProfilGroupeDeDroit());
                        prof = MetierProfil.LoadFromProfil(c, no_profil.Value.ToString(), plugs, c.IOLicence, Parametre.Params.Set.FiltreSet());
                        // Parameters are loaded for the profile's own store number.
                        setParams = MetierParametre.LoadFromAllMagasinProfil(c, c.IOLicence, Parametre.Params.Set, prof.GetProfilNoMagasin().ToString(), no_profil.Value.ToString());
                    },
                    t =>
                    {
                        _MetierProfil = prof;
                        this.userRightsControl1.UserRights = prof.GetProfilRights();
                        this.userRightsControl1.RestrictToToken = prof.GetProfilTypeProg();
                        this.userRightsControl1.SetUserRights(prof.GetProfilRights(), prof.GetProfilTypeProg(), prof.GetRightsGroupeProfil());

                        try
                        {
                            // Profile number 16384 gets a read-only rights editor. If this check
                            // throws, Enabled is left unchanged.
                            if (this._MetierProfil.GetNoProfil() == 16384L)
                            {
                                this.userRightsControl1.Enabled = false;
                            }
                            else
                            {
                                this.userRightsControl1.Enabled = true;
                            }
                        }
                        catch { }

                        var mag = Parametre.CurrentUser.Params.SystemCache.Magasins.GetByNo(prof.GetProfilNoMagasin(), true);
                        this.vLabel1.Text = LoadPack.StringFormat("Magasin de référence : {0}", RepCommon.ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, new object[] { mag.OrdreMagasin, mag.Code, mag.Nom, mag.Ville, mag.NomSociete }));

                        // Only the keys from getParams are shown. _MetierParametre is set
                        // afterwards, so Add and Remove can later reload with a new key list.
                        this.paramsUsers1.Chargement(setParams,null,getParams());
                        this._MetierParametre = setParams;
                        return;
                    });
            }
        }

        public void Add(string ID)
        {
            if(!ListID.Contains(ID))
                ListID.Add(ID);
            this.userRightsControl1.DroitAutorise = autoriseDroit();

            if (this._MetierParametre != null)
            {
                this.paramsUsers1.Chargement(this._MetierParametre, null, getParams());
            }

        }

        public void Remove(string ID)
        {
            if(ListID.Contains(ID))
                ListID.Remove(ID);
            this.userRightsControl1.DroitAutorise = autoriseDroit();

            if (this._MetierParametre != null)
            {
                this.paramsUsers1.Chargement(this._MetierParametre, null, getParams());
            }

        }

        string[] getParams()
        {
            List<string> param = new List<string>();
            foreach (string ID in ListID)
            {
                param.Add(ID.ToLower());
            }

            // These checks compare the raw IDs and are case-sensitive. For ["rayonnage","invbar"]
            // the result is ["rayonnage","invbar","minifichestock","mouvement"].
            if(ListID.Contains("rayonnage") || ListID.Contains("compagnon"))
            {
                param.Add("minifichestock");
            }

            if (ListID.Contains("entreebar") || ListID.Contains("sortiebar") || ListID.Contains("invbar"))
            {
                param.Add("mouvement");
            }

            return param.ToArray();
        }

        /// <summary>
        /// Joins one alternative per ID, each between ^ and $. For ["caisse","stock"] this gives
        /// "^appcaisse.*$|^appstock.*$", and an empty list gives "^$".
        /// </summary>
        private string autoriseDroit()
        {
            StringBuilder stb = new StringBuilder();
            stb.Append("^");

            int idx = 0;
            foreach(string ID in ListID)
            {
                if (idx != 0)
                    stb.Append("$|^"); 

                stb.Append("app" + ID.ToLower() + ".*");

                idx++;
            }

            stb.Append("$");
            
            return stb.ToString();
        }
    }
}
