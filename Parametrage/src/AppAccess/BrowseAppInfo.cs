/*
 * In-memory browse list of AppInfo records, all behaviour inherited from BrowseMem.
 */
using norroZo.Core;
using norroZo.Core.DBTables;
using Listes;

namespace Parametrage.AppAccess
{
    internal class BrowseAppInfo : BrowseMem<AppInfo>
    {
        public BrowseAppInfo() : base()
        {
        }
    }
}
