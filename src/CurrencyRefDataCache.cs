/*
 * Keeps currency reference records in one process-wide cache keyed by currency code, filled from
 * the core reference service. The instance is created lazily under a static lock, and its
 * constructor loads the whole list through WarmUp. AddInternal fetches a single record by code.
 * GetFullInfo renders each description in the language of the current transaction context.
 */
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Services.Implementation.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class CurrencyRefDataCache : Cache<string, CurrencyRefData>
    {
        internal const string ReferenceDataName = "CurrencyRefData";

        /// <summary>
        /// Shared by instance creation and WarmUp. The lock is re-entrant, so the constructor's
        /// WarmUp does not block while Instance holds it.
        /// </summary>
        private static object lockObject = new object();
        private static CurrencyRefDataCache _instance;

        /// <summary>
        /// Cache Instance. For cache to be accessed please use inly this property, do not create new cache object.
        /// </summary>
        public static CurrencyRefDataCache Instance
        {
            get
            {

                // The double check keeps the lock off the hot path and still yields one instance
                // when threads race on first access.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CurrencyRefDataCache();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private so that Instance is the only way in. Construction performs the full load call to
        /// the service.
        /// </summary>
        private CurrencyRefDataCache()
        {
            WarmUp();
        }

        /// <summary>
        /// Add single item to the cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override CurrencyRefData AddInternal(string key)
        {
            using (CoreServiceClient client = new CoreServiceClient())
            {
                CurrencyRefDataGetByIdRequestMessage request = new CurrencyRefDataGetByIdRequestMessage(CacheHelper.GetTransactionContext());
                // The key is used directly as the currency code.
                request.Code = key;

                CurrencyRefDataGetByIdResponseMessage response = client.CurrencyRefDataGetById(request);

                return CoreServiceAdapter.Transform(response.QueryResult);
            }
        }

        /// <summary>
        /// Cache warm up. Fills the cache with data.
        /// </summary>
        public override void WarmUp()
        {
            // WarmUp has no emptiness check here, so each call, from the constructor or from
            // ClearCache, fetches the full list again and passes every item to Add.
            lock (lockObject)
            {
                CurrencyRefDataGetAllResponseMessage response = null;
                // The client is disposed before the response is processed; only the response
                // object is used after the using block.
                using (CoreServiceClient client = new CoreServiceClient())
                {
                    CurrencyRefDataGetAllRequestMessage request = new CurrencyRefDataGetAllRequestMessage(CacheHelper.GetTransactionContext());

                    response = client.CurrencyRefDataGetAll(request);
                }

                // A null response, a missing result or an empty list leaves the store as it is,
                // without throwing.
                if (response != null && response.QueryResult != null && response.QueryResult.Count > 0)
                {

                    foreach (var data in response.QueryResult.Items)
                    {
                        string key = data.Code;

                        this.Add(key, CoreServiceAdapter.Transform(data));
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
        /// Version and norm are ignored because currencies are keyed by code only; Get("EUR", "2",
        /// "X") returns the same entry as Get("EUR").
        /// </summary>
        public CurrencyRefData Get(string code, string version, string norm)
        {
            return Get(code);
        }

        public override System.Collections.Concurrent.ConcurrentDictionary<string, string> GetFullInfo()
        {
            System.Collections.Concurrent.ConcurrentDictionary<string, string> retVal = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

            System.Collections.Concurrent.ConcurrentDictionary<string, CurrencyRefData> all = GetAll();
            foreach (string key in all.Keys)
            {
                // The description is resolved in the language code of the current transaction
                // context at call time, so the text depends on the caller's context.
                retVal.TryAdd(key, string.Format("Description: {0}", all[key].Description.GetValueFromCulture(CacheHelper.GetTransactionContext().GetLanguageCode())));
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
