/*
 * Keeps commercial term reference data from the core service in memory as a process-wide
 * singleton. WarmUp runs from the private constructor and after ClearCache. It fetches every term
 * for the current version and norm in one call, sorts the terms by description and adds each under
 * a composed key of code, version and norm. AddInternal fetches a single term by the parts of a
 * composed key, and Get turns a bare code into such a key using the current version and norm.
 */
#region

using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Services.Implementation.Core;

#endregion

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class CommercialTermRefDataCache : Cache<string, CommercialTermRefData>
    {
        internal new const string ReferenceDataName = "CommercialTermRefData";
        private static CommercialTermRefDataCache _instance;

        public static CommercialTermRefDataCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Double-checked: the lock stops two threads from building two instances, and
                    // the outer check skips locking once an instance exists.
                    lock (lockObject)
                    {
                        if (_instance == null)
                            _instance = new CommercialTermRefDataCache();
                    }
                }
                return _instance;
            }
        }

        private CommercialTermRefDataCache()
        {
            WarmUp();
        }

        protected override CommercialTermRefData AddInternal(string key)
        {
            string code;
            string version;
            string norm;
            // The key is split back into code, version and norm for a single-item request.
            CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
            using (CoreServiceClient client = new CoreServiceClient())
            {
                var request = new CommercialTermRefDataGetByIdRequestMessage(CacheHelper.GetTransactionContext())
                {
                    Code = code,
                    Version = version,
                    Norm = norm,
                };

                CommercialTermRefDataGetByIdResponseMessage responseMessage = client.CommercialTermRefDataGetById(request);
                return CoreServiceAdapter.Transform(responseMessage.QueryResult);
            }
        }

        public override void WarmUp()
        {
            lock (lockObject)
            {
                // Loads only when the base cache is empty, so a repeated call after a load does
                // nothing.
                if (GetAll().Count == 0)
                {
                    var versionNorm = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);

                    using (CoreServiceClient client = new CoreServiceClient())
                    {
                        var listMessage = new CommercialTermRefDataGetAllVersionedRequestMessage(CacheHelper.GetTransactionContext())
                        {
                            Version = versionNorm.Version,
                            Norm = versionNorm.Norm,
                        };

                        CommercialTermRefDataGetAllVersionedResponseMessage responseMessage = client.CommercialTermRefDataGetAllVersioned(listMessage);
                        // Sorted by the description's CurrentValue before transforming, so entries
                        // are added in that order.
                        var orderedList = new CustomListDataContract<CommercialTermRefDataDataContract>()
                        {
                            Items = new CustomList<CommercialTermRefDataDataContract>(responseMessage.QueryResult.Items.OrderBy(o => o.Description.CurrentValue).ToList())
                        };
                        EntityList<CommercialTermRefData> transformedObjects = CoreServiceAdapter.Transform(orderedList);

                        foreach (var ct in transformedObjects)
                        {
                            string key = CacheKeyHelper.GetKey(ct.Code, ct.Version, ct.Norm);
                            Add(key, ct);
                        }
                    }
                }
            }
        }

        public override void ClearCache()
        {
            // Emptying the cache first makes WarmUp's empty check pass, so it reloads.
            base.ClearCache();
            WarmUp();
        }

        public override CommercialTermRefData Get(string key)
        {
            // A composed key is used as given; a bare code is combined with the version and norm
            // that ReferenceDataCurrentVersionNormCache reports for this data name.
            if (CacheKeyHelper.IsComposedKey(key))
                return base.Get(key);
            var versionNorm = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);

            key = CacheKeyHelper.GetKey(key, versionNorm.Version, versionNorm.Norm);
            return base.Get(key);
        }

        public CommercialTermRefData Get(string code, string version, string norm)
        {
            string key = CacheKeyHelper.GetKey(code, version, norm);
            return Get(key);
        }

        /// <summary>
        /// Static so that the Instance getter can lock before any instance exists; static field
        /// initializers run before the getter is first used.
        /// </summary>
        private static readonly object lockObject = new object();
    }
}
