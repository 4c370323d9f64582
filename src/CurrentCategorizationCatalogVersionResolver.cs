/*
 * Works out the current catalog version number for a categorization meta model name. The
 * categories service is asked first, then the CategoryRefData entries of
 * ReferenceDataCurrentVersionNormCache, and 1 is used when neither gives a value. The string form
 * is what the category caches pass on as their catalog version.
 */
using AlneDex.CommonBusiness.Services.Contracts.Categories;
using System;
using System.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public static class CurrentCategorizationCatalogVersionResolver
    {
        /// <summary>
        /// Returned for a null or empty name and when no source has a version.
        /// </summary>
        public const int DefaultCatalogVersion = 1;

        public static string GetCurrentCatalogVersionAsString(Fenlalio.CommonLibrary.SOA.IRequestCaller context, string metaModelUniqueName)
        {
            int version = GetCurrentCatalogVersion(context, metaModelUniqueName);
            // For example, version 4 becomes "4".
            return version.ToString();
        }

        public static int GetCurrentCatalogVersion(Fenlalio.CommonLibrary.SOA.IRequestCaller context, string metaModelUniqueName)
        {
            // An empty name returns 1 without calling the service.
            if(string.IsNullOrEmpty(metaModelUniqueName))
            {
                return DefaultCatalogVersion;
            }

            using (CommonBusiness.Services.Contracts.Categories.CategoriesServiceClient categoriesService = new CommonBusiness.Services.Contracts.Categories.CategoriesServiceClient())
            {
                var getCategoryCatalogVersionRequestMessage = new CommonBusiness.Services.Contracts.Categories.GetCurrentCategorizationCatalogRequestMessage(context) { MetaModelUniqueName = metaModelUniqueName};
                var response = categoriesService.GetCurrentCategorizationCatalog(getCategoryCatalogVersionRequestMessage);

                // A null response, a null result or a version with no value falls through to the
                // cache lookup.
                if(response != null && response.QueryResult != null && response.QueryResult.CatalogVersion.HasValue)
                {
                    return response.QueryResult.CatalogVersion.Value;
                }
            }

            // Fallback used only when the service returns no version; matches the CategoryRefData
            // entry whose norm equals the name.
            ReferenceDataVersionDataContract version = ReferenceDataCurrentVersionNormCache.Instance.GetAll().Where(o => o.Key.StartsWith("CategoryRefData")).ToList().Find(o => o.Value != null && o.Value.Norm == metaModelUniqueName).Value;

            // Convert.ToInt32 parses the stored string, so "3" gives 3; a non-numeric string
            // throws FormatException.
            if(version != null && !string.IsNullOrEmpty(version.Version))
            {
                return Convert.ToInt32(version.Version);
            }

            return DefaultCatalogVersion;
        }
    }
}
