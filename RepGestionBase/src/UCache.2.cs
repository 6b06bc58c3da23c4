using LoadResources;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RepGestionBase
{
    #region Caches
    /// <summary>
    /// Unmodifiable data stored in a thread-safe dictionary.
    /// Data are fetched at the first access, and stay in cache (data are suppose to be unmodifiable, like stable XML data).
    /// Cache must be manually invalidated so that considered tables are re-evaluated.
    /// Fetch and StoreHandler is called when a data is not in cache. The same handler must be called outside an invalidation to get
    /// the freshly new value.
    /// </summary>
    /// <typeparam name="TK">Key type</typeparam>
    /// <typeparam name="TV">Stored data type</typeparam>
    public class USingleCache<TK, TV> : UCache<TK, TV>
    {
        /// <summary>
        /// Hanlde for action before fetching the data. May return null if not found.
        /// </summary>
        private readonly FetchAndStoreHandler _FetchHandler;

        /// <summary>
        /// Uses the provided handler to fetch the data that are not in cache
        /// </summary>
        /// <param name="cacheName">Name of the cache</param>
        /// <param name="fetchHandler">Handler fetching a single data</param>
        /// <param name="invalidateOnTables">Tables whose change invalidates the cache</param>
        public USingleCache(string cacheName, FetchAndStoreHandler fetchHandler,
            params string[] invalidateOnTables) : base(cacheName, invalidateOnTables)
        {
            _FetchHandler = fetchHandler;
        }

        /// <summary>
        /// Defined the FetchHandler delegate
        /// </summary>
        /// <param name="ctx">Contexte</param>
        /// <param name="key">Key to get the information from</param>
        /// <returns>If null, considered as not found</returns>
        public delegate TV FetchAndStoreHandler(ContexteMetier ctx, TK key);

        /// <summary>
        /// Removes the given key from the cache, or invalidates the whole cache if no key is given.
        /// </summary>
        public void Invalidate(ContexteMetier ctx, TK key)
        {
            if (key != null)
                _CacheData.TryRemove(key, out TV removedItem);
            else
                Invalidate(ctx);
        }

        /// <summary>
        /// Gets the cached value of the key, fetching it if not in cache
        /// </summary>
        /// <returns>cached value or default if not found or not set</returns>
        public override TV Fetch(ContexteMetier ctx, TK key)
        {
            if (key == null)
                throw new ArgumentNullException();
            if (_FetchHandler == null)
                return default(TV);

            //Fetch data if needed
            return _CacheData.GetOrAdd
            (
                key,
                (TK k) => _FetchHandler(ctx, k)
            );
        }

        /// <summary>
        /// Same as Fetch, but on non blocking mode
        /// </summary>
        /// <returns>cached value or default if not found or not set</returns>
        public override async Task<TV> FetchAsync(ContexteMetier ctx, TK key)
        {
            if (key == null)
                throw new ArgumentNullException();
            if (_FetchHandler == null)
                return default(TV);


            TV value;
            //Fetch data if needed
            if (_CacheData.TryGetValue(key, out value))
                return value;
            await Task.Run(() => value = _FetchHandler(ctx, key)).ConfigureAwait(false);
            _CacheData.AddOrUpdate
            (
                key,
                (TK k) => value,
                (TK o, TV k) => value
            );
            return value;
        }
    }

    /// <summary>
    /// Modifiable data stored in a thread-safe dictionary.
    /// Data are fetched at the first access, and stay in cache until the cache is invalidated.
    /// Cache will be invalidated (data are re-fetched) if given tables are known to be modified.
    /// Fetch and StoreHandler is called when a data is not in cache.
    /// </summary>
    /// <typeparam name="TK">Key type</typeparam>
    /// <typeparam name="TV">Stored data type</typeparam>
    public class UBulkCache<TK, TV> : UCache<TK, TV>
    {
        /// <summary>
        /// Is the current cache up to date with database change?
        /// </summary>
        private volatile bool _UpToDate = false;

        /// <summary>
        /// Guards the cache data and the up to date flag
        /// </summary>
        private readonly object _Lock = new object();

        /// <summary>
        /// Is the current cache inited by default
        /// </summary>
        private bool _Prefetched = false;

        /// <summary>
        /// Handler handling the fetch of multiple data at a time
        /// </summary>
        public delegate void FetchAllAndStoreHandler(ContexteMetier ctx, ConcurrentDictionary<TK, TV> data);
        private readonly FetchAllAndStoreHandler _FetchAllHandler;

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="ctx">specify null to avoid an initial fetch of data</param>
        /// <param name="prefetch">reload the data on each invalidation</param>
        /// <param name="cacheName">Name of the cache</param>
        /// <param name="fetchAllHandler">Handler fetching all the data</param>
        /// <param name="invalidateOnTables">Tables whose change invalidates the cache</param>
        public UBulkCache(ContexteMetier ctx, bool prefetch, string cacheName, FetchAllAndStoreHandler fetchAllHandler,
            params string[] invalidateOnTables) : base(cacheName, invalidateOnTables)
        {
            _Prefetched = prefetch;
            _FetchAllHandler = fetchAllHandler;
            if (ctx != null)
                Invalidate(ctx);
        }

        /// <summary>
        /// Default behavior. Prefetched data are reloaded at once
        /// </summary>
        public override void Invalidate(ContexteMetier ctx)
        {
            if (!_Prefetched)
            {
                lock (_Lock)
                {
                    base.Invalidate(ctx);
                    _UpToDate = false;
                }
            }
            else //Prefetched: auto refresh
                Refresh(ctx);
        }

        /// <summary>
        /// Refresh in-memory cache with the new bulk
        /// </summary>
        public void Refresh(ContexteMetier ctx)
        {
            try
            {
                //Invalidate cache.
                lock (_Lock)
                {
                    ConcurrentDictionary<TK, TV> dataToLoad = new ConcurrentDictionary<TK, TV>();
                    _FetchAllHandler(ctx, dataToLoad);
                    _CacheData = dataToLoad;
                    _UpToDate = true;
                }
            }
            catch (Exception ex)
            {
                throw new LException(ex, "Erreur au chargement du cache {0}", CacheName);
            }
        }

        /// <summary>
        /// Refresh the cache if outdated, then fetch the key
        /// </summary>
        /// <returns>cached value or default if not found</returns>
        public override TV Fetch(ContexteMetier ctx, TK key)
        {
            if (key == null)
                throw new ArgumentNullException();

            lock (_Lock)
            {
                if (!_UpToDate) //Not prefetch, and outdated. Suppose the handler already thrwos an exception if any issue occurs while calling Invalidate.
                    Refresh(ctx);

                if (_CacheData.TryGetValue(key, out TV value))
                    return value;
                return default(TV);
            }
        }

        /// <summary>
        /// Refresh the cache if outdated, then fetch the key
        /// </summary>
        /// <returns>cached value or default if not found</returns>
        public override async Task<TV> FetchAsync(ContexteMetier ctx, TK key)
        {
            if (key == null)
                throw new ArgumentNullException();

            if (!_UpToDate) //Not prefetch, and outdated. Suppose the handler already thrwos an exception if any issue occurs while calling Invalidate.
                return await Task.Run(() => Fetch(ctx, key)).ConfigureAwait(false);

            return Fetch(ctx, key);
        }
    }
    #endregion

    /// <summary>
    /// To store several caches instances. Contain usefull fonction to invalidate all caches by a simple call.
    /// </summary>
    public class UCacheStore
    {
        /// <summary>
        /// Delegate to pass to the creator of the current UCache
        /// </summary>
        public delegate UCache<TK, TV> CreateUCacheHandler<TK, TV>();

        /// <summary>
        /// List of known caches by type TV
        /// </summary>
        private ConcurrentDictionary<Type, UCache> _Caches = new ConcurrentDictionary<Type, UCache>();

        /// <summary>
        /// Does the list of cache need a reload?
        /// </summary>
        public bool Inconsistent
        {
            get;
            private set;
        }

        /// <summary>
        /// Invalidate all known caches.
        /// </summary>
        /// <param name="silentOnError">specify true to not throw an exception even if errors occurs while calling Invalidate</param>
        public void InvalidateAll(ContexteMetier ctx, bool silentOnError = false)
        {
            //Compute
            List<Exception> errors = new List<Exception>();
            foreach (UCache entry in _Caches.Values)
            {
                try
                {
                    entry.Invalidate(ctx);
                }
                catch(Exception ex)
                {
                    errors.Add(ex);
                }
            }
            Inconsistent = errors.Count > 0;
            if(!silentOnError && errors.Count > 0)
                throw new AggregateException("Erreur à l'invalidation de certains caches", errors);
        }

        /// <summary>
        /// Invalidate only cache listing provided tables.
        /// </summary>
        /// <param name="silentOnError">specify true to not throw an exception even if errors occurs while calling Invalidate</param>
        public void Invalidate(ContexteMetier ctx, IEnumerable<string> tables, bool silentOnError = false)
        {
            //Compute
            List<Exception> errors = new List<Exception>();
            foreach (UCache entry in _Caches.Values)
            {
                try
                {
                    entry.TablesHasChanged(ctx, tables);
                }
                catch (Exception ex)
                {
                    errors.Add(ex);
                }
            }
            if (!silentOnError && errors.Count > 0)
                throw new AggregateException("Erreur au chargement des caches (prefetch)", errors);
        }

        /// <summary>
        /// Gets the cache related to the given storedType
        /// </summary>
        /// <typeparam name="TK">Key type</typeparam>
        /// <typeparam name="TV">Stored data type</typeparam>
        /// <param name="createCacheHandler">creates the cache if not known yet</param>
        public UCache<TK, TV> GetOrCreate<TK, TV>(CreateUCacheHandler<TK, TV> createCacheHandler)
        {
            return _Caches.GetOrAdd(typeof(TV), (Type k) => createCacheHandler()) as UCache<TK,TV>;
        }

        /// <summary>
        /// Gets the cache related to the given storedType, creating it if needed, then invalidates it.
        /// </summary>
        /// <typeparam name="TK">Key type</typeparam>
        /// <typeparam name="TV">Stored data type</typeparam>
        /// <param name="createCacheHandler">creates the cache if not known yet</param>
        public UCache<TK, TV> GetOrCreateAndPrefetch<TK, TV>(ContexteMetier ctx, CreateUCacheHandler<TK, TV> createCacheHandler)
        {
            UCache<TK, TV> cache = _Caches.GetOrAdd(typeof(TV), (Type k) => createCacheHandler()) as UCache<TK, TV>;
            if (cache != null)
                cache.Invalidate(ctx);
            return cache;
        }

        /// <summary>
        /// Gets the given cached list
        /// </summary>
        /// <typeparam name="TK">Key type</typeparam>
        /// <typeparam name="TV">Stored data type</typeparam>
        /// <exception cref="LException"></exception>
        public UCache<TK, TV> Get<TK, TV>()
        {
            if (_Caches.TryGetValue(typeof(TV), out UCache cache))
                return cache as UCache<TK,TV>;
            throw new LException("Type d'entrée de cache {0} non trouvé", typeof(TV));
        }

        /// <summary>
        /// Adds to entry to the store, with the given type as key and exception. No overwrite possible
        /// </summary>
        /// <param name="cacheToAdd">cache to add</param>
        /// <exception cref="LException"></exception>
        public void Add<TK, TV>(UCache<TK, TV> cacheToAdd)
        {
            if (!_Caches.TryAdd(typeof(TV), cacheToAdd))
                throw new LException("Type d'entrée de cache {0} déjà existant", typeof(TV));
        }
    }
}
