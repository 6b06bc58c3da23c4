/*
 * Lignes en quarantaine qu'un filtre de données laisse passer.
 */
namespace Filters.Extractor
{
    public static class Filters
    {
        public enum QuarantineState
        {
            No_Qurantine = 0,
            Quarantine_Only,
            All
        }
    }
}
