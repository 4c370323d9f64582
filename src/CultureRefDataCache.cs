/*
 * Keeps culture reference records in one process-wide cache keyed by their code, filled from the
 * core reference service. The single instance is built lazily under a static lock, and its
 * constructor loads every record at once through WarmUp. AddInternal fetches one record by its
 * code. ClearCache empties the store and reloads it straight away, so the cache is only briefly
 * empty.
 */
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts.Core;    
using Fenlalio.ReferenceData.Services.Implementation.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class CultureRefDataCache : Cache<string, CultureRefData>
    {
        internal const string ReferenceDataName = "CultureRefData";

        /// <summary>
        /// Guards both creation of the instance and WarmUp. Monitor locks are re-entrant, so the
        /// constructor's WarmUp can take this lock while Instance already holds it on the same
        /// thread.
        /// </summary>
        private static object lockObject = new object();
        private static CultureRefDataCache _instance;

        /// <summary>
        /// Cache Instance. For cache to be accessed please use inly this property, do not create new cache object.
        /// </summary>
        public static CultureRefDataCache Instance
        {
            get
            {

                // The outer check skips the lock on every read once the instance exists. The inner
                // check stops a thread that waited on the lock from building a second instance.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CultureRefDataCache();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private so that only Instance creates the cache. The first Instance access therefore
        /// makes the full load call to the service.
        /// </summary>
        private CultureRefDataCache()
        {
            WarmUp();
        }

        /// <summary>
        /// Add single item to the cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override CultureRefData AddInternal(string key)
        {
            using (CoreServiceClient client = new CoreServiceClient())
            {
                // The request carries the transaction context from CacheHelper, and the cache key
                // is sent as the record code.
                CultureRefDataGetByIdRequestMessage request = new CultureRefDataGetByIdRequestMessage(CacheHelper.GetTransactionContext());
                request.Code = key;

                CultureRefDataGetByIdResponseMessage response = client.CultureRefDataGetById(request);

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
                // Loads only when the store is empty, so repeated WarmUp calls on a filled cache
                // make no service call. After ClearCache the count is zero, so it reloads.
                if (this.GetAll().Count == 0)
                {
                    using (CoreServiceClient client = new CoreServiceClient())
                    {
                        CultureRefDataGetAllRequestMessage request = new CultureRefDataGetAllRequestMessage(CacheHelper.GetTransactionContext());
                        CultureRefDataGetAllResponseMessage response = client.CultureRefDataGetAll(request);

                        // The service items are sorted by Description before they are transformed
                        // into entities.
                        var list = CoreServiceAdapter.Transform(
                            new CustomListDataContract<CultureRefDataDataContract>()
                            {
                                Items = new CustomList<CultureRefDataDataContract>(
                                    response.QueryResult.Items.OrderBy(o => o.Description).ToList())
                            });

                        foreach (CultureRefData data in list)
                        {
                            // Keyed by Code alone, with no version or norm, so callers look
                            // records up by their plain code.
                            string key = data.Code;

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
            // Clears first and then refills; readers that arrive in between find an empty store.
            base.ClearCache();
            WarmUp();
        }

        public override System.Collections.Concurrent.ConcurrentDictionary<string, string> GetFullInfo()
        {
            System.Collections.Concurrent.ConcurrentDictionary<string, string> retVal = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

            System.Collections.Concurrent.ConcurrentDictionary<string, CultureRefData> all = GetAll();
            foreach (string key in all.Keys)
            {
                // Each value only repeats the code; for example, a record with code "en-GB" gives
                // the value "Code: en-GB".
                retVal.TryAdd(key, string.Format("Code: {0}", all[key].Code));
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
