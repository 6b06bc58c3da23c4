/*
 * Pairs a database size with queue statistics, which start as an empty stats object.
 */
namespace RepGestionBase
{
    public class RepDbStats
    {
        public ulong DBSize;
        public CacheOperationStats OpQueue = new CacheOperationStats();
    }
}
