/*
 * Setup always comes before the lookups. The static stores of the service clients, the
 * current-version cache and the running BusinessTransaction are filled first, so any lookup that
 * reads them finds data and the language "en". Each result is printed without a null check, so a
 * code missing from the data ends the run with an exception instead of an empty line.
 */
using System;
using System.Linq;
using AlneDex.CommonBusiness.Services.Contracts.Categories;
using AlneDex.ReferenceData.Entities.Client.Helpers;
using AlneDex.ReferenceData.Entities.Client.Services;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Example
{
    /// <summary>
    /// Plays a program that calls the library: it fills the stand-ins' stores, sets the running
    /// transaction and prints what a few of the caches answer. CacheFolder comes from App.config.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Each currency holds its HTML code only under "en".
            // MultiLanguageText.GetValueFromCulture tries the full culture, then its language
            // part, then the first text held, so a culture such as "fr" still yields "&pound;" for
            // GBP.
            CoreServiceClient.Currencies.Add(new CurrencyRefDataDataContract { Code = "EUR", HtmlCode = new MultiLanguageText { { "en", "&euro;" } } });
            CoreServiceClient.Currencies.Add(new CurrencyRefDataDataContract { Code = "GBP", HtmlCode = new MultiLanguageText { { "en", "&pound;" } } });
            // The keys are reference data names, and the categories entry joins its name with the
            // norm. A name not added here stays missing, because AddInternal gives null and the
            // base cache stores no null.
            var versions = ReferenceDataCurrentVersionNormCache.Instance;
            versions.Add("LocationRefData", new ReferenceDataVersionDataContract { Norm = "ISO3166", Version = "1" });
            versions.Add("IndustrialClassificationRefData", new ReferenceDataVersionDataContract { Norm = "NACE", Version = "2" });
            versions.Add("CategoryRefDataUNSPSC", new ReferenceDataVersionDataContract { Norm = "UNSPSC", Version = "1" });
            // The indexer adds or replaces the entry. GetCurrentCategorizationCatalog leaves
            // QueryResult null for a meta model name that is not in this dictionary.
            CategoriesServiceClient.CurrentCatalogVersions["UNSPSC"] = 1;
            // The "UNSPSC" here matches the catalog key above. MultiLanguageText.CurrentValue
            // reads this transaction's language and would throw a NullReferenceException if
            // CurrentContext were left null.
            BusinessTransaction.CurrentContext = new BusinessTransaction("en", "UNSPSC");

            Console.WriteLine("HTML code of GBP: " + new ReferenceDataService().GetCurrencyHtmlCode("GBP", "en"));

            var location = LocationRefDataCache.Instance.Get("PT-11-06");
            Console.Write("Location PT-11-06: " + location.Description);
            // Climbs ParentLocation until it is null, so a location D with parent P and
            // grandparent G prints "D < P < G" on one line.
            for (var parent = location.ParentLocation; parent != null; parent = parent.ParentLocation)
            {
                Console.Write(" < " + parent.Description);
            }
            Console.WriteLine();

            var found = CategoryRefDataCache.Instance.SearchTreeNodesCurrentCatalogVersion("pens");
            Console.WriteLine("Categories found for 'pens': " + string.Join(" > ", found.Select(o => o.Code + " " + o.Description)));

            // Single throws InvalidOperationException when there is no mapping or more than one.
            var mapping = CategoryMappingCache.Instance.Get("44121701", "UNSPSC").Single();
            Console.WriteLine("UNSPSC 44121701 maps to: {0} {1} version {2}", mapping.ToNorm, mapping.ToCode, mapping.ToVersion);

            var classification = IndustrialClassificationRefDataCache.Instance.Get("C10");
            Console.WriteLine("NACE C10: {0} (division {1}, parent {2})", classification.Description, classification.DivisionCode, classification.ParentCode);
        }
    }
}
