/*
 * Exercises the caches that fill from the service client's static lists of currencies, cultures,
 * time zones, languages, commercial terms and category types. The constructor resets that shared
 * static state before each test: the user and business transaction contexts, the current language
 * and commercial term versions, and every seeded list. Each test then calls ClearCache on the
 * singleton caches it reads, so they are filled from the lists just seeded. Language and
 * commercial term caches hold only entries of the current version, under keys composed by
 * CacheKeyHelper.GetKey. The other caches are keyed by plain code.
 */
using System;
using System.Linq;
using AlneDex.ReferenceData.Entities.Client.Helpers;
using AlneDex.ReferenceData.Entities.Client.Services;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Xunit;

namespace AlneDex.ReferenceData.Entities.Client.Tests
{
    /// <summary>
    /// The caches loaded from the reference data service, through the service client's store.
    /// </summary>
    public class ServiceCacheTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so this runs before every test. The caches,
        /// lists and contexts are static and outlive the instance. Each list is cleared before it
        /// is seeded so earlier tests cannot leave extra entries.
        /// </summary>
        public ServiceCacheTests()
        {
            // The user context is static as well, so it is reset here rather than left from
            // another test.
            UserContext.CurrentUserContext = null;
            // The first argument is the context language. With "pt", descriptions read through the
            // caches come back in their pt text, as the "Description: Euro" assertion shows.
            BusinessTransaction.CurrentContext = new BusinessTransaction("pt", "UNSPSC");
            // Language and commercial term caches load only the current version. Here that is
            // ISO639 "2", so of the three seeded languages only en and pt at version 2 are loaded.
            SetCurrentVersion("LanguageRefData", "ISO639", "2");
            SetCurrentVersion("CommercialTermRefData", "INCOTERMS", "2020");

            CoreServiceClient.Currencies.Clear();
            CoreServiceClient.Currencies.Add(Currency("EUR", "&euro;", "Euro"));
            // The English text of a currency is its code, since the Currency helper passes the
            // code as the en value.
            CoreServiceClient.Currencies.Add(Currency("USD", "$", "Dolar"));
            CoreServiceClient.Cultures.Clear();
            CoreServiceClient.Cultures.Add(new CultureRefDataDataContract { Code = "pt-PT", Description = "Portuguese" });
            CoreServiceClient.Cultures.Add(new CultureRefDataDataContract { Code = "en-GB", Description = "English" });
            CoreServiceClient.TimeZones.Clear();
            CoreServiceClient.TimeZones.Add(new TimeZoneRefDataDataContract { Code = "WET", Description = Text("Western European", "Europa Ocidental") });
            CoreServiceClient.TimeZones.Add(new TimeZoneRefDataDataContract { Code = "CET", Description = Text("Central European", "Europa Central") });
            CoreServiceClient.Languages.Clear();
            CoreServiceClient.Languages.Add(Language("pt", "2"));
            CoreServiceClient.Languages.Add(Language("en", "2"));
            // This pt entry is at version 1, which is not current. It stays out of the loaded set
            // but can still be read by code, version and norm.
            CoreServiceClient.Languages.Add(Language("pt", "1"));
            CoreServiceClient.CommercialTerms.Clear();
            CoreServiceClient.CommercialTerms.Add(Term("EXW", "2020"));
            CoreServiceClient.CommercialTerms.Add(Term("FOB", "2020"));
            // DAF exists only at 2010, so it is left out while 2020 is current.
            CoreServiceClient.CommercialTerms.Add(Term("DAF", "2010"));
            CoreServiceClient.CategoryTypes.Clear();
            CoreServiceClient.CategoryTypes.Add(new CategoryTypeRefDataDataContract { Code = "GOODS", Description = Text("Goods", "Bens") });
            CoreServiceClient.CategoryTypes.Add(new CategoryTypeRefDataDataContract { Code = "SERVICES", Description = Text("Services", "Servicos") });
        }

        /// <summary>
        /// This method is internal static so the XML cache tests can reuse it. It records the
        /// current norm and version for one reference data name in the shared version cache that
        /// the versioned caches read.
        /// </summary>
        internal static void SetCurrentVersion(string referenceDataName, string norm, string version)
        {
            ReferenceDataCurrentVersionNormCache.Instance.Add(referenceDataName, new ReferenceDataVersionDataContract { Norm = norm, Version = version });
        }

        /// <summary>
        /// Each call builds a two-language text holding an en entry and a pt entry. That lets a
        /// test show which language a cache picked.
        /// </summary>
        private static MultiLanguageText Text(string en, string pt)
        {
            return new MultiLanguageText { { "en", en }, { "pt", pt } };
        }

