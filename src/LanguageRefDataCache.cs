/*
 * Keeps language reference records in one process-wide cache keyed by a key composed of code,
 * version and norm. On construction or after ClearCache, WarmUp loads only the records of the
 * current version and norm, read from the version cache. Get turns a plain code into a composed
 * key with that current version and norm. AddInternal splits a composed key and asks the service
 * for the one matching record.
 */
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Services.Contracts.Core.Generated;
using Fenlalio.ReferenceData.Services.Implementation.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class LanguageRefDataCache : Cache<string, LanguageRefData>
    {
        internal const string ReferenceDataName = "LanguageRefData";

        /// <summary>
        /// Shared by instance creation and WarmUp. The lock is re-entrant, so the constructor's
        /// WarmUp runs while Instance holds it.
        /// </summary>
        private static object lockObject = new object();
        private static LanguageRefDataCache _instance;

        /// <summary>
        /// Cache Instance. For cache to be accessed please use inly this property, do not create new cache object.
        /// </summary>
        public static LanguageRefDataCache Instance
        {
            get
            {

                // The double check avoids locking once the instance exists and still builds only
                // one instance under a race.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new LanguageRefDataCache();
                        }
                    }
                }
                return _instance;
            }
        }

        private LanguageRefDataCache()
        {
            WarmUp();
        }

        /// <summary>
        /// Add single item to the cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override LanguageRefData AddInternal(string key)
        {
            // AddInternal expects a composed key, and all three parts are sent to the service.
            string code, version, norm;
            CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
            using (CoreServiceClient client = new CoreServiceClient())
            {
                LanguageRefDataGetByIdRequestMessage request = new LanguageRefDataGetByIdRequestMessage(CacheHelper.GetTransactionContext());
                request.Code = code;
                request.Version = version;
                request.Norm = norm;

                LanguageRefDataGetByIdResponseMessage response = client.LanguageRefDataGetById(request);

                return CoreServiceAdapter.Transform(response.QueryResult);
            }
        }

        /// <summary>
        /// Cache warm up. Fills the cache with data.
        /// </summary>
        public override void WarmUp()
        {
            lock (lockObject)
            {
                // Loads only when the store is empty, so a filled cache is not refetched.
                if (this.GetAll().Count == 0)
                {
                    // Read once per load, so records of other versions are not preloaded.
                    ReferenceDataVersionDataContract refDataInfo = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);

                    using (CoreServiceClient client = new CoreServiceClient())
                    {
                        LanguageRefDataGetAllVersionedRequestMessage request = new LanguageRefDataGetAllVersionedRequestMessage(CacheHelper.GetTransactionContext());
                        request.Version = refDataInfo.Version;
                        request.Norm = refDataInfo.Norm;
                        LanguageRefDataGetAllVersionedResponseMessage response = client.LanguageRefDataGetAllVersioned(request);

                        // Items are sorted by the current value of their description before they
                        // are transformed.
                        var list = CoreServiceAdapter.Transform(new CustomListDataContract<LanguageRefDataDataContract>()
                        {
                            Items = new CustomList<LanguageRefDataDataContract>(response.QueryResult.Items.OrderBy(o => o.Description.CurrentValue).ToList())
                        });

                        foreach (LanguageRefData data in list)
                        {
                            // Each entry is keyed with its own version and norm, so keys built by
                            // Get for the current version match these entries.
                            string key = CacheKeyHelper.GetKey(data.Code, data.Version, data.Norm);

                            this.Add(key, data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        public override void ClearCache()
        {
            base.ClearCache();
            WarmUp();
        }

        /// <summary>
        /// Returns object from the cache.
        /// If object is not in cache, then it is taken from the database and will be added to the cache.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override LanguageRefData Get(string key)
        {
            // A composed key already names its version and norm and goes straight to the base
            // lookup.
            if (CacheKeyHelper.IsComposedKey(key))
            {
                return base.Get(key);
            }
            else
            {
                ReferenceDataVersionDataContract refDataInfo = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);

                // Completes a plain code with the current version and norm, so Get("en") and
                // Get("en", current version, current norm) reach the same entry.
                key = CacheKeyHelper.GetKey(key, refDataInfo.Version, refDataInfo.Norm);
                return base.Get(key);
            }
        }

        public LanguageRefData Get(string code, string version, string norm)
        {
            // The composed key makes the Get overload skip the current-version lookup.
            string key = CacheKeyHelper.GetKey(code, version, norm);
            return Get(key);
        }

        public override System.Collections.Concurrent.ConcurrentDictionary<string, string> GetFullInfo()
        {
            System.Collections.Concurrent.ConcurrentDictionary<string, string> retVal = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

            System.Collections.Concurrent.ConcurrentDictionary<string, LanguageRefData> all = GetAll();
            foreach (string key in all.Keys)
            {
                // For example, code "en", version "3" and norm "N" give the value "Code: en,
                // Version: 3, Norm:N".
                retVal.TryAdd(key, string.Format("Code: {0}, Version: {1}, Norm:{2}", all[key].Code, all[key].Version, all[key].Norm));
            }

            return retVal;
        }

        /// <summary>
        /// Removes single entry from the cache
        /// </summary>
        /// <param name="key"></param>
        public override void RemoveSingleEntry(string key)
        {
            Remove(key);
        }
    }
}
