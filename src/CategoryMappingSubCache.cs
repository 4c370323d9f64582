/*
 * Loads one category-mapping XML file, chosen by source norm, source version and target norm, and
 * answers lookups by source code with XPath queries. The constructor reads the file once through
 * WarmUp, guarded by a per-instance flag and lock. Nothing is added afterwards, so AddInternal and
 * GetAll refuse. Each lookup turns the matching CategoryMapping element into one contract per
 * child element.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.ReferenceData.Services.Contracts.Core.Generated;
using AlneDex.Services.Community.Contracts.Categories;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class CategoryMappingSubCache : Cache<string, List<CategoryMappingDataContract>>
    {
        private bool warmupDone = false;
        private object lockObject = new object();
        /// <summary>
        /// Starts as an empty document, so when the file is missing lookups find nothing and return
        /// null.
        /// </summary>
        private XmlDocument internalCache = new XmlDocument();
        public string FromNorm { get; set; }
        public string FromVersion { get; set; }
        public string ToNorm { get; set; }
        public CategoryMappingSubCache(string fromNorm, string fromVersion) : this(fromNorm, fromVersion,"VORCAT")
        {

        }



        public CategoryMappingSubCache(string fromNorm, string fromVersion, string toNorm)
        {
            FromNorm = fromNorm;
            FromVersion = fromVersion;
            ToNorm = toNorm;
            
            WarmUp();
        }


        public override void WarmUp()
        {
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {

                        // The CacheFolder setting is joined without a separator, so it must end
                        // with one. Norm "A", version "1" and target "VORCAT" give
                        // FROM_A_1_TO_VORCAT.xml.
                        var folderName = string.Format("{0}{1}", ConfigurationManager.AppSettings["CacheFolder"], "CategoryMapping");
                        var fileName = string.Format("FROM_{0}_{1}_TO_{2}.xml", FromNorm, FromVersion, ToNorm);
                        string fullPath = Path.Combine(folderName, fileName);
                        if (File.Exists(fullPath))
                        {
                            var document = new XmlDocument();
                            using (var reader = new XmlTextReader(fullPath) { Namespaces = false, XmlResolver = null })
                            {
                                document.Load(reader);
                            }
                            internalCache = document;

                        }
                        // Set even when the file is absent, so later WarmUp calls do not recheck
                        // for it.
                        warmupDone = true;
                    }
                }
            }
        }

        public override List<CategoryMappingDataContract> Get(string fromCode)
        {
            if (internalCache != null)
            {
                var node = internalCache.SelectSingleNode(@"//CategoryMapping[@FromCode=" + ToXPathLiteral(fromCode) + "]");
                if (node != null)
                {
                    return CreateInstanceFromXmlNode(node);
                }
            }
            return null;
        }

        /// <summary>
        /// XPath 1.0 has no escape character, so the literal uses whichever quote the value lacks.
        /// With both quotes present it splits at apostrophes, e.g. a'b"c becomes concat('a', "'",
        /// 'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
                return "''";
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        private List<CategoryMappingDataContract> CreateInstanceFromXmlNode(XmlNode node)
        {

            var items = new List<CategoryMappingDataContract>();
            // An element with no attributes or no children yields an empty list rather than null.
            if (node.Attributes.Count > 0 && node.HasChildNodes)
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    // ToNorm comes from the parent element's attribute in the file, not from this
                    // sub-cache's ToNorm. ToVersion and ToCode come from each child.
                    items.Add(new CategoryMappingDataContract()
                    {
                        FromNorm = this.FromNorm,
                        FromVersion = FromVersion,
                        FromCode = node.Attributes.GetNamedItem("FromCode").InnerText,
                        ToNorm = node.ParentNode.Attributes["ToNorm"].InnerText,
                        ToVersion = n.Attributes.GetNamedItem("ToVersion").InnerText,
                        ToCode = n.Attributes.GetNamedItem("ToCode").InnerText,
                    });
                }

            }

            return items;
        }

        protected override List<CategoryMappingDataContract> AddInternal(string key)
        {
            throw new NotSupportedException("All items must be in xml document");
        }

        public override ConcurrentDictionary<string, List<CategoryMappingDataContract>> GetAll()
        {
            throw new NotSupportedException("It is not possible to return all nodes at once!");
        }
    }
}
