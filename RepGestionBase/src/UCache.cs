/*
 * Provides keyed caches that empty themselves when listed tables change. The base class keeps a
 * name and a set of table names; TablesHasChanged compares reported tables against that set and
 * calls Invalidate at most once per call. The generic subclass stores entries in a concurrent
 * dictionary, leaves loading to Fetch and FetchAsync, and lets callers enumerate the stored
 * values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RepGestionBase
{
    public abstract class UCache
    {
        public readonly string CacheName;
        /// <summary>
        /// Set semantics: registering a table twice has no extra effect, and names are compared
        /// case-sensitively.
        /// </summary>
        private readonly HashSet<string> _InvalidateOnTables = new HashSet<string>();

        public UCache(string cacheName, params string[] invalidateOnTables)
        {
            this.CacheName = cacheName;

            this.InvalidateOnTables(invalidateOnTables);
        }

        public void InvalidateOnTables(IEnumerable<string> tables)
        {
            // A null sequence is ignored, so a cache can be built without any tables.
            if (tables != null)
            {
                foreach (var tableName in tables)
                {
                    _InvalidateOnTables.Add(tableName);
                }
            }
        }

        internal void TablesHasChanged(ContexteMetier ctx, IEnumerable<string> modifiedTables)
        {
            if (modifiedTables != null)
            {
                foreach (var tableName in modifiedTables)
                {
                    if (_InvalidateOnTables.Contains(tableName))
                    {
                        Invalidate(ctx);
                        // Stops at the first matching table, so one batch of changes triggers a
                        // single Invalidate.
                        return;
                    }
                }
            }
        }

        public abstract void Invalidate(ContexteMetier ctx);
    }

    public abstract class UCache<TK, TV> : UCache, IEnumerable<TV>
    {
        protected ConcurrentDictionary<TK, TV> _CacheData = new ConcurrentDictionary<TK, TV>();

        public UCache(string cacheName, params string[] invalidateOnTables) : base(cacheName, invalidateOnTables)
        {
        }

        public abstract TV Fetch(ContexteMetier ctx, TK key);

        public abstract Task<TV> FetchAsync(ContexteMetier ctx, TK key);

        public override void Invalidate(ContexteMetier ctx)
        {
            // Swaps in a new empty dictionary instead of clearing the old one in place.
            _CacheData = new ConcurrentDictionary<TK, TV>();
        }

        public void Store(TK key, TV value)
        {
            if (key == null)
            {
                throw new ArgumentNullException();
            }
            // Adds or overwrites: the update delegate ignores the old value, so the last Store for
            // a key wins.
            _CacheData.AddOrUpdate(key, value, (k, o) => value);
        }

        public virtual TV FetchIfExists(TK key)
        {
            TV val;
            // A missing key returns default(TV), such as null or 0, so a missing entry looks the
            // same as a stored default.
            if (_CacheData.TryGetValue(key, out val))
            {
                return val;
            }
            return default(TV);
        }

        public IEnumerator<TV> GetEnumerator()
        {
            // Values of a ConcurrentDictionary is a snapshot, so later Store calls don't change an
            // enumeration already in progress.
            return _CacheData.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
