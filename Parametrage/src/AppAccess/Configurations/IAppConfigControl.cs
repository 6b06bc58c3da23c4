/*
 * Declares a contract for controls that load and save settings through a keyed dictionary of
 * IAppConfig entries.
 */
using System.Collections.Generic;

namespace Parametrage.AppAccess.Configurations
{
    interface IAppConfigControl
    {
        void LoadOptions(Dictionary<string, RepCommon.IAppConfig> options);
        bool SaveOptions(Dictionary<string, RepCommon.IAppConfig> options);
    }
}
