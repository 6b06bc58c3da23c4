/*
 * Reads the saved RFID store list from the shared options dictionary and ticks those stores once
 * the picker has built its list; on save, writes the picked store numbers back under one fixed
 * key.
 */
using RepCommon;
using System.Collections.Generic;
using ZalvarenControl;

namespace Parametrage.AppAccess.Configurations
{
    public partial class ApiRFID : VUserControl, IAppConfigControl
    {
        private const string CfgKey = "ApiRFID.Cfg";

        public ApiRFID()
        {
            InitializeComponent();
        }

        public void LoadOptions(Dictionary<string, IAppConfig> options)
        {
            ApiRFIDConfig cfg = null;
            if (options.ContainsKey(CfgKey)) cfg = options[CfgKey] as ApiRFIDConfig;
            if (cfg == null) cfg = new ApiRFIDConfig();

            // The handler is attached before GeneListe so the saved stores are ticked only after
            // the list exists.
            browseMagasins.BrowseGenerated += (s, e) =>
            {
                if (cfg.NoMagasins != null)
                    browseMagasins.IncludeListMags(cfg.NoMagasins);
            };
            browseMagasins.GeneListe();

        }
        
        public bool SaveOptions(Dictionary<string, IAppConfig> options)
        {
            ApiRFIDConfig cfgRFID = new ApiRFIDConfig();
            cfgRFID.NoMagasins = browseMagasins.GetNoMagains();
            // Add throws if the key is already present.
            options.Add(CfgKey, cfgRFID);
            return true;
        }


    }
}
