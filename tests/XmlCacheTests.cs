/*
 * Exercises the caches that read XML files under the CacheFolder app setting: locations,
 * industrial classifications, per-norm category systems and category mappings. The constructor
 * points CacheFolder at the Data folder beside the test binaries and sets the context language to
 * "en". It also resets the current versions and the categories service's catalog versions, then
 * clears the location and category caches. Expected values such as "Lisbon city" come from those
 * data files. Tests that change the context language or a catalog version rely on this constructor
 * to restore them. One test writes its own files to a temporary folder to show ClearCache
 * rereading them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using AlneDex.CommonBusiness.Services.Contracts.Categories;
using AlneDex.ReferenceData.Entities.Client.Helpers;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts;
using Xunit;

namespace AlneDex.ReferenceData.Entities.Client.Tests
{
    /// <summary>
    /// The caches loaded from the XML files under CacheFolder, here the tests' own Data folder.
    /// </summary>
    public class XmlCacheTests
    {
        /// <summary>
        /// Ends with a directory separator, like the temporary folder built in the reread test.
        /// Both values are stored into CacheFolder.
        /// </summary>
        private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data") + Path.DirectorySeparatorChar;

        public XmlCacheTests()
        {
            // CacheFolder is set before the caches are cleared below, so they read from this
            // folder.
            ConfigurationManager.AppSettings["CacheFolder"] = DataFolder;
            UserContext.CurrentUserContext = null;
            BusinessTransaction.CurrentContext = new BusinessTransaction("en", "UNSPSC");
            // The version cache is shared with the service cache tests. It is emptied so only the
            // four versions set here are current.
            ReferenceDataCurrentVersionNormCache.Instance.ClearCache();
            ServiceCacheTests.SetCurrentVersion("LocationRefData", "ISO3166", "1");
            ServiceCacheTests.SetCurrentVersion("IndustrialClassificationRefData", "NACE", "2");
            ServiceCacheTests.SetCurrentVersion("CategoryRefDataUNSPSC", "UNSPSC", "1");
            // Each category norm with a current version here gets its own category system. CPV's
            // "7" is also the fallback the catalog version resolver returns.
            ServiceCacheTests.SetCurrentVersion("CategoryRefDataCPV", "CPV", "7");
            // With no catalog versions from the service, the resolver falls back to the held
            // version or to 1. Tests that set UNSPSC to 2 depend on this reset.
            CategoriesServiceClient.CurrentCatalogVersions.Clear();
            LocationRefDataCache.Instance.ClearCache();
            CategoryRefDataCache.Instance.ClearCache();
        }

        /// <summary>
        /// Codes keep the order the cache returned, so assertions also check ordering.
        /// </summary>
        private static string[] Codes(IEnumerable<CategoryRefData> categories)
        {
            return categories.Select(o => o.Code).ToArray();
        }

        private static string[] Codes(IEnumerable<LocationRefData> locations)
        {
            return locations.Select(o => o.Code).ToArray();
        }

        [Fact]
        public void LocationsCarryTheirParentsInTheContextOrAGivenLanguage()
        {
            var cache = LocationRefDataCache.Instance;

            var city = cache.Get("PT-11-01");
            Assert.Equal("Lisbon city", city.Description);
            Assert.Equal(3, city.Level);
            // The city's parent reference is the region PT-11 at the current ISO3166 version 1.
            Assert.Equal(new[] { "PT-11", "1", "ISO3166" }, new[] { city.ParentLocationCode, city.ParentLocationVersion, city.ParentLocationNorm });
            Assert.Equal("351", city.ParentLocation.ParentLocation.CallingCode);
            // The country two levels up carries calling code 351 and has no parent of its own.
            Assert.Null(city.ParentLocation.ParentLocation.ParentLocation);
            Assert.Equal("Lisbon", cache.Get("PT-11", "1", "ISO3166").Description);
            // GetFromLanguage takes its language from the argument, so "pt" gives Lisboa while the
            // "en" context gives Lisbon.
            Assert.Equal("Lisboa", cache.GetFromLanguage("PT-11", "pt").Description);
            Assert.Null(cache.Get("XX"));
        }

        [Fact]
        public void ALocationsParentsEndAtItsCountry()
        {
            var cache = LocationRefDataCache.Instance;

            Assert.Equal("PT", cache.GetParentLocation("PT-11").Code);
            Assert.Null(cache.GetParentLocation("PT"));
            Assert.Null(cache.GetParentLocation("XX"));
            // The chain lists the nearest parent first and ends at the country. A country's chain
            // is empty.
            Assert.Equal(new[] { "PT-11", "PT" }, Codes(cache.GetParentLocationRecursively("PT-11-01")));
            Assert.Empty(cache.GetParentLocationRecursively("PT"));
        }

        [Fact]
        public void CountriesAndTheirLocationsAreFoundByTrimmedCodeInAnyCase()
        {
            var cache = LocationRefDataCache.Instance;

            // Codes are returned as stored in the file, so "es" stays lower case.
            Assert.Equal(new[] { "PT", "es" }, Codes(cache.GetCountries()));
            Assert.Equal(new[] { "PT-11", "PT-13" }, Codes(cache.GetByCountry("PT")));
            // The lookup trims and ignores case, so " Es " finds "es". Blank, null or non-country
            // codes give null.
            Assert.Equal("es", cache.GetByCountryCode(" Es ").Code);
            Assert.Null(cache.GetByCountryCode(" "));
            Assert.Null(cache.GetByCountryCode(null));
            Assert.Null(cache.GetByCountryCode("PT-11"));
            // All locations of a country at every level are returned, unlike the direct children
            // below.
            Assert.Equal(new[] { "PT-11", "PT-11-01", "PT-13" }, Codes(cache.GetAllLocationsByCountryCode("pt")));
            Assert.Empty(cache.GetAllLocationsByCountryCode("XX"));
            Assert.Equal(new[] { "PT-11", "PT-13" }, Codes(cache.GetChildrenByParentLocation("PT")));
            // The expected sequence holds a null element after PT-11, which is why the selector
            // uses o?.Code.
            Assert.Equal(new[] { "PT-11", null, "PT-11-01", "PT-13" }, cache.GetChildrenByParentLocationRecursively("PT").Select(o => o?.Code));
        }

        [Fact]
        public void ClearCacheRereadsTheLocationAndCategoryFiles()
        {
            // A fresh folder per run, named by a hyphen-free GUID, keeps these files apart from
            // the shared Data folder.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var file = Path.Combine(folder, "LocationRefData", "locations.xml");
            // The file name matches the UNSPSC norm, version 1 and the "en" context language that
            // the reads below use.
            var categoryFile = Path.Combine(folder, "CategoryRefData", "UNSPSC_1_en.xml");
            // {0} is filled with "Old" or "New" by string.Format. No other braces appear in the
            // XML, so formatting leaves the markup intact.
            const string Xml = "<Locations Norm=\"ISO3166\" Version=\"1\" Lang=\"en\"><Location Code=\"PT\" Desc=\"{0}\" Level=\"1\" /></Locations>";
            const string CategoryXml = "<Categories><Category Code=\"10\" Desc=\"{0}\" Not4Int=\"0\" Not4MainCat=\"0\" /></Categories>";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Directory.CreateDirectory(Path.GetDirectoryName(categoryFile));
            try
            {
                File.WriteAllText(file, string.Format(Xml, "Old"));
                File.WriteAllText(categoryFile, string.Format(CategoryXml, "Old"));
                ConfigurationManager.AppSettings["CacheFolder"] = folder;
                LocationRefDataCache.Instance.ClearCache();
                var categories = CategoryRefDataCache.Instance.Get("UNSPSC");
                // The files are rewritten after the first reads, so getting "Old" back proves the
                // entries were held rather than reread.
                File.WriteAllText(file, string.Format(Xml, "New"));
                File.WriteAllText(categoryFile, string.Format(CategoryXml, "New"));
                Assert.Equal("Old", LocationRefDataCache.Instance.Get("PT").Description);
                Assert.Equal("Old", categories.Get("10", "1").Description);

                LocationRefDataCache.Instance.ClearCache();
                // ClearCache on the per-norm category system rereads its own file. The location
                // cache is cleared separately.
                categories.ClearCache();
                Assert.Equal("New", LocationRefDataCache.Instance.Get("PT").Description);
                Assert.Equal("New", categories.Get("10", "1").Description);
            }
            finally
            {
                // The temporary folder is deleted even when an assertion fails. CacheFolder is
                // pointed back to Data by the next test's constructor.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void IndustrialClassificationsComeFromTheContextLanguageWithTheParentFromTheNesting()
        {
            // With a pt-BR context, descriptions come from the pt text, giving "Producao agricola"
            // below.
            BusinessTransaction.CurrentContext = new BusinessTransaction("pt-BR", "UNSPSC");
            var cache = IndustrialClassificationRefDataCache.Instance;
            cache.ClearCache();

            var crops = cache.Get("A01");
            Assert.Equal(new[] { "A01", "2", "NACE", "Producao agricola", "01", "011", "0112" },
                new[] { crops.Code, crops.Version, crops.Norm, crops.Description, crops.DivisionCode, crops.GroupCode, crops.ClassCode });
            // The parent A01 reports is A, its enclosing element in the file, at the same version
            // and norm.
            Assert.Equal(new[] { "A", "2", "NACE" }, new[] { crops.ParentCode, crops.ParentVersion, crops.ParentNorm });
            Assert.Null(cache.Get("A").ParentCode);
            // Version 1 is not current, yet it is still read by code, version and norm.
            Assert.Equal("Crops (rev 1)", cache.Get("A01", "1", "NACE").Description);
            Assert.Null(cache.Get("Z99"));
        }

        [Fact]
        public void CategoriesAreFoundByCodeVersionAndNormOrByComposedKey()
        {
            var cache = CategoryRefDataCache.Instance;

            var farm = cache.Get("1010", "1", "UNSPSC");
            Assert.Equal(new[] { "Farm animals", "1", "UNSPSC", "10", "1", "UNSPSC" },
                new[] { farm.Description, farm.Version, farm.Norm, farm.ParentCategoryCode, farm.ParentCategoryVersion, farm.ParentCategoryNorm });
            // Farm animals is not selectable for interests but is for main category. It has
            // children and is visible.
            Assert.Equal(new[] { true, false, true, true }, new[] { farm.NotSelectableForInterests, farm.NotSelectableForMainCategory, farm.HasChilds, farm.VisibleNode });
            Assert.Equal("Livestock cattle", cache.GetCategory(CacheKeyHelper.GetKey("101015", "1", "UNSPSC")).Description);
            // A plain code without version and norm is rejected with NotSupportedException instead
            // of being looked up.
            Assert.Throws<NotSupportedException>(() => cache.GetCategory("101015"));
            CategoriesServiceClient.CurrentCatalogVersions["UNSPSC"] = 2;
            // With the service reporting UNSPSC version 2, node 10 is read from version 2, whose
            // description is "Animals v2".
            Assert.Equal("Animals v2", cache.GetCurrentCatalogVersion("10", "UNSPSC").Description);
        }

        [Fact]
        public void CategoryDocumentsFollowTheirLangAttributeAndTheContextOrGivenLanguage()
        {
            BusinessTransaction.CurrentContext = new BusinessTransaction("pt-BR", "UNSPSC");

            // The pt-BR context gives the pt description, while the explicit "en" argument below
            // gives the English one.
            Assert.Equal("Animais vivos", CategoryRefDataCache.Instance.Get("10", "1", "UNSPSC").Description);
            Assert.Equal("Live animals", CategoryRefDataCache.GetCategoryNodeByCode("UNSPSC", "10", CategorizationRulesDataContract.None, "en", "1").Description);
        }

        [Fact]
        public void CategorySearchFindsTextInTheGivenOrCurrentCatalogVersion()
        {
            var cache = CategoryRefDataCache.Instance;

            // Matching ignores case, since "FARM" and "farm" return the same codes. Node 10 is
            // returned with hit 1010.
            Assert.Equal(new[] { "10", "1010" }, Codes(cache.SearchTreeNodes("FARM", "1")));
            Assert.Equal(new[] { "10", "1010" }, Codes(cache.SearchTreeNodes("farm", "UNSPSC", CategorizationRulesDataContract.None, "1")));
            CategoriesServiceClient.CurrentCatalogVersions["UNSPSC"] = 2;
            // The current catalog version 2 holds only node 10 matching "animals".
            Assert.Equal(new[] { "10" }, Codes(cache.SearchTreeNodesCurrentCatalogVersion("animals")));
            Assert.Equal(new[] { "10" }, Codes(cache.SearchTreeNodesCurrentCatalogVersion("animals", "UNSPSC", CategorizationRulesDataContract.None)));
        }

        [Fact]
        public void SearchHitsFollowTheirVisibleAncestorsAndTheRule()
        {
            var unspsc = CategoryRefDataCache.Instance.Get("UNSPSC");

            // Under the None rule the result holds eight codes, with 10 and 1010 each appearing
            // twice. MainCategory drops the trailing 10, 1010, 101015 group.
            Assert.Equal(new[] { "101110", "10", "1010", "101015", "10101501", "10", "1010", "101015" },
                Codes(unspsc.SearchTreeNodes("cattle", CategorizationRulesDataContract.None, "1")));
            Assert.Equal(new[] { "101110", "10", "1010", "101015", "10101501" },
                Codes(unspsc.SearchTreeNodes("cattle", CategorizationRulesDataContract.MainCategory, "1")));
            // Interests excludes node 1010, so "farm" finds nothing under that rule.
            Assert.Empty(unspsc.SearchTreeNodes("farm", CategorizationRulesDataContract.Interests, "1"));
            Assert.Empty(unspsc.SearchTreeNodes("hidden", CategorizationRulesDataContract.None, "1"));
            Assert.Equal(new[] { "20" }, Codes(unspsc.SearchTreeNodes("20", CategorizationRulesDataContract.None, "1")));
        }

        [Fact]
        public void CategoriesAreBrowsedFromTheVisibleRootsDownToTheThirdAndFourthLevels()
        {
            var cache = CategoryRefDataCache.Instance;

            // Node 30, present in the full node list further down, is not among the roots.
            Assert.Equal(new[] { "10", "20" }, Codes(cache.GetRootsByCategoryType("UNSPSC", "1")));
            // The expected children of 10 hold a null element between 1010 and 1011.
            Assert.Equal(new[] { "1010", null, "1011" }, cache.GetChildrenByParentCategory("10", "UNSPSC", "1").Select(o => o?.Code));
            Assert.Equal(new[] { "101015", "10101501", "101110" }, Codes(cache.GetAllThirdAndForthLevelNodes("UNSPSC", "en", "1")));
            Assert.Equal("101110", cache.SearchThirdAndForthLevelByCode("UNSPSC", "101110", "en", "1").Code);
            // Node 1010 sits at the second level, so a search limited to the third and fourth
            // levels returns null.
            Assert.Null(cache.SearchThirdAndForthLevelByCode("UNSPSC", "1010", "en", "1"));
            CategoriesServiceClient.CurrentCatalogVersions["UNSPSC"] = 2;
            // Version 2 has no third- or fourth-level nodes, so the current-version list is empty.
            Assert.Empty(cache.GetAllThirdAndForthLevelNodesCurrentCatalogVersion("UNSPSC", "en"));
        }

        [Fact]
        public void CategoryNodesAreSelectedByRule()
        {
            // All eight node codes of UNSPSC version 1 in file order. Each rule's expected set is
            // this list minus its excluded codes.
            var all = new[] { "10", "1010", "101015", "10101501", "1011", "101110", "20", "30" };
            var excluded = new Dictionary<CategorizationRulesDataContract, string[]>
            {
                { CategorizationRulesDataContract.None, new string[0] },
                { CategorizationRulesDataContract.Interests, new[] { "1010" } },
                { CategorizationRulesDataContract.MainCategory, new[] { "101015" } },
                { CategorizationRulesDataContract.PriceList, new[] { "10101501", "20" } },
            };
            foreach (var rule in excluded)
            {
                Assert.Equal(all.Except(rule.Value), Codes(CategoryRefDataCache.GetCategoryNodesList("UNSPSC", rule.Key, "en", "1")));
                // The dictionary's keys come in the same order as the list, so both calls are
                // checked against one sequence.
                Assert.Equal(all.Except(rule.Value), CategoryRefDataCache.GetCategoryNodes("UNSPSC", rule.Key, "en", "1").Keys);
            }
            Assert.Null(CategoryRefDataCache.GetCategoryNodeByCode("UNSPSC", "101015", CategorizationRulesDataContract.MainCategory, "en", "1"));
            Assert.Equal("101015", CategoryRefDataCache.GetCategoryNodeByCode("UNSPSC", "101015", CategorizationRulesDataContract.Interests, "en", "1").Code);
            // An empty norm gives null for the list, the dictionary and the single node alike.
            Assert.Null(CategoryRefDataCache.GetCategoryNodesList("", CategorizationRulesDataContract.None, "en", "1"));
            Assert.Null(CategoryRefDataCache.GetCategoryNodes("", CategorizationRulesDataContract.None, "en", "1"));
            Assert.Null(CategoryRefDataCache.GetCategoryNodeByCode("", "10", CategorizationRulesDataContract.None, "en", "1"));
            CategoriesServiceClient.CurrentCatalogVersions["UNSPSC"] = 2;
            Assert.Equal("Animals v2", CategoryRefDataCache.GetCategoryNodeByCodeCurrentCatalogVersion("UNSPSC", "10", CategorizationRulesDataContract.None, "en").Description);
            Assert.Equal(new[] { "10" }, Codes(CategoryRefDataCache.GetCategoryNodesListCurrentCatalogVersion("UNSPSC", CategorizationRulesDataContract.None, "en")));
        }

        [Fact]
        public void CategorySystemsAreOnePerCurrentCategoryNorm()
        {
            var cache = CategoryRefDataCache.Instance;

            // The systems are keyed by norm: one for CPV and one for UNSPSC, matching the versions
            // set in the constructor.
            Assert.Equal(new[] { "CPV", "UNSPSC" }, cache.GetAll().Keys.OrderBy(k => k));
            Assert.Equal("Norm: UNSPSC", cache.GetFullInfo()["UNSPSC"]);
            cache.RemoveSingleEntry("CPV");
            Assert.Equal(new[] { "UNSPSC" }, cache.GetAll().Keys);
            cache.ClearCache();
            // ClearCache restores both systems after CPV was removed.
            Assert.Equal(2, cache.GetAll().Count);
        }

        [Fact]
        public void CurrentCatalogVersionIsTheServicesThenTheHeldOneThenOne()
        {
            var context = CacheHelper.GetTransactionContext();
            CategoriesServiceClient.CurrentCatalogVersions["UNSPSC"] = 2;
            // A value stored under the empty norm is ignored, since the empty norm still resolves
            // to 1 below.
            CategoriesServiceClient.CurrentCatalogVersions[""] = 5;

            // The service's value wins when present: UNSPSC gives 2 even though the held version
            // is 1.
            Assert.Equal(2, CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersion(context, "UNSPSC"));
            // With no service value for CPV, the held current version "7" is returned, here as a
            // string.
            Assert.Equal("7", CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(context, "CPV"));
            // ISIC has neither a service value nor a held version, so the version falls back to 1.
            Assert.Equal(1, CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersion(context, "ISIC"));
            Assert.Equal(1, CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersion(context, ""));
        }

        [Fact]
        public void CategoryMappingsComeFromTheFileOfTheNormAndVersion()
        {
            var cache = CategoryMappingCache.Instance;
            cache.ClearCache();

            // Without a version argument, the current UNSPSC version 1 picks the mapping file.
            var mappings = cache.Get("10", "UNSPSC");
            Assert.Equal(new[] { "V-1", "V-2" }, mappings.Select(o => o.ToCode));
            // Every mapping of code 10 goes from UNSPSC version 1 to VORCAT version 4.
            Assert.All(mappings, o => Assert.Equal(new[] { "UNSPSC", "1", "10", "VORCAT", "4" }, new[] { o.FromNorm, o.FromVersion, o.FromCode, o.ToNorm, o.ToVersion }));
            Assert.Null(cache.Get("99", "UNSPSC"));
            // CPV version 7 yields no mappings for 10, so the result is null, not an empty list.
            Assert.Null(cache.Get("10", "7", "CPV"));

            // Asking for mappings only into the OTHER norm gives null.
            Assert.Null(cache.Get("10", "1", "UNSPSC", "OTHER"));
            cache.ClearCache();
            cache.WarmUp();
            Assert.Null(cache.Get("10", "9", "UNSPSC"));
            // After ClearCache and WarmUp, an unknown version 9 gives null while version 1 still
            // returns both mappings.
            Assert.Equal(2, cache.Get("10", "1", "UNSPSC").Count);
        }
    }
}
