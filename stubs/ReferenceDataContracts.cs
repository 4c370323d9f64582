// Stand-in for the reference data service contracts (Fenlalio.ReferenceData.Services.Contracts and
// its Core namespaces), which cannot be had here: the data contracts, the request and response
// messages, and the cache of current versions and norms that the calling program fills.
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.SOA;

namespace Fenlalio.ReferenceData.Services.Contracts.Core.Generated
{
    public class ReferenceDataVersionDataContractGenerated
    {
        public string Norm { get; set; }
        public string Version { get; set; }
    }
}

namespace Fenlalio.ReferenceData.Services.Contracts
{
    using Fenlalio.ReferenceData.Services.Contracts.Core.Generated;

    public class ReferenceDataVersionDataContract : ReferenceDataVersionDataContractGenerated
    {
    }

    /// <summary>
    /// The current norm and version of each reference data, under its name. The calling program
    /// adds the entries, as the reference data service does in the real framework.
    /// </summary>
    public class ReferenceDataCurrentVersionNormCache : Cache<string, ReferenceDataVersionDataContract>
    {
        private static readonly ReferenceDataCurrentVersionNormCache instance = new ReferenceDataCurrentVersionNormCache();

        private ReferenceDataCurrentVersionNormCache()
        {
        }

        public static ReferenceDataCurrentVersionNormCache Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// A name the calling program has not added has no current version.
        /// </summary>
        protected override ReferenceDataVersionDataContract AddInternal(string key)
        {
            return null;
        }

        /// <summary>
        /// Nothing to load: the entries come from the calling program.
        /// </summary>
        public override void WarmUp()
        {
        }
    }
}

namespace Fenlalio.ReferenceData.Services.Contracts.Core
{
    public class CategoryTypeRefDataDataContract
    {
        public string Code { get; set; }
        public MultiLanguageText Description { get; set; }
    }

    public class CommercialTermRefDataDataContract
    {
        public string Code { get; set; }
        public string Version { get; set; }
        public string Norm { get; set; }
        public MultiLanguageText Description { get; set; }
    }

    public class LanguageRefDataDataContract
    {
        public string Code { get; set; }
        public string Version { get; set; }
        public string Norm { get; set; }
        public MultiLanguageText Description { get; set; }
    }

    public class CultureRefDataDataContract
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class CurrencyRefDataDataContract
    {
        public string Code { get; set; }
        public MultiLanguageText HtmlCode { get; set; }
        public MultiLanguageText Description { get; set; }
    }

    public class TimeZoneRefDataDataContract
    {
        public string Code { get; set; }
        public MultiLanguageText Description { get; set; }
    }

    public abstract class GetByCodeRequestMessage : RequestMessage
    {
        protected GetByCodeRequestMessage(IRequestCaller caller) : base(caller)
        {
        }

        public string Code { get; set; }
    }

    public abstract class GetVersionedRequestMessage : RequestMessage
    {
        protected GetVersionedRequestMessage(IRequestCaller caller) : base(caller)
        {
        }

        public string Version { get; set; }
        public string Norm { get; set; }
    }

    public abstract class GetVersionedByCodeRequestMessage : GetVersionedRequestMessage
    {
        protected GetVersionedByCodeRequestMessage(IRequestCaller caller) : base(caller)
        {
        }

        public string Code { get; set; }
    }

    public class CategoryTypeRefDataGetByIdRequestMessage : GetByCodeRequestMessage
    {
        public CategoryTypeRefDataGetByIdRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class CategoryTypeRefDataGetAllRequestMessage : RequestMessage
    {
        public CategoryTypeRefDataGetAllRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class CommercialTermRefDataGetByIdRequestMessage : GetVersionedByCodeRequestMessage
    {
        public CommercialTermRefDataGetByIdRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class CommercialTermRefDataGetAllVersionedRequestMessage : GetVersionedRequestMessage
    {
        public CommercialTermRefDataGetAllVersionedRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class CultureRefDataGetByIdRequestMessage : GetByCodeRequestMessage
    {
        public CultureRefDataGetByIdRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class CultureRefDataGetAllRequestMessage : RequestMessage
    {
        public CultureRefDataGetAllRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class CurrencyRefDataGetByIdRequestMessage : GetByCodeRequestMessage
    {
        public CurrencyRefDataGetByIdRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class CurrencyRefDataGetAllRequestMessage : RequestMessage
    {
        public CurrencyRefDataGetAllRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class LanguageRefDataGetByIdRequestMessage : GetVersionedByCodeRequestMessage
    {
        public LanguageRefDataGetByIdRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class LanguageRefDataGetAllVersionedRequestMessage : GetVersionedRequestMessage
    {
        public LanguageRefDataGetAllVersionedRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class TimeZoneRefDataGetByIdRequestMessage : GetByCodeRequestMessage
    {
        public TimeZoneRefDataGetByIdRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class TimeZoneRefDataGetAllRequestMessage : RequestMessage
    {
        public TimeZoneRefDataGetAllRequestMessage(IRequestCaller caller) : base(caller) { }
    }

    public class CategoryTypeRefDataGetByIdResponseMessage : ResponseMessage<CategoryTypeRefDataDataContract> { }
    public class CategoryTypeRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<CategoryTypeRefDataDataContract>> { }
    public class CommercialTermRefDataGetByIdResponseMessage : ResponseMessage<CommercialTermRefDataDataContract> { }
    public class CommercialTermRefDataGetAllVersionedResponseMessage : ResponseMessage<CustomListDataContract<CommercialTermRefDataDataContract>> { }
    public class CultureRefDataGetByIdResponseMessage : ResponseMessage<CultureRefDataDataContract> { }
    public class CultureRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<CultureRefDataDataContract>> { }
    public class CurrencyRefDataGetByIdResponseMessage : ResponseMessage<CurrencyRefDataDataContract> { }
    public class CurrencyRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<CurrencyRefDataDataContract>> { }
    public class LanguageRefDataGetByIdResponseMessage : ResponseMessage<LanguageRefDataDataContract> { }
    public class LanguageRefDataGetAllVersionedResponseMessage : ResponseMessage<CustomListDataContract<LanguageRefDataDataContract>> { }
    public class TimeZoneRefDataGetByIdResponseMessage : ResponseMessage<TimeZoneRefDataDataContract> { }
    public class TimeZoneRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<TimeZoneRefDataDataContract>> { }
}
