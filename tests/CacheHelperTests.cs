/*
 * Tests the fallback rules of CacheHelper: which context GetTransactionContext returns, and which
 * XmlDocument each GetXmlDocForLanguage overload picks. The dictionary is keyed either by language
 * or by norm, version and language joined with underscores. Each test sets the static UserContext
 * and BusinessTransaction it needs, and Dispose clears both afterwards so no test sees another
 * test's context.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AlneDex.ReferenceData.Entities.Client.Helpers;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Xunit;

// The caches are process-wide singletons over static stores.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlneDex.ReferenceData.Entities.Client.Tests
{
    public class CacheHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it once that test ends.
        /// </summary>
        public void Dispose()
        {
            UserContext.CurrentUserContext = null;
            BusinessTransaction.CurrentContext = null;
        }

        [Fact]
        public void TransactionContextIsTheUserContextThenTheBusinessTransactionElseRefused()
        {
            UserContext.CurrentUserContext = null;
            BusinessTransaction.CurrentContext = null;
            // With neither context set, the call is expected to throw ArgumentException.
            Assert.Throws<ArgumentException>(() => CacheHelper.GetTransactionContext());

            var transaction = new BusinessTransaction("de", "UNSPSC");
            BusinessTransaction.CurrentContext = transaction;
            Assert.Same(transaction, CacheHelper.GetTransactionContext());

            var user = new UserContext("fr");
            UserContext.CurrentUserContext = user;
            // Once a user context exists, it wins over the business transaction that is still set.
            Assert.Same(user, CacheHelper.GetTransactionContext());
        }

        /// <summary>
        /// The documents are empty and the tests compare references with Assert.Same, so each key
        /// only marks which entry came back. A repeated key would make Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, XmlDocument> Docs(params string[] keys)
        {
            var docs = new Dictionary<string, XmlDocument>();
            foreach (var key in keys)
            {
                docs.Add(key, new XmlDocument());
            }
            return docs;
        }

        [Fact]
        public void ContextLanguageTakesTheFullCodeThenItsPartsThenEnglishThenAny()
        {
            // Removing each expected key in turn shows the order for "fr-CH": the full code, then
            // "fr", then "ch", then "en", then whichever key remains.
            var docs = Docs("x", "en", "ch", "fr", "fr-CH");
            BusinessTransaction.CurrentContext = new BusinessTransaction("fr-CH", null);
            Assert.Same(docs["fr-CH"], CacheHelper.GetXmlDocForLanguage(docs));
            docs.Remove("fr-CH");
            Assert.Same(docs["fr"], CacheHelper.GetXmlDocForLanguage(docs));
            docs.Remove("fr");
            Assert.Same(docs["ch"], CacheHelper.GetXmlDocForLanguage(docs));
            docs.Remove("ch");
            Assert.Same(docs["en"], CacheHelper.GetXmlDocForLanguage(docs));
            docs.Remove("en");
            Assert.Same(docs["x"], CacheHelper.GetXmlDocForLanguage(docs));
        }

        [Fact]
        public void ContextLanguageWithNormAndVersionLowercasesOnlyTheParts()
        {
            // "DE-at" reaches "N_2_de", so the language part is lowered while the norm "N" keeps
            // its case.
            var docs = Docs("N_2_de", "N_1_en", "N_2_en");
            BusinessTransaction.CurrentContext = new BusinessTransaction("DE-at", null);
            Assert.Same(docs["N_2_de"], CacheHelper.GetXmlDocForLanguage(docs, "N", "2"));
            BusinessTransaction.CurrentContext = new BusinessTransaction("it", null);
            Assert.Same(docs["N_2_en"], CacheHelper.GetXmlDocForLanguage(docs, "N", "2"));
            // For version "3", neither "N_3_it" nor "N_3_en" exists, and the first key added,
            // "N_2_de", is expected.
            Assert.Same(docs["N_2_de"], CacheHelper.GetXmlDocForLanguage(docs, "N", "3"));
        }

        [Fact]
        public void GivenLanguageTriesOnlyTheFirstPartInItsOwnCase()
        {
            // "EN-us" reaches "EN", not "en", so the first part keeps its own case. "PT-br" and
            // null find no part and fall back to "en", never to "de".
            var docs = Docs("de", "EN", "en");
            Assert.Same(docs["EN"], CacheHelper.GetXmlDocForLanguage(docs, "EN-us"));
            Assert.Same(docs["en"], CacheHelper.GetXmlDocForLanguage(docs, "PT-br"));
            Assert.Same(docs["en"], CacheHelper.GetXmlDocForLanguage(docs, (string)null));
        }

        [Fact]
        public void GivenLanguageWithNormAndVersionFallsBackToEnglishWhenEmpty()
        {
            var docs = Docs("N_1_pt", "N_1_en", "N_1_pt-BR");
            // "PT-pt" is expected to reach "N_1_pt", so this overload matches the part in lower
            // case. An empty language falls back to "N_1_en".
            Assert.Same(docs["N_1_pt-BR"], CacheHelper.GetXmlDocForLanguage(docs, "N", "1", "pt-BR"));
            Assert.Same(docs["N_1_pt"], CacheHelper.GetXmlDocForLanguage(docs, "N", "1", "PT-pt"));
            Assert.Same(docs["N_1_en"], CacheHelper.GetXmlDocForLanguage(docs, "N", "1", ""));
        }
    }
}