        /// <summary>
        /// The code doubles as the English HTML code and English description.
        /// GetCurrencyHtmlCode("EUR", "en") therefore returns "EUR".
        /// </summary>
        private static CurrencyRefDataDataContract Currency(string code, string htmlCode, string description)
        {
            return new CurrencyRefDataDataContract { Code = code, HtmlCode = Text(code, htmlCode), Description = Text(code, description) };
        }

        private static LanguageRefDataDataContract Language(string code, string version)
        {
            return new LanguageRefDataDataContract { Code = code, Version = version, Norm = "ISO639", Description = Text(code, code) };
        }

        private static CommercialTermRefDataDataContract Term(string code, string version)
        {
            return new CommercialTermRefDataDataContract { Code = code, Version = version, Norm = "INCOTERMS", Description = Text(code, code) };
        }

        /// <summary>
        /// Keys are sorted ordinally so assertions do not depend on dictionary order or culture.
        /// For example, "en-GB" sorts before "pt-PT" and "CET" before "WET".
        /// </summary>
        private static string[] Keys<T>(Cache<string, T> cache)
        {
            return cache.GetAll().Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void CurrencyHtmlCodeIsItsTextInTheCultureAndEmptyForAnUnknownCurrency()
        {
            // The cache is a singleton shared across tests, so it is cleared to refill from the
            // lists seeded above.
            CurrencyRefDataCache.Instance.ClearCache();
            var service = new ReferenceDataService();

            Assert.Equal("&euro;", service.GetCurrencyHtmlCode("EUR", "pt"));
            Assert.Equal("EUR", service.GetCurrencyHtmlCode("EUR", "en"));
            // An unknown currency gives an empty string, not null.
            Assert.Equal("", service.GetCurrencyHtmlCode("XYZ", "pt"));
        }

        [Fact]
        public void CurrenciesAreAllLoadedAndReadByCodeWithTheDescriptionInTheContextLanguage()
        {
            var cache = CurrencyRefDataCache.Instance;
            cache.ClearCache();

            Assert.Equal(new[] { "EUR", "USD" }, Keys(cache));
            // Currencies ignore version and norm, so the three-argument Get returns the very same
            // instance as the plain-code Get. Neither "9" nor "ISO4217" is seeded anywhere.
            Assert.Same(cache.Get("USD"), cache.Get("USD", "9", "ISO4217"));
            // The full info uses the pt description because the context language is "pt".
            Assert.Equal("Description: Euro", cache.GetFullInfo()["EUR"]);
        }

        [Fact]
        public void CulturesAreAllLoadedAndReadByPlainCode()
        {
            var cache = CultureRefDataCache.Instance;
            cache.ClearCache();

            Assert.Equal(new[] { "en-GB", "pt-PT" }, Keys(cache));
            Assert.Equal("pt-PT", cache.Get("pt-PT").Code);
            // A culture's full info shows its code, not its description.
            Assert.Equal("Code: en-GB", cache.GetFullInfo()["en-GB"]);
        }

        [Fact]
        public void LanguagesLoadTheCurrentVersionAndFetchAnotherById()
        {
            var cache = LanguageRefDataCache.Instance;
            cache.ClearCache();

            // Only the two version-2 languages are loaded, keyed by code, version and norm.
            Assert.Equal(new[] { CacheKeyHelper.GetKey("en", "2", "ISO639"), CacheKeyHelper.GetKey("pt", "2", "ISO639") }, Keys(cache));
            Assert.Equal("2", cache.Get("pt").Version);
            Assert.Equal("1", cache.Get("pt", "1", "ISO639").Version);
            // The version-1 entry appears in the full info only after the Get above fetched it. A
            // fetched miss is therefore kept in the cache.
            Assert.Equal("Code: pt, Version: 1, Norm:ISO639", cache.GetFullInfo()[CacheKeyHelper.GetKey("pt", "1", "ISO639")]);
        }

        [Fact]
        public void TimeZonesAreAllLoadedAndReadByCodeWithTheDescriptionInTheContextLanguage()
        {
            var cache = TimeZoneRefDataCache.Instance;
            cache.ClearCache();

            Assert.Equal(new[] { "CET", "WET" }, Keys(cache));
            // The version and norm arguments select nothing extra for time zones, so both calls
            // return the same instance.
            Assert.Same(cache.Get("CET"), cache.Get("CET", "1", "IANA"));
            Assert.Equal("Description: Europa Ocidental", cache.GetFullInfo()["WET"]);
        }

        [Fact]
        public void CommercialTermsLoadTheCurrentVersionAndFetchAnotherById()
        {
            var cache = CommercialTermRefDataCache.Instance;
            cache.ClearCache();

            // DAF at 2010 is absent from the loaded keys but is still found by its full id below.
            Assert.Equal(new[] { CacheKeyHelper.GetKey("EXW", "2020", "INCOTERMS"), CacheKeyHelper.GetKey("FOB", "2020", "INCOTERMS") }, Keys(cache));
            Assert.Equal("2020", cache.Get("FOB").Version);
            Assert.Equal("DAF", cache.Get("DAF", "2010", "INCOTERMS").Code);
        }

        [Fact]
        public void CategoryTypesLoadOnGetAllAndAComposedKeyReadsItsFirstPart()
        {
            var cache = CategoryTypeRefDataCache.Instance;
            cache.ClearCache();

            Assert.Equal(new[] { "GOODS", "SERVICES" }, Keys(cache));
            // Only the first part of a composed key is used. "en" and "x" match no seeded value,
            // yet GOODS is still found.
            Assert.Equal("GOODS", cache.Get(CacheKeyHelper.GetKey("GOODS", "en", "x")).Code);
            Assert.Equal("Code: SERVICES", cache.GetFullInfo()["SERVICES"]);
        }

        [Fact]
        public void AMissIsFetchedByIdAndHeldWhileAnUnknownCodeGivesNull()
        {
            CurrencyRefDataCache.Instance.ClearCache();
            CultureRefDataCache.Instance.ClearCache();
            TimeZoneRefDataCache.Instance.ClearCache();
            CategoryTypeRefDataCache.Instance.ClearCache();
            // These entries are added after ClearCache has filled the caches, so the first reads
            // below find them only by fetching.
            CoreServiceClient.Currencies.Add(Currency("CHF", "Fr.", "Franco"));
            CoreServiceClient.Cultures.Add(new CultureRefDataDataContract { Code = "de-CH" });
            CoreServiceClient.TimeZones.Add(new TimeZoneRefDataDataContract { Code = "EET" });
            CoreServiceClient.CategoryTypes.Add(new CategoryTypeRefDataDataContract { Code = "WORKS" });

            var currency = CurrencyRefDataCache.Instance.Get("CHF");
            var culture = CultureRefDataCache.Instance.Get("de-CH");
            var timeZone = TimeZoneRefDataCache.Instance.Get("EET");
            var categoryType = CategoryTypeRefDataCache.Instance.Get("WORKS");
            // The lists are emptied after the first reads, so any later hit must come from what
            // the caches already hold.
            CoreServiceClient.Currencies.Clear();
            CoreServiceClient.Cultures.Clear();
            CoreServiceClient.TimeZones.Clear();
            CoreServiceClient.CategoryTypes.Clear();

            Assert.Same(currency, CurrencyRefDataCache.Instance.Get("CHF"));
            Assert.Same(culture, CultureRefDataCache.Instance.Get("de-CH"));
            Assert.Same(timeZone, TimeZoneRefDataCache.Instance.Get("EET"));
            Assert.Same(categoryType, CategoryTypeRefDataCache.Instance.Get("WORKS"));
            Assert.NotNull(currency);
            Assert.NotNull(culture);
            Assert.NotNull(timeZone);
            Assert.NotNull(categoryType);
            Assert.Null(CurrencyRefDataCache.Instance.Get("XYZ"));
            Assert.Null(CultureRefDataCache.Instance.Get("xx-XX"));
            Assert.Null(TimeZoneRefDataCache.Instance.Get("XYZ"));
            Assert.Null(CategoryTypeRefDataCache.Instance.Get("XYZ"));
            // The language cache is not cleared here, but "xx" is seeded nowhere and still gives
            // null.
            Assert.Null(LanguageRefDataCache.Instance.Get("xx"));
        }

        [Fact]
        public void WarmUpLoadsOnlyAnEmptyCacheButCurrenciesAddOverWhatIsHeldAndClearCacheReloads()
        {
            CurrencyRefDataCache.Instance.ClearCache();
            CultureRefDataCache.Instance.ClearCache();
            TimeZoneRefDataCache.Instance.ClearCache();
            LanguageRefDataCache.Instance.ClearCache();
            CommercialTermRefDataCache.Instance.ClearCache();
            // This removes EUR, the first seeded currency, while CHF is added. The test can then
            // tell held entries from reloaded ones.
            CoreServiceClient.Currencies.RemoveAt(0);
            CoreServiceClient.Currencies.Add(Currency("CHF", "Fr.", "Franco"));
            CoreServiceClient.Cultures.Add(new CultureRefDataDataContract { Code = "de-CH", Description = "German" });
            CoreServiceClient.TimeZones.Add(new TimeZoneRefDataDataContract { Code = "EET", Description = Text("Eastern", "Leste") });
            CoreServiceClient.Languages.Add(Language("de", "2"));
            CoreServiceClient.CommercialTerms.Add(Term("CIF", "2020"));

            // The caches already hold the old lists after ClearCache. For every cache but
            // currencies, WarmUp leaves them unchanged, which the counts of 2 below show.
            CurrencyRefDataCache.Instance.WarmUp();
            CultureRefDataCache.Instance.WarmUp();
            TimeZoneRefDataCache.Instance.WarmUp();
            LanguageRefDataCache.Instance.WarmUp();
            CommercialTermRefDataCache.Instance.WarmUp();

            // Currency WarmUp adds the service's entries over those held. EUR stays although the
            // service no longer returns it, and CHF joins it.
            Assert.Equal(new[] { "CHF", "EUR", "USD" }, Keys(CurrencyRefDataCache.Instance));
            Assert.Equal(2, CultureRefDataCache.Instance.GetAll().Count);
            Assert.Equal(2, TimeZoneRefDataCache.Instance.GetAll().Count);
            Assert.Equal(2, LanguageRefDataCache.Instance.GetAll().Count);
            Assert.Equal(2, CommercialTermRefDataCache.Instance.GetAll().Count);

            CurrencyRefDataCache.Instance.ClearCache();
            CultureRefDataCache.Instance.ClearCache();
            TimeZoneRefDataCache.Instance.ClearCache();
            LanguageRefDataCache.Instance.ClearCache();
            CommercialTermRefDataCache.Instance.ClearCache();

            // ClearCache drops what was held and reloads the service's current list, so EUR is
            // gone and CHF remains.
            Assert.Equal(new[] { "CHF", "USD" }, Keys(CurrencyRefDataCache.Instance));
            Assert.Contains("de-CH", CultureRefDataCache.Instance.GetAll().Keys);
            Assert.Contains("EET", TimeZoneRefDataCache.Instance.GetAll().Keys);
            Assert.Contains(CacheKeyHelper.GetKey("de", "2", "ISO639"), LanguageRefDataCache.Instance.GetAll().Keys);
            Assert.Contains(CacheKeyHelper.GetKey("CIF", "2020", "INCOTERMS"), CommercialTermRefDataCache.Instance.GetAll().Keys);
        }

        [Fact]
        public void APlainCodeReadsTheVersionThatIsCurrentAtTheCall()
        {
            LanguageRefDataCache.Instance.ClearCache();
            CommercialTermRefDataCache.Instance.ClearCache();
            // The versions are changed after the caches were cleared and loaded with version 2 and
            // 2020. The constructor restores them before the next test.
            SetCurrentVersion("LanguageRefData", "ISO639", "1");
            SetCurrentVersion("CommercialTermRefData", "INCOTERMS", "2010");

            Assert.Equal("1", LanguageRefDataCache.Instance.Get("pt").Version);
            // No en entry exists at version 1. A plain-code read composes its key from the version
            // current at the call and finds nothing.
            Assert.Null(LanguageRefDataCache.Instance.Get("en"));
            Assert.Equal("DAF", CommercialTermRefDataCache.Instance.Get("DAF").Code);
            // FOB exists only at 2020, so with 2010 current it is not found.
            Assert.Null(CommercialTermRefDataCache.Instance.Get("FOB"));
        }

        [Fact]
        public void RemoveSingleEntryDropsOnlyThatEntry()
        {
            // Versioned caches are addressed by composed key, so removal needs the same key. The
            // other caches take the plain code.
            var language = CacheKeyHelper.GetKey("pt", "2", "ISO639");
            var term = CacheKeyHelper.GetKey("FOB", "2020", "INCOTERMS");
            CurrencyRefDataCache.Instance.ClearCache();
            CultureRefDataCache.Instance.ClearCache();
            TimeZoneRefDataCache.Instance.ClearCache();
            LanguageRefDataCache.Instance.ClearCache();
            CommercialTermRefDataCache.Instance.ClearCache();
            CategoryTypeRefDataCache.Instance.ClearCache();

            CurrencyRefDataCache.Instance.RemoveSingleEntry("EUR");
            CultureRefDataCache.Instance.RemoveSingleEntry("pt-PT");
            TimeZoneRefDataCache.Instance.RemoveSingleEntry("WET");
            LanguageRefDataCache.Instance.RemoveSingleEntry(language);
            CommercialTermRefDataCache.Instance.RemoveSingleEntry(term);
            CategoryTypeRefDataCache.Instance.RemoveSingleEntry("GOODS");

            Assert.Equal(new[] { "USD" }, Keys(CurrencyRefDataCache.Instance));
            Assert.Equal(new[] { "en-GB" }, Keys(CultureRefDataCache.Instance));
            Assert.Equal(new[] { "CET" }, Keys(TimeZoneRefDataCache.Instance));
            Assert.Equal(new[] { CacheKeyHelper.GetKey("en", "2", "ISO639") }, Keys(LanguageRefDataCache.Instance));
            Assert.Equal(new[] { CacheKeyHelper.GetKey("EXW", "2020", "INCOTERMS") }, Keys(CommercialTermRefDataCache.Instance));
            Assert.Equal(new[] { "SERVICES" }, Keys(CategoryTypeRefDataCache.Instance));
        }
    }
}
