/*
 * Keeps one category-mapping sub-cache per source norm, version and target norm, and exposes a
 * single shared instance. WarmUp preloads a sub-cache targeting "VORCAT" for every current
 * reference-data version whose key starts with "CategoryRefData". Get creates any missing
 * sub-cache on demand. Instance creation, warm-up and on-demand creation all serialise on one
 * static lock, and sub-caches are added only explicitly, never through AddInternal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using AlneDex.Services.Community.Contracts.Categories;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    /// <summary>
    /// Process-wide singleton keyed by source norm, version and target norm; each entry is a
    /// sub-cache holding one mapping file.
    /// </summary>
    public class CategoryMappingCache : Cache<string, ICache<string, List<CategoryMappingDataContract>>>
    {
        static CategoryMappingCache _instance;
        static bool warmupDone = false;
        static object lockObject = new object();
        /// <summary>
        /// Double-checked locking: the unlocked test skips the lock once the instance exists. The
        /// second test under the lock stops two threads that both saw null from creating separate
        /// instances.
        /// </summary>
        public static CategoryMappingCache Instance
        {
            get
            {
                if (_instance == null)
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CategoryMappingCache();
                        }
                    }

                return _instance;
            }
        }

        private CategoryMappingCache()
        {

        }



        public override void WarmUp()
        {
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {
                        var categoriesVersions = ReferenceDataCurrentVersionNormCache.Instance.GetAll().Where(o => o.Key.StartsWith("CategoryRefData")).ToList();
                        foreach (var versionKvp in categoriesVersions)
                        {
                            var subCache = new CategoryMappingSubCache(versionKvp.Value.Norm, versionKvp.Value.Version);
                            // Builds the key from the sub-cache's own properties in the same
                            // CacheKeyHelper.GetKey order (norm, version, toNorm) that Get uses,
                            // so later lookups find the preloaded entries.
                            this.Add(CacheKeyHelper.GetKey(subCache.FromNorm, subCache.FromVersion, subCache.ToNorm), subCache);
                        }
                        warmupDone = true;
                    }
                }
            }
        }

        public override void ClearCache()
        {
            // Resetting the flag lets the next WarmUp repopulate the preloaded sub-caches.
            warmupDone = false;
            base.ClearCache();
        }

        /// <summary>
        /// Looks up the current version under "CategoryRefData" + norm, then passes that entry's
        /// Norm, not the argument, on to the default "VORCAT" lookup.
        /// </summary>
        public List<CategoryMappingDataContract> Get(string code, string norm)
        {
            ReferenceDataVersionDataContract versionInfo = ReferenceDataCurrentVersionNormCache.Instance.Get("CategoryRefData" + norm);
            return Get(code, versionInfo.Version, versionInfo.Norm);
        }

        public List<CategoryMappingDataContract> Get(string code, string version, string norm)
        {
            return Get(code, version, norm, "VORCAT");
        }

        /// <summary>
        /// Sub-caches are keyed by norm, version and toNorm, so each mapping file gets its own.
        /// </summary>
        public List<CategoryMappingDataContract> Get(string code, string version, string norm, string toNorm)
        {
            ICache<string, List<CategoryMappingDataContract>> refCache = null;
            string key = CacheKeyHelper.GetKey(norm, version, toNorm);
            if (!this.ContainsKey(key))
            {
                lock (lockObject)
                {

                    // Rechecked under the lock so concurrent callers create and add only one
                    // sub-cache per mapping file.
                    if (!this.ContainsKey(key))
                    {
                        refCache = new CategoryMappingSubCache(norm, version, toNorm);
                        this.Add(key, refCache);
                    }
                    else
                    {
                        refCache = this.Get(key);
                    }
                }

            }
            else
            {
                refCache = this.Get(key);
            }
            // Returns null when the code has no mapping or the mapping file was absent.
            return refCache.Get(code);
        }

        public override ICache<string, List<CategoryMappingDataContract>> Get(string key)
        {
            return base.Get(key);
        }

        /// <summary>
        /// Returning null means the base cache never creates sub-caches itself; they come only from
        /// WarmUp and Get.
        /// </summary>
        protected override ICache<string, List<CategoryMappingDataContract>> AddInternal(string key)
        {
            return null;
        }

        public override ConcurrentDictionary<string, ICache<string, List<CategoryMappingDataContract>>> GetAll()
        {
            throw new NotSupportedException("It is not possible to return all nodes at once!");
        }
    }
}
