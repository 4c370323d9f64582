// Stand-in for the client of the reference data core service and its adapter, which cannot be had
// here. The service is not rebuilt: the client answers from static lists that the calling program
// fills, as the real service answers from its database.
using System;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Entities.Core;

namespace Fenlalio.ReferenceData.Services.Contracts.Core
{
    public class CoreServiceClient : IDisposable
    {
        public static readonly List<CategoryTypeRefDataDataContract> CategoryTypes = new List<CategoryTypeRefDataDataContract>();
        public static readonly List<CommercialTermRefDataDataContract> CommercialTerms = new List<CommercialTermRefDataDataContract>();
        public static readonly List<CultureRefDataDataContract> Cultures = new List<CultureRefDataDataContract>();
        public static readonly List<CurrencyRefDataDataContract> Currencies = new List<CurrencyRefDataDataContract>();
        public static readonly List<LanguageRefDataDataContract> Languages = new List<LanguageRefDataDataContract>();
        public static readonly List<TimeZoneRefDataDataContract> TimeZones = new List<TimeZoneRefDataDataContract>();

        public CategoryTypeRefDataGetByIdResponseMessage CategoryTypeRefDataGetById(CategoryTypeRefDataGetByIdRequestMessage request)
        {
            return new CategoryTypeRefDataGetByIdResponseMessage { QueryResult = CategoryTypes.Find(o => o.Code == request.Code) };
        }

        public CategoryTypeRefDataGetAllResponseMessage CategoryTypeRefDataGetAll(CategoryTypeRefDataGetAllRequestMessage request)
        {
            return new CategoryTypeRefDataGetAllResponseMessage { QueryResult = ListOf(CategoryTypes) };
        }

        public CommercialTermRefDataGetByIdResponseMessage CommercialTermRefDataGetById(CommercialTermRefDataGetByIdRequestMessage request)
        {
            return new CommercialTermRefDataGetByIdResponseMessage
            {
                QueryResult = CommercialTerms.Find(o => o.Code == request.Code && o.Version == request.Version && o.Norm == request.Norm)
            };
        }

        public CommercialTermRefDataGetAllVersionedResponseMessage CommercialTermRefDataGetAllVersioned(CommercialTermRefDataGetAllVersionedRequestMessage request)
        {
            return new CommercialTermRefDataGetAllVersionedResponseMessage
            {
                QueryResult = ListOf(CommercialTerms.Where(o => o.Version == request.Version && o.Norm == request.Norm))
            };
        }

        public CultureRefDataGetByIdResponseMessage CultureRefDataGetById(CultureRefDataGetByIdRequestMessage request)
        {
            return new CultureRefDataGetByIdResponseMessage { QueryResult = Cultures.Find(o => o.Code == request.Code) };
        }

        public CultureRefDataGetAllResponseMessage CultureRefDataGetAll(CultureRefDataGetAllRequestMessage request)
        {
            return new CultureRefDataGetAllResponseMessage { QueryResult = ListOf(Cultures) };
        }

        public CurrencyRefDataGetByIdResponseMessage CurrencyRefDataGetById(CurrencyRefDataGetByIdRequestMessage request)
        {
            return new CurrencyRefDataGetByIdResponseMessage { QueryResult = Currencies.Find(o => o.Code == request.Code) };
        }

        public CurrencyRefDataGetAllResponseMessage CurrencyRefDataGetAll(CurrencyRefDataGetAllRequestMessage request)
        {
            return new CurrencyRefDataGetAllResponseMessage { QueryResult = ListOf(Currencies) };
        }

        public LanguageRefDataGetByIdResponseMessage LanguageRefDataGetById(LanguageRefDataGetByIdRequestMessage request)
        {
            return new LanguageRefDataGetByIdResponseMessage
            {
                QueryResult = Languages.Find(o => o.Code == request.Code && o.Version == request.Version && o.Norm == request.Norm)
            };
        }

        public LanguageRefDataGetAllVersionedResponseMessage LanguageRefDataGetAllVersioned(LanguageRefDataGetAllVersionedRequestMessage request)
        {
            return new LanguageRefDataGetAllVersionedResponseMessage
            {
                QueryResult = ListOf(Languages.Where(o => o.Version == request.Version && o.Norm == request.Norm))
            };
        }

        public TimeZoneRefDataGetByIdResponseMessage TimeZoneRefDataGetById(TimeZoneRefDataGetByIdRequestMessage request)
        {
            return new TimeZoneRefDataGetByIdResponseMessage { QueryResult = TimeZones.Find(o => o.Code == request.Code) };
        }

        public TimeZoneRefDataGetAllResponseMessage TimeZoneRefDataGetAll(TimeZoneRefDataGetAllRequestMessage request)
        {
            return new TimeZoneRefDataGetAllResponseMessage { QueryResult = ListOf(TimeZones) };
        }

        public void Dispose()
        {
        }

        private static CustomListDataContract<T> ListOf<T>(IEnumerable<T> items)
        {
            return new CustomListDataContract<T> { Items = new CustomList<T>(items) };
        }
    }
}

namespace Fenlalio.ReferenceData.Services.Implementation.Core
{
    using Fenlalio.ReferenceData.Services.Contracts.Core;

    /// <summary>
    /// Turns the service's data contracts into entities; a null contract gives null.
    /// </summary>
    public static class CoreServiceAdapter
    {
        public static CategoryTypeRefData Transform(CategoryTypeRefDataDataContract contract)
        {
            return contract == null ? null : new CategoryTypeRefData { Code = contract.Code };
        }

        public static CommercialTermRefData Transform(CommercialTermRefDataDataContract contract)
        {
            return contract == null ? null : new CommercialTermRefData { Code = contract.Code, Version = contract.Version, Norm = contract.Norm };
        }

        public static CultureRefData Transform(CultureRefDataDataContract contract)
        {
            return contract == null ? null : new CultureRefData { Code = contract.Code };
        }

        public static CurrencyRefData Transform(CurrencyRefDataDataContract contract)
        {
            return contract == null ? null : new CurrencyRefData { Code = contract.Code, HtmlCode = contract.HtmlCode, Description = contract.Description };
        }

        public static LanguageRefData Transform(LanguageRefDataDataContract contract)
        {
            return contract == null ? null : new LanguageRefData { Code = contract.Code, Version = contract.Version, Norm = contract.Norm };
        }

        public static TimeZoneRefData Transform(TimeZoneRefDataDataContract contract)
        {
            return contract == null ? null : new TimeZoneRefData { Code = contract.Code, Description = contract.Description };
        }

        public static EntityList<CategoryTypeRefData> Transform(CustomListDataContract<CategoryTypeRefDataDataContract> list)
        {
            return ToEntityList(list, Transform);
        }

        public static EntityList<CommercialTermRefData> Transform(CustomListDataContract<CommercialTermRefDataDataContract> list)
        {
            return ToEntityList(list, Transform);
        }

        public static EntityList<CultureRefData> Transform(CustomListDataContract<CultureRefDataDataContract> list)
        {
            return ToEntityList(list, Transform);
        }

        public static EntityList<LanguageRefData> Transform(CustomListDataContract<LanguageRefDataDataContract> list)
        {
            return ToEntityList(list, Transform);
        }

        private static EntityList<TEntity> ToEntityList<TContract, TEntity>(CustomListDataContract<TContract> list, Func<TContract, TEntity> transform)
        {
            var entities = new EntityList<TEntity>();
            entities.AddRange(list.Items.Select(transform));
            return entities;
        }
    }
}
