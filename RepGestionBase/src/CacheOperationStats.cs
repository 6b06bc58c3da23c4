/*
 * Reads the job queue's row count, error count and total disk size from PostgreSQL into a new
 * CacheOperationStats, rethrowing failures or returning partial results depending on the caller's
 * flag.
 */
using RepCommon;
using System;
using System.Threading.Tasks;

namespace RepGestionBase
{
    public class CacheOperationStats
    {
        public double Size;
        public int Nb;
        public int NbErr;

        public static async Task<CacheOperationStats> RefreshQueueStatsAsync(ContexteReplicateur ctx, bool throwExceptionOnError = true)
        {
            var newCache = new CacheOperationStats();

            using (_ = ctx.Doing("Collection de statistiques sur la queue des travaux..."))
                try
                {
                    // A single pass counts all rows and, through the bitwise test on flag, those
                    // with the ERROR bit set.
                    await ctx.SqlForEachAsync($"SELECT COUNT(*), SUM(CASE WHEN (flag&{Convert.ToInt32(OperationFlag.ERROR)}) <> 0 THEN 1 ELSE 0 END) FROM operations",
                        (DataZalvaren reader) =>
                        {
                            newCache.Nb = reader.GetInt32(0);
                            newCache.NbErr = reader.GetInt32(1);
                        }
                    ).ConfigureAwait(false);

                    // pg_total_relation_size includes the table's indexes and TOAST data.
                    newCache.Size = await ctx.SqlGetAsync<long>("SELECT pg_total_relation_size('operations')").ConfigureAwait(false);
                }
                catch
                {
                    // When false, the error is swallowed and whatever was filled before it is
                    // returned, for example counts set but Size left at 0.
                    if (throwExceptionOnError)
                        throw;
                }

            return newCache;
        }
    }
}
