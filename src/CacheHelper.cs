/*
 * Resolves the caller context for reference-data requests and picks one XmlDocument from a
 * language-keyed cache. All four GetXmlDocForLanguage overloads use the same fallback order: the
 * exact language code, then hyphen-separated segments of it, then English, then whichever entry
 * the dictionary enumerates first. Two overloads read the language from the current business
 * transaction and two take it as an argument. The norm and version overloads look up composite
 * keys of the form norm_version_language instead of bare codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public static class CacheHelper
    {
        public const int CHUNK_SIZE = 1000;
        /// <summary>
        /// Prefers the user context over the business transaction context, and throws
        /// ArgumentException when neither is set, so callers never receive null.
        /// </summary>
        public static IRequestCaller GetTransactionContext()
        {
            if (UserContext.CurrentUserContext != null)
                return UserContext.CurrentUserContext;
            if (BusinessTransaction.CurrentContext != null)
                return BusinessTransaction.CurrentContext;

            throw new ArgumentException("Context is Mandatory!!");
        }

        /// <summary>
        /// The language comes from the current business transaction. For "fr-CA" it tries "fr-CA",
        /// then "fr", then "ca" (segments are lowercased, the full code is not), then "en". The
        /// last step returns the first enumerated entry, and First() throws
        /// InvalidOperationException on an empty dictionary.
        /// </summary>
        public static XmlDocument GetXmlDocForLanguage(Dictionary<string, XmlDocument> internalCache)
        {
            if (BusinessTransaction.CurrentContext.GetLanguageCode() != null && internalCache.ContainsKey(BusinessTransaction.CurrentContext.GetLanguageCode()))
            {
                return internalCache[BusinessTransaction.CurrentContext.GetLanguageCode()];
            }
            if (BusinessTransaction.CurrentContext.GetLanguageCode() != null)
            {
                string[] parts = BusinessTransaction.CurrentContext.GetLanguageCode().Split('-');
                for (int i = 0; i < parts.Count(); i++)
                {
                    if (!string.IsNullOrWhiteSpace(parts[i]) && internalCache.ContainsKey(parts[i].ToLower()))
                    {

                        return internalCache[parts[i].ToLower()];
                    }
                }
            }


            if (internalCache.ContainsKey("en"))
            {

                return internalCache["en"];
            }

            return internalCache.Values.First();
        }

        /// <summary>
        /// Uses the same fallback as above, with every key prefixed by norm and version: for norm
        /// "X", version "2" and language "de-AT" it tries X_2_de-AT, X_2_de, X_2_at and X_2_en. The
        /// final fallback is not filtered by norm or version.
        /// </summary>
        public static XmlDocument GetXmlDocForLanguage(Dictionary<string, XmlDocument> internalCache, string norm, string version)
        {
            if (BusinessTransaction.CurrentContext.GetLanguageCode() != null)
            {
                string key = string.Format("{0}_{1}_{2}", norm, version, BusinessTransaction.CurrentContext.GetLanguageCode());
                if (internalCache.ContainsKey(key))
                {
                    return internalCache[key];
                }
                string[] parts = BusinessTransaction.CurrentContext.GetLanguageCode().Split('-');
                for (int i = 0; i < parts.Count(); i++)
                {
                    if (!string.IsNullOrWhiteSpace(parts[i]))
                    {
                        key = string.Format("{0}_{1}_{2}", norm, version, parts[i].ToLower());
                        if (internalCache.ContainsKey(key))
                        {
                            return internalCache[key];
                        }
                    }
                }
            }
            if (internalCache.ContainsKey(string.Format("{0}_{1}_{2}", norm, version, "en")))
            {
                return internalCache[string.Format("{0}_{1}_{2}", norm, version, "en")];
            }
            return internalCache.Values.First();
        }

        /// <summary>
        /// Unlike the other overloads, this one tries only the first segment, as written and not
        /// lowercased. For "pt-BR" it tries "pt-BR", then "pt", then "en", then the first
        /// enumerated entry.
        /// </summary>
        public static XmlDocument GetXmlDocForLanguage(Dictionary<string, XmlDocument> internalCache, string languageCode)
        {
            if (languageCode != null && internalCache.ContainsKey(languageCode))
            {
                return internalCache[languageCode];
            }
            if (languageCode != null)
            {
                if (internalCache.ContainsKey(languageCode.Split('-')[0]))
                {

                    return internalCache[languageCode.Split('-')[0]];
                }
            }

            if (internalCache.ContainsKey("en"))
            {
                return internalCache["en"];
            }

            return internalCache.Values.First();
        }


        /// <summary>
        /// Takes the language explicitly. Here an empty string is treated like null and goes
        /// straight to the norm_version_en key.
        /// </summary>
        public static XmlDocument GetXmlDocForLanguage(Dictionary<string, XmlDocument> internalCache, string norm, string version, string languageCode)
        {
            if (!string.IsNullOrEmpty(languageCode))
            {

                string key = string.Format("{0}_{1}_{2}", norm, version, languageCode);
                if (internalCache.ContainsKey(key))
                {
                    return internalCache[key];
                }
                string[] parts = languageCode.Split('-');
                for (int i = 0; i < parts.Count(); i++)
                {
                    if (!string.IsNullOrWhiteSpace(parts[i]))
                    {
                        key = string.Format("{0}_{1}_{2}", norm, version, parts[i].ToLower());
                        if (internalCache.ContainsKey(key))
                        {
                            return internalCache[key];
                        }
                    }
                }
            }
            if (internalCache.ContainsKey(string.Format("{0}_{1}_{2}", norm, version, "en")))
            {
                return internalCache[string.Format("{0}_{1}_{2}", norm, version, "en")];
            }
            return internalCache.Values.First();
        }



    }
}
