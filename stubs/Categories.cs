// Stand-in for the categories service's contracts and client and for the community service's
// category mapping contract, which cannot be had here. The service is not rebuilt: the client
// answers from a static store of current catalog versions that the calling program fills.
using System;
using System.Collections.Generic;
using Fenlalio.CommonLibrary.SOA;

namespace AlneDex.CommonBusiness.Services.Contracts.Categories
{
    public enum CategorizationRulesDataContract
    {
        None,
        Interests,
        MainCategory,
        PriceList,
        BusinessProductNode
    }

    public class GetCurrentCategorizationCatalogRequestMessage : RequestMessage
    {
        public GetCurrentCategorizationCatalogRequestMessage(IRequestCaller caller) : base(caller)
        {
        }

        public string MetaModelUniqueName { get; set; }
    }

    public class CategorizationCatalogDataContract
    {
        public int? CatalogVersion { get; set; }
    }

    public class GetCurrentCategorizationCatalogResponseMessage : ResponseMessage<CategorizationCatalogDataContract>
    {
    }

    public class CategoriesServiceClient : IDisposable
    {
        /// <summary>
        /// The current catalog version of each meta model, by its unique name.
        /// </summary>
        public static readonly Dictionary<string, int?> CurrentCatalogVersions = new Dictionary<string, int?>();

        public GetCurrentCategorizationCatalogResponseMessage GetCurrentCategorizationCatalog(GetCurrentCategorizationCatalogRequestMessage request)
        {
            var response = new GetCurrentCategorizationCatalogResponseMessage();
            int? version;
            if (CurrentCatalogVersions.TryGetValue(request.MetaModelUniqueName, out version))
            {
                response.QueryResult = new CategorizationCatalogDataContract { CatalogVersion = version };
            }
            return response;
        }

        public void Dispose()
        {
        }
    }
}

namespace AlneDex.Services.Community.Contracts.Categories
{
    public class CategoryMappingDataContract
    {
        public string FromNorm { get; set; }
        public string FromVersion { get; set; }
        public string FromCode { get; set; }
        public string ToNorm { get; set; }
        public string ToVersion { get; set; }
        public string ToCode { get; set; }
    }
}
