/*
 * Caches one ChildCategoryRefDataCache per categorization norm, built from the CategoryRefData
 * entries of ReferenceDataCurrentVersionNormCache, and sends every category lookup, search and
 * tree query to the child cache for the requested norm or category type. GetAll triggers a warm-up
 * that loads all norms once; a static flag under a shared lock tracks it until ClearCache resets
 * it. Methods ending in CurrentCatalogVersion first ask
 * CurrentCategorizationCatalogVersionResolver for the version as a string and then call their
 * version-taking counterpart. The static helpers go through Instance and return null when the type
 * is empty or no child cache is found.
 */
using AlneDex.CommonBusiness.Services.Contracts.Categories;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    /// <summary>
    /// After warm-up, entries are keyed by norm; AddInternal also accepts composed keys and builds
    /// the child from their norm part.
    /// </summary>
    public class CategoryRefDataCache : Fenlalio.CommonLibrary.Caching.Cache<string, ChildCategoryRefDataCache>
    {
        #region Singleton
        /// <summary>
        /// Static and written only under lockObject, so the single instance shares one warm-up
        /// state; ClearCache sets it back to false.
        /// </summary>
        private static bool warmupDone = false;
        /// <summary>
        /// One lock serves instance creation, warm-up and ClearCache.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Prefix matched against the keys of ReferenceDataCurrentVersionNormCache to select this
        /// cache's entries, both in AddInternal and in WarmUp.
        /// </summary>
        internal const string ReferenceDataName = "CategoryRefData";
        private static CategoryRefDataCache _instance;
        public static CategoryRefDataCache Instance
        {
            get
            {
                
                // The check runs before and again inside the lock. The first test skips the lock
                // once the instance exists. The second stops two threads that both saw null from
                // building two instances.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CategoryRefDataCache();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get the cache.
        /// </summary>
        private CategoryRefDataCache()
        {
        }

        #endregion

        /// <summary>
        /// A composed key is split and only its norm part is used here. Its code and version are
        /// dropped, because lookups by code and version go through the child's own Get.
        /// </summary>
        protected override ChildCategoryRefDataCache AddInternal(string key)
        {
            if (CacheKeyHelper.IsComposedKey(key))
            {
                string code, version, norm;
                CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
                return new ChildCategoryRefDataCache(norm);
            }

            // Plain keys must be a norm already known to the current version cache under a
            // CategoryRefData entry; an unknown norm leaves item null and the dereference below
            // throws.
            List<KeyValuePair<string, ReferenceDataVersionDataContract>> list = ReferenceDataCurrentVersionNormCache.Instance.GetAll().Where(o => o.Key.StartsWith(ReferenceDataName)).ToList();
            var item = list.Find(o => o.Value.Norm == key).Value;

            return new ChildCategoryRefDataCache(item.Norm);
        }

        public override ConcurrentDictionary<string, ChildCategoryRefDataCache> GetAll()
        {
            // Warm-up is lazy: the first GetAll after start or after ClearCache loads every norm
            // before the entries are returned.
            if (!warmupDone)
            {
                WarmUp();
            }
            return base.GetAll();
        }

        public override void WarmUp()
        {
            // The outer test skips the lock once warm-up is done. The inner test stops a thread
            // that waited on the lock from adding every norm a second time.
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {
                        // Uses the same filter as AddInternal; each matching entry gives one child
                        // cache, keyed by its norm.
                        List<KeyValuePair<string, ReferenceDataVersionDataContract>> list = ReferenceDataCurrentVersionNormCache.Instance.GetAll().Where(o => o.Key.StartsWith(ReferenceDataName)).ToList();
                        foreach (KeyValuePair<string, ReferenceDataVersionDataContract> pair in list)
                        {
                            ChildCategoryRefDataCache value = new ChildCategoryRefDataCache(pair.Value.Norm);
                            Add(pair.Value.Norm, value);
                        }
                        // Set only after the loop, so an exception while adding leaves the flag
                        // false and the next call tries again.
                        warmupDone = true;
                    }
                }
            }
        }

        public override void ClearCache()
        {
            // The flag is reset before the entries are removed, under the warm-up's lock so that a
            // running warm-up finishes first; GetAll after this rebuilds the list on demand
            // instead of eagerly.
            lock (lockObject)
            {
                warmupDone = false;
                base.ClearCache();
            }
        }

        /// <summary>
        /// Only composed keys are accepted: the norm part picks the child cache, and code plus
        /// version pick the category inside it. A plain key throws NotSupportedException.
        /// </summary>
        public CategoryRefData GetCategory(string key)
        {
            if (CacheKeyHelper.IsComposedKey(key))
            {
                string code, version, norm;
                CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);

                ChildCategoryRefDataCache cache = Get(norm);
                return cache.Get(code, version);
            }

            throw new NotSupportedException();
        }


        /// <summary>
        /// Same lookup as GetCategory, with the three parts passed separately instead of in one
        /// composed key.
        /// </summary>
        public CategoryRefData Get(string code, string version, string norm) 
        {
            ChildCategoryRefDataCache cache = Get(norm);
            return cache.Get(code, version);
        }

        #region Category Search

        public CategoryRefData GetCurrentCatalogVersion(string code, string norm) 
        {
            // Takes the transaction context from CacheHelper for the version lookup.
            return GetCurrentCatalogVersion(code, norm, CacheHelper.GetTransactionContext());
        }

        public CategoryRefData GetCurrentCatalogVersion(string code, string norm, Fenlalio.CommonLibrary.SOA.IRequestCaller context)
        {
            // The resolver gives 1 when the norm is empty or no version is found, so the lookup
            // always runs with some version.
            string catalogVersion = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(context, norm);
            return Get(code, catalogVersion, norm);
        }

        /// <summary>
        /// Searches the main categorization system of the current context in the given catalog version.
        /// </summary>
        /// <param name="searchText">Search text for categories</param>
        /// <param name="catalogVersion">Catalog version to search in</param>
        /// <returns>The matching category nodes</returns>
        public List<CategoryRefData> SearchTreeNodes(string searchText, string catalogVersion)
        {
            // The main categorization system code of the current business transaction serves as
            // the norm, and the rule is fixed to BusinessProductNode.
            return this.SearchTreeNodes(searchText, BusinessTransaction.CurrentContext.GetMainCategorizationSystemCode(), CommonBusiness.Services.Contracts.Categories.CategorizationRulesDataContract.BusinessProductNode, catalogVersion);
        }

        /// <summary>
        /// Search in refdata for the current categorizazion catalog version
        /// </summary>
        public List<CategoryRefData> SearchTreeNodesCurrentCatalogVersion(string searchText)
        {
            // Uses the same norm and rule as the overload above, but takes the version from the
            // resolver instead of the caller.
            string norm = BusinessTransaction.CurrentContext.GetMainCategorizationSystemCode();
            string currentCatalogVersion = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(CacheHelper.GetTransactionContext(), norm);

            return this.SearchTreeNodes(searchText, norm, CommonBusiness.Services.Contracts.Categories.CategorizationRulesDataContract.BusinessProductNode, currentCatalogVersion);
        }

        public List<CategoryRefData> SearchTreeNodes(String searchText, String categoryTypeCode, CommonBusiness.Services.Contracts.Categories.CategorizationRulesDataContract categorizationRule, String catalogVersion)
        {
            // The category type code is the key into this cache, that is, the norm of the child
            // cache.
            ChildCategoryRefDataCache value = this.Get(categoryTypeCode);
            return value.SearchTreeNodes(searchText, categorizationRule, catalogVersion);
        }

        public List<CategoryRefData> SearchTreeNodesCurrentCatalogVersion(String searchText, String categoryTypeCode, CommonBusiness.Services.Contracts.Categories.CategorizationRulesDataContract categorizationRule)
        {
            // The version is resolved for the category type code before the child cache is
            // fetched.
            string currentCatalogVersion = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(CacheHelper.GetTransactionContext(), categoryTypeCode);

            ChildCategoryRefDataCache value = this.Get(categoryTypeCode);
            return value.SearchTreeNodes(searchText, categorizationRule, currentCatalogVersion);
        }

        public IEnumerable<CategoryRefData> GetChildrenByParentCategory(String categoryCode, String categoryTypeCode, string catalogVersion)
        {
            return this.Get(categoryTypeCode).GetChildrenByParentCategory(categoryCode, catalogVersion);
        }

        public IEnumerable<CategoryRefData> GetRootsByCategoryTypeOwner(String categoryTypeCode)
        {
            // Roots are the nodes in the child's full map whose Norm equals the type code,
            // ignoring case, and that have no parent. No catalog version filter is applied, and
            // ToList fixes the result at call time.
            return Get(categoryTypeCode).GetAll().Values.Where(o => o.Norm.Equals(categoryTypeCode, StringComparison.InvariantCultureIgnoreCase) && o.ParentCategory == null).ToList();
        }
        #endregion
        
        public IEnumerable<CategoryRefData> GetRootsByCategoryType(string categoryType, string catalogVersion)
        {
            return this.Get(categoryType).GetRoots(catalogVersion);
        }

        /// <summary>
        /// Goes through GetAll, so it warms the cache up if needed; each key is reported with the
        /// norm of its child cache.
        /// </summary>
        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            ConcurrentDictionary<string, string> results = new ConcurrentDictionary<string, string>();
            ConcurrentDictionary<string, ChildCategoryRefDataCache> dict = this.GetAll();
            foreach (string key in dict.Keys)
            {
                results.TryAdd(key, $"Norm: {dict[key].Norm}");
            }
            return results;
        }

        /// <summary>
        /// Removes only this one child cache; the warm-up flag stays set, so GetAll does not reload
        /// it.
        /// </summary>
        public override void RemoveSingleEntry(string key)
        {
            this.Remove(key);
        }

        public IEnumerable<CategoryRefData> GetAllThirdAndForthLevelNodes(String categoryType, String languageCode, string catalogVersion)
        {
            return this.Get(categoryType).GetAllThirdAndForthLevelNodes(languageCode, catalogVersion);
        }


        public IEnumerable<CategoryRefData> GetAllThirdAndForthLevelNodesCurrentCatalogVersion(String categoryType, String languageCode)
        {
            // The version is resolved for the category type before delegating to the
            // version-taking overload.
            string currentCatalogVersion = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(CacheHelper.GetTransactionContext(), categoryType);

            return this.GetAllThirdAndForthLevelNodes(categoryType, languageCode, currentCatalogVersion);
        }

        public CategoryRefData SearchThirdAndForthLevelByCode(String categoryType, String categoryCode, String languageCode, String catalogVersion)
        {
            return this.Get(categoryType).SearchThirdAndForthLevelByCode(categoryCode, languageCode, catalogVersion);
        }

        /// <summary>
        /// Get category node by code
        /// </summary>
        /// <returns>The category or null</returns>
        public static CategoryRefData GetCategoryNodeByCode(string categoryType, string code, CategorizationRulesDataContract selectionRule, String languageCode, string catalogVersion)
        {
            CategoryRefData result = null;

            // A null or empty type or code returns null without touching the cache.
            if (!string.IsNullOrEmpty(categoryType) && !string.IsNullOrEmpty(code))
            {
                ChildCategoryRefDataCache cache = CategoryRefDataCache.Instance.Get(categoryType);
                // A null child cache also gives a null result rather than an exception.
                if (cache != null)
                {
                    result = cache.GetCategoryNodeByCode(code, selectionRule, languageCode, catalogVersion);
                }
            }

            return result;
        }

        /// <summary>
        /// Get category node by code for current catalog version
        /// </summary>
        public static CategoryRefData GetCategoryNodeByCodeCurrentCatalogVersion(string categoryType, string code, CategorizationRulesDataContract selectionRule, String languageCode)
        {
            string currentCatalogVersion = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(CacheHelper.GetTransactionContext(), categoryType);

            return GetCategoryNodeByCode(categoryType, code, selectionRule, languageCode, currentCatalogVersion);
        }

        /// <summary>
        /// Get all nodes
        /// </summary>
        public static IEnumerable<CategoryRefData> GetCategoryNodesList(string categoryType, CategorizationRulesDataContract selectionRule, String languageCode, string catalogVersion)
        {
            IEnumerable<CategoryRefData> results = null;

            // Returns null, not an empty sequence, when the type is empty or no child cache is
            // found.
            if (!string.IsNullOrEmpty(categoryType))
            {
                ChildCategoryRefDataCache cache = CategoryRefDataCache.Instance.Get(categoryType);
                if (cache != null)
                {
                    results = cache.GetCategoryNodesList(selectionRule, languageCode, catalogVersion);
                }
            }

            return results;
        }

        /// <summary>
        /// Get all nodes for current catalog version
        /// </summary>
        public static IEnumerable<CategoryRefData> GetCategoryNodesListCurrentCatalogVersion(string categoryType, CategorizationRulesDataContract selectionRule, String languageCode)
        {
            string currentCatalogVersion = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(CacheHelper.GetTransactionContext(), categoryType);
            return GetCategoryNodesList(categoryType, selectionRule, languageCode, currentCatalogVersion);
        }

        /// <summary>
        /// Get map of category code to category node
        /// </summary>
        public static Dictionary<string, CategoryRefData> GetCategoryNodes(string categoryType, CategorizationRulesDataContract selectionRule, String languageCode, string catalogVersion)
        {
            // Follows the same null rules as GetCategoryNodesList, but returns the child cache's
            // map from category code to node.
            Dictionary<string, CategoryRefData> results = null;

            if (!string.IsNullOrEmpty(categoryType))
            {
                ChildCategoryRefDataCache cache = CategoryRefDataCache.Instance.Get(categoryType);
                if (cache != null)
                {
                    results = cache.GetCategoryNodes(selectionRule, languageCode, catalogVersion);
                }
            }

            return results;
        }

    }
}
