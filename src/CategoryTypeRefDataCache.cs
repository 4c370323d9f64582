/*
 * Caches category type reference data by code. A warm-up loads all types from the core service in
 * one request, and AddInternal fetches single types by code. Warm-up sorts the service result by
 * description before converting the items and adding each one. A static flag under a shared lock
 * stops it from running twice until ClearCache, which reloads at once. GetAll and GetFullInfo
 * start the warm-up when it has not yet run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Services.Implementation.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class CategoryTypeRefDataCache : Cache<String, CategoryTypeRefData>
    {
        #region Singleton
        internal const string ReferenceDataName = "CategoryTypeRefData";
        private static CategoryTypeRefDataCache _instance;
        private static object lockObject = new object();

        public static CategoryTypeRefDataCache Instance
        {
            get
            {
                
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CategoryTypeRefDataCache();
                        }
                    }
                }

                return _instance;
            }
        }

        private CategoryTypeRefDataCache()
        {
        }

        #endregion

        /// <summary>
        /// Static; GetAll reads it without the lock, but it is written only under lockObject.
        /// </summary>
        private static bool warmupDone = false;

        public override ConcurrentDictionary<string, CategoryTypeRefData> GetAll()
        {
            if (!warmupDone)
            {
                WarmUp();
            }

            return base.GetAll();
        }

        protected override CategoryTypeRefData AddInternal(string key)
        {
            // A plain key is the code itself. For a composed key, only its code part is sent to
            // the service, so the version and norm parts do not change the result.
            var code = key;
            if (CacheKeyHelper.IsComposedKey(key))
            {
                string version, norm;
                CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
            }

            // Each call opens its own service client and disposes it.
            using (CoreServiceClient coreService = new CoreServiceClient())
            {
                CategoryTypeRefDataGetByIdRequestMessage request = new CategoryTypeRefDataGetByIdRequestMessage(Helpers.CacheHelper.GetTransactionContext());
                request.Code = code;
                CategoryTypeRefDataGetByIdResponseMessage response = coreService.CategoryTypeRefDataGetById(request);

                return CoreServiceAdapter.Transform(response.QueryResult);
            }
        }

        public override void WarmUp()
        {
            // Every call takes the lock; the flag inside it decides whether the service is
            // queried.
            lock (lockObject)
            {
                if (!warmupDone)
                {
                    using (CoreServiceClient coreService = new CoreServiceClient())
                    {
                        CategoryTypeRefDataGetAllRequestMessage request = new CategoryTypeRefDataGetAllRequestMessage(Helpers.CacheHelper.GetTransactionContext());
                        CategoryTypeRefDataGetAllResponseMessage response = coreService.CategoryTypeRefDataGetAll(request);

                        CustomListDataContract<CategoryTypeRefDataDataContract> customList = new CustomListDataContract<CategoryTypeRefDataDataContract>();
                        // Items are ordered by the current value of their description before
                        // conversion, so they are added in that order.
                        customList.Items = new CustomList<CategoryTypeRefDataDataContract>(response.QueryResult.Items.OrderBy(o => o.Description.CurrentValue).ToList());
                        EntityList<CategoryTypeRefData> categoryTypeRefDataList = CoreServiceAdapter.Transform(customList);

                        foreach (CategoryTypeRefData categoryTypeRefData in categoryTypeRefDataList)
                        {
                            string key = categoryTypeRefData.Code;
                            Add(key, categoryTypeRefData);
                        }
                    }

                    // Set after the client is disposed; an exception before this line leaves the
                    // flag false, so a later call loads again.
                    warmupDone = true;
                }
            }
        }

        public override void ClearCache()
        {
            // Reset, clear and reload happen under one lock, so no reader can trigger a second
            // warm-up in between; the flag is reset first, so a reader waits for the reload
            // instead of taking the emptied entries. The cache is reloaded eagerly, not lazily.
            lock (lockObject)
            {
                warmupDone = false;
                base.ClearCache();
                // WarmUp takes lockObject again; Monitor locks are reentrant, so the nested lock
                // on the same thread does not block.
                WarmUp();
            }

        }

        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            ConcurrentDictionary<string, string> results = new ConcurrentDictionary<string, string>();
            ConcurrentDictionary<String, CategoryTypeRefData> dict = this.GetAll();
            foreach (string key in dict.Keys)
            {
                // Each key is reported with the code of its type, which equals the key for entries
                // added by warm-up.
                results.TryAdd(key, $"Code: {dict[key].Code}");
            }
            return results;
        }

        public override void RemoveSingleEntry(string key)
        {
            // Removes one type without resetting the warm-up flag, so GetAll does not bring it
            // back.
            this.Remove(key);
        }
    }
}
