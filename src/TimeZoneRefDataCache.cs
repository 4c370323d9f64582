/*
 * Caches time zone reference data fetched from the core service, keyed by each item's Code. The
 * singleton's constructor runs WarmUp, which loads every time zone with one TimeZoneRefDataGetAll
 * call, but only while the cache is empty, and adds each item after CoreServiceAdapter.Transform.
 * AddInternal fetches a single item by code through TimeZoneRefDataGetById. ClearCache empties the
 * store and reloads it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Services.Implementation.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class TimeZoneRefDataCache : Cache<string, TimeZoneRefData>
    {
        internal const string ReferenceDataName = "TimeZoneRefData";

        private static TimeZoneRefDataCache _instance;
        /// <summary>
        /// Double-checked locking on lockObject; the constructor's WarmUp re-enters the same lock
        /// on this thread.
        /// </summary>
        public static TimeZoneRefDataCache Instance
        {
            get
            {
                if (_instance == null)
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new TimeZoneRefDataCache();
                        }
                    }
                return _instance;
            }
        }

        private TimeZoneRefDataCache()
        {
            WarmUp();
        }

        protected override TimeZoneRefData AddInternal(string key)
        {
            // Each call opens a new CoreServiceClient, which the using block disposes, and sends a
            // request carrying the current transaction context.
            using (var proxy = new CoreServiceClient())
            {
                var request = new TimeZoneRefDataGetByIdRequestMessage(CacheHelper.GetTransactionContext());
                request.Code = key;

                var response = proxy.TimeZoneRefDataGetById(request);

                return CoreServiceAdapter.Transform(response.QueryResult);
            }
        }

        private static object lockObject = new object();
        public override void WarmUp()
        {
            lock (lockObject)
            {
                //Check if already warmed up!
                if (GetAll().Count == 0)
                {
                    TimeZoneRefDataGetAllResponseMessage response = null;
                    using (var proxy = new CoreServiceClient())
                    {
                        var request = new TimeZoneRefDataGetAllRequestMessage(CacheHelper.GetTransactionContext());
                        response = proxy.TimeZoneRefDataGetAll(request);
                    }

                    // A null or empty result adds nothing, so the cache stays empty and the next
                    // WarmUp calls the service again.
                    if (response != null && response.QueryResult != null &&
                        response.QueryResult.Count > 0)
                    {
                        foreach (var data in response.QueryResult.Items)
                        {
                            Add(data.Code, CoreServiceAdapter.Transform(data));
                        }
                    }
                }
            }
        }

        public override void ClearCache()
        {
            base.ClearCache();
            WarmUp();
        }

        public TimeZoneRefData Get(string code, string version, string norm)
        {
            // Version and norm are ignored, so time zones are looked up by code alone.
            return Get(code);
        }

        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            var info = new ConcurrentDictionary<string, string>();
            var list = GetAll();
            foreach (var l in list.Keys)
            {
                // Each value holds the description in the language of the current transaction
                // context, keyed by time zone code.
                info.TryAdd(l, string.Format("Description: {0}", list[l].Description.GetValueFromCulture(CacheHelper.GetTransactionContext().GetLanguageCode())));
            }

            return info;
        }

        public override void RemoveSingleEntry(string key)
        {
            base.Remove(key);
        }
    }
}
