/*
 * Serves category reference data for one norm from XML files on disk, with one document per
 * catalog version and language, rather than filling the base cache entry by entry. WarmUp runs
 * from the constructor and again on ClearCache. It loads every matching file into a dictionary
 * keyed by norm, version and language. Each lookup then picks one document through CacheHelper and
 * runs an XPath query on it. Codes from callers are quoted by ToXPathLiteral before they go into a
 * query, and CreateInstanceFromXmlNode turns each matched Category element into a CategoryRefData
 * stamped with the requested version and this norm.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using AlneDex.CommonBusiness.Services.Contracts.Categories;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts;

#endregion

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class ChildCategoryRefDataCache : Cache<string, CategoryRefData>
    {
        /// <summary>
        /// Hides the base constant; it also names the subfolder under the configured cache folder
        /// that WarmUp reads.
        /// </summary>
        internal new const string ReferenceDataName = "CategoryRefData";
        /// <summary>
        /// Guards the warm-up and the swap of internalCache; ClearCache holds it while calling
        /// WarmUp, which takes it again, and that works because C# locks are re-entrant for the
        /// same thread.
        /// </summary>
        private readonly object lockObject = new object();
        public string defaultVersion = "1";
        /// <summary>
        /// Maps "{Norm}_{version}_{language}" to a parsed document; WarmUp replaces the whole
        /// dictionary and never edits it in place.
        /// </summary>
        private Dictionary<string, XmlDocument> internalCache = new Dictionary<string, XmlDocument>();
        /// <summary>
        /// Set only after a full load; checked both outside and inside the lock so that concurrent
        /// callers load the files once.
        /// </summary>
        private bool warmupDone;

        public ChildCategoryRefDataCache(string norm)
        {
            Norm = norm;
            WarmUp();
        }

        public string Norm { get; private set; }

        /// <summary>
        /// Entries live in the XML documents, not in the base dictionary, so there is no flat set
        /// to hand out.
        /// </summary>
        public override ConcurrentDictionary<string, CategoryRefData> GetAll()
        {
            throw new NotSupportedException("It is not possible to return all nodes at once!");
        }

        /// <summary>
        /// Single items cannot be added on demand; every category must come from a loaded file.
        /// </summary>
        protected override CategoryRefData AddInternal(string key)
        {
            throw new NotSupportedException("All items must be in xml document");
        }

        public override void ClearCache()
        {
            // Clears the base cache, then forces a reload by resetting warmupDone; the new
            // document set replaces internalCache only when loading completes.
            lock (lockObject)
            {
                base.ClearCache();
                warmupDone = false;
                WarmUp();
            }
        }

        /// <summary>
        /// A plain code is looked up in the document for catalogVersion. When a composed key
        /// carries a version part, that part wins over the parameter. Its norm part is parsed but
        /// not used, because this instance always reads its own Norm. Returns null when there is no
        /// document or no element with that Code.
        /// </summary>
        public CategoryRefData Get(string key, string catalogVersion)
        {
            var code = key;
            string parsedKeyCatVersion;
            string parsedKeyNorm;
            if (CacheKeyHelper.IsComposedKey(key))
            {
                CacheKeyHelper.GetKeyPart(key, out code, out parsedKeyCatVersion, out parsedKeyNorm);
                if (!string.IsNullOrEmpty(parsedKeyCatVersion))
                {
                    catalogVersion = parsedKeyCatVersion;
                }
            }
            var doc = GetXmlDocForVersionAndLanguage(catalogVersion);
            if (doc == null)
                return null;

            // Matches the first Category with this Code anywhere in the tree, regardless of
            // Visible, unlike the browsing methods below.
            var node = doc.SelectSingleNode("//Category[@Code=" + ToXPathLiteral(code) + "]");
            if (node != null)
            {
                return CreateInstanceFromXmlNode(node, catalogVersion);
            }

            return null;
        }

        /// <summary>
        /// XPath 1.0 has no escape character, so the delimiter is chosen to avoid the quotes inside
        /// the value. Example: it's"x holds both kinds, so it becomes concat('it', "'", 's"x'). A
        /// null value becomes ''.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
                value = string.Empty;
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        private XmlDocument GetXmlDocForVersionAndLanguage(string version)
        {
            // Calls the CacheHelper overload without a language code; the methods further down
            // pass one explicitly.
            return CacheHelper.GetXmlDocForLanguage(internalCache, Norm, version);
        }

        /// <summary>
        /// Looks up the document for the public defaultVersion field, which is "1" unless a caller
        /// changes it.
        /// </summary>
        private XmlDocument GetXmlDocForDefaultVersion()
        {
            return GetXmlDocForVersionAndLanguage(defaultVersion);
        }

        /// <summary>
        /// Returns null for nodes without attributes, such as text or comment nodes. Code, Desc,
        /// Not4Int and Not4MainCat must be present. Each flag is true for any value other than "0",
        /// so "1" and "true" both count. Visible is optional and keeps its default when missing.
        /// </summary>
        private CategoryRefData CreateInstanceFromXmlNode(XmlNode node, string catalogVersion)
        {
            if (node.Attributes != null && node.Attributes.Count > 0)
            {
                var obj = new CategoryRefData();
                obj.Code = node.Attributes.GetNamedItem("Code").InnerText;
                obj.Version = catalogVersion;
                obj.Norm = Norm;
                obj.Description = node.Attributes.GetNamedItem("Desc").InnerText;
                obj.NotSelectableForInterests = node.Attributes.GetNamedItem("Not4Int").InnerText == "0" ? false : true;
                obj.NotSelectableForMainCategory = node.Attributes.GetNamedItem("Not4MainCat").InnerText == "0" ? false : true;
                // Counts every child node, not only Category elements.
                obj.HasChilds = node.ChildNodes != null && node.ChildNodes.Count > 0 ? true : false;
                if (node.Attributes.GetNamedItem("Visible") != null)
                {
                    obj.VisibleNode = node.Attributes.GetNamedItem("Visible").InnerText == "0" ? false : true;
                }
                // Top-level categories sit directly under the Categories element, so they get no
                // parent fields.
                if (node.ParentNode != null && node.ParentNode.Name.Equals("Category"))
                {
                    obj.ParentCategoryCode = node.ParentNode.Attributes.GetNamedItem("Code").InnerText;
                    obj.ParentCategoryVersion = catalogVersion;
                    obj.ParentCategoryNorm = Norm;
                }
                return obj;
            }
            return null;
        }

        public override void WarmUp()
        {
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {
                        // The CacheFolder app setting is joined directly to ReferenceDataName with
                        // no separator added, so the setting has to end with one.
                        var directoryPath = string.Format("{0}{1}", ConfigurationManager.AppSettings["CacheFolder"], ReferenceDataName);
                        // For Norm N1 this matches names like N1_2_de.xml; splitting on '_' gives
                        // version "2", language "de" and the key N1_2_de.
                        var fileNameWildCard = string.Format("{0}_*_*.xml", Norm);
                        var filePaths = Directory.EnumerateFiles(directoryPath, fileNameWildCard);
                        // Loaded apart and then swapped in, so lookups meanwhile read the old set.
                        var loaded = new Dictionary<string, XmlDocument>();
                        foreach (var fileName in filePaths)
                        {
                            // Any failure while reading or parsing one file drops only that file;
                            // the others still load.
                            try
                            {
                                var dataVersionAndLanguage = Path.GetFileNameWithoutExtension(fileName);
                                var words = dataVersionAndLanguage.Split('_');
                                // Names with fewer than three parts are skipped; parts after the
                                // language are ignored.
                                if (words.Length >= 3)
                                {
                                    var dataVersion = words[1];
                                    var language = words[2];

                                    var doc = new XmlDocument();
                                    using (var reader = new XmlTextReader(fileName))
                                    {
                                        // Namespace processing is off, so the XPath queries match
                                        // element and attribute names by their literal text.
                                        reader.Namespaces = false;
                                        doc.Load(reader);
                                    }

                                    var catListNode = doc.SelectSingleNode("Categories");
                                    // A non-empty Lang attribute on the root Categories element
                                    // overrides the language taken from the file name.
                                    if (catListNode != null && catListNode.Attributes["Lang"] != null)
                                    {
                                        var langInDoc = catListNode.Attributes["Lang"].Value;
                                        if (!string.IsNullOrEmpty(langInDoc))
                                        {
                                            language = langInDoc;
                                        }
                                    }

                                    var key = string.Format("{0}_{1}_{2}", Norm, dataVersion, language);
                                    // When two files map to the same key, the first one enumerated
                                    // is kept.
                                    if (!loaded.ContainsKey(key))
                                    {
                                        loaded.Add(key, doc);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Assigned only after the loop and before the flag is set, so a reader
                        // sees either the old set or the complete new one.
                        internalCache = loaded;
                        warmupDone = true;
                    }
                }
            }
        }

        /// <summary>
        /// Desc is matched case-insensitively for ASCII letters only, because translate maps just A
        /// to Z. searchText is lowercased with ToLower, so a Code match succeeds only where the
        /// Code itself holds those lowercase characters. The or sits inside one predicate, so the
        /// Visible and rule filters apply to both matches. searchText must not be null.
        /// </summary>
        private static XmlNodeList GetNodeList(string searchText, CategorizationRulesDataContract categorizationRule,
            XmlDocument xml)
        {
            switch (categorizationRule)
            {
                case CategorizationRulesDataContract.Interests:
                    return
                        xml.SelectNodes(
                            "//Category[@Visible='1'][@Not4Int='0'][contains(translate(@Desc, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')," +
                            ToXPathLiteral(searchText.ToLower()) + ") or contains(@Code," + ToXPathLiteral(searchText.ToLower()) + ")]");
                case CategorizationRulesDataContract.MainCategory:
                    return
                        xml.SelectNodes(
                            "//Category[@Visible='1'][@Not4MainCat='0'][contains(translate(@Desc, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')," +
                            ToXPathLiteral(searchText.ToLower()) + ") or contains(@Code," + ToXPathLiteral(searchText.ToLower()) + ")]");
                // None and any other value filter on Visible only.
                case CategorizationRulesDataContract.None:
                default:
                    return
                        xml.SelectNodes(
                            "//Category[@Visible='1'][contains(translate(@Desc, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')," +
                            ToXPathLiteral(searchText.ToLower()) + ") or contains(@Code," + ToXPathLiteral(searchText.ToLower()) + ")]");
            }
        }

        // BY NAME
        public List<CategoryRefData> SearchTreeNodes(string searchText, CategorizationRulesDataContract categorizationRule, string catalogVersion)
        {
            // Builds a flat path list. Each match is inserted at the front, then its visible
            // ancestors are looked up by code and inserted in front of it. Example: a match C
            // under B under A gives [C], then [B, C], then [A, B, C]. Later matches land ahead of
            // earlier ones, and a shared ancestor appears once per match.
            var doc = GetXmlDocForVersionAndLanguage(catalogVersion);
            if (doc == null)
                return new List<CategoryRefData>();

            var nodeList = GetNodeList(searchText, categorizationRule, doc);
            var categoryList = new List<CategoryRefData>();

            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    var selectedNode = node;
                    var obj = CreateInstanceFromXmlNode(selectedNode, catalogVersion);

                    categoryList.Insert(0, obj);
                    while (selectedNode.ParentNode != null && selectedNode.ParentNode.Name.Equals("Category"))
                    {
                        // Resolves the parent by code rather than by ParentNode, so the walk stops
                        // at a hidden parent, and it takes the first element in document order
                        // with that code.
                        selectedNode = doc.SelectSingleNode(
                            "//Category[@Visible='1'][@Code=" + ToXPathLiteral(obj.ParentCategoryCode) + "]");
                        if (selectedNode == null)
                            break;
                        obj = CreateInstanceFromXmlNode(selectedNode, catalogVersion);
                        categoryList.Insert(0, obj);
                    }
                }
            }
            return categoryList;
        }

        public IEnumerable<CategoryRefData> GetRoots(string catalogVersion)
        {
            var doc = GetXmlDocForVersionAndLanguage(catalogVersion);
            if (doc == null)
                return new List<CategoryRefData>();

            // Only visible Category elements directly under a Categories element count as roots.
            var rootNodes = doc.SelectNodes("//Categories/Category[@Visible='1']");
            var categoryList = new List<CategoryRefData>();

            if (rootNodes != null && rootNodes.Count > 0)
            {
                foreach (XmlNode rootNode in rootNodes)
                {
                    categoryList.Add(CreateInstanceFromXmlNode(rootNode, catalogVersion));
                }
            }

            return categoryList;
        }

        public IEnumerable<CategoryRefData> GetChildrenByParentCategory(string categoryCode, string catalogVersion)
        {
            var doc = GetXmlDocForVersionAndLanguage(catalogVersion);
            if (doc == null)
                return new List<CategoryRefData>();

            // The parent must be visible; its children are added with no Visible filter.
            var parentNode = doc.SelectSingleNode("//Category[@Visible='1'][@Code=" + ToXPathLiteral(categoryCode) + "]");
            var categoryList = new List<CategoryRefData>();

            if (parentNode != null && parentNode.ChildNodes!=null)
            {
                foreach (XmlNode rootNode in parentNode.ChildNodes)
                {
                    categoryList.Add(CreateInstanceFromXmlNode(rootNode, catalogVersion));
                }
            }

            return categoryList;
        }

        #region Direct SubActivity Access

        public IEnumerable<CategoryRefData> GetAllThirdAndForthLevelNodes(string languageCode, string catalogVersion)
        {
            // Picks the document by version and an explicit language code.
            var doc = CacheHelper.GetXmlDocForLanguage(internalCache, Norm, catalogVersion, languageCode);
            if (doc == null)
                return new List<CategoryRefData>();

            // count(ancestor::node()) includes the document root and the Categories element, so a
            // top-level category has 2 ancestors and a third-level one has 4. The filter >3
            // therefore returns visible categories at level three and at every deeper level.
            var levelNodes = doc.SelectNodes("//Category[@Visible='1'][count(ancestor::node())>3]");
            var categoryList = new List<CategoryRefData>();

            if (levelNodes != null)
            {
                foreach (XmlNode levelNode in levelNodes)
                {
                    categoryList.Add(CreateInstanceFromXmlNode(levelNode, catalogVersion));
                }
            }

            return categoryList;
        }

        public CategoryRefData SearchThirdAndForthLevelByCode(string categoryCode, string languageCode, string catalogVersion)
        {
            var doc = CacheHelper.GetXmlDocForLanguage(internalCache, Norm, catalogVersion, languageCode);
            if (doc == null)
                return null;

            // Same depth rule as above; when the code appears several times, the first in document
            // order is used.
            var levelNodes = doc.SelectNodes("//Category[@Visible='1'][@Code=" + ToXPathLiteral(categoryCode) + "][count(ancestor::node())>3]");
            if (levelNodes == null || levelNodes.Count == 0)
                return null;

            return CreateInstanceFromXmlNode(levelNodes[0], catalogVersion);
        }

        #endregion

        #region ShoppingCart

        /// <summary>
        /// Appends a predicate that drops nodes whose flag is '1' or 'true'. In XPath 1.0, !=
        /// against a missing attribute is false, so nodes lacking the flag are dropped too. Unlike
        /// the search queries, Visible is not checked.
        /// </summary>
        private string ApplyCategorizationRulesToXPath(string xPath, CategorizationRulesDataContract selectionRule)
        {
            string retVal;
            if (selectionRule == CategorizationRulesDataContract.PriceList)
            {
                retVal = xPath + "[@Not4PriceList != '1' and @Not4PriceList != 'true']";
            }
            else if (selectionRule == CategorizationRulesDataContract.MainCategory)
            {
                retVal = xPath + "[@Not4MainCat != '1' and @Not4MainCat != 'true']";
            }
            else if (selectionRule == CategorizationRulesDataContract.Interests)
            {
                retVal = xPath + "[@Not4Int != '1' and @Not4Int != 'true']";
            }
            else
            {
                retVal = xPath;
            }
            return retVal;
        }

        private string GetNodeSelectionXPath(string code, CategorizationRulesDataContract selectionRule)
        {
            // The code is quoted through ToXPathLiteral before the rule predicate is appended.
            var xPath = "//Category[@Code=" + ToXPathLiteral(code) + "]";
            xPath = ApplyCategorizationRulesToXPath(xPath, selectionRule);

            return xPath;
        }

        private string GetNodesSelectionXPath(CategorizationRulesDataContract selectionRule)
        {
            var xPath = "//Category";
            xPath = ApplyCategorizationRulesToXPath(xPath, selectionRule);

            return xPath;
        }

        public CategoryRefData GetCategoryNodeByCode(string code, CategorizationRulesDataContract selectionRule,
            string languageCode, string catalogVersion)
        {
            // Builds the query first, then resolves the language-specific document; returns null
            // when there is no document or no node matches.
            var xPath = GetNodeSelectionXPath(code, selectionRule);
            CategoryRefData refData = null;
            var doc = CacheHelper.GetXmlDocForLanguage(internalCache, Norm, catalogVersion, languageCode);
            if (doc == null)
                return null;

            var node = doc.SelectSingleNode(xPath);
            if (node != null)
            {
                refData = CreateInstanceFromXmlNode(node, catalogVersion);
            }
            return refData;
        }

        public IEnumerable<CategoryRefData> GetCategoryNodesList(CategorizationRulesDataContract selectionRule,
            string languageCode, string catalogVersion)
        {
            var xPath = GetNodesSelectionXPath(selectionRule);
            // Stays null until at least one node matches, so an empty result still comes back as a
            // new empty list.
            List<CategoryRefData> refData = null;
            var doc = CacheHelper.GetXmlDocForLanguage(internalCache, Norm, catalogVersion, languageCode);
            if (doc == null)
                return new List<CategoryRefData>();

            var nodes = doc.SelectNodes(xPath);
            if (nodes != null && nodes.Count > 0)
            {
                refData = new List<CategoryRefData>();
                foreach (XmlNode node in nodes)
                {
                    var itemData = CreateInstanceFromXmlNode(node, catalogVersion);

                    refData.Add(itemData);
                }
            }

            return refData ?? new List<CategoryRefData>();
        }

        public Dictionary<string, CategoryRefData> GetCategoryNodes(CategorizationRulesDataContract selectionRule,
            string languageCode, string catalogVersion)
        {
            var xPath = GetNodesSelectionXPath(selectionRule);
            Dictionary<string, CategoryRefData> refData = null;
            var doc = CacheHelper.GetXmlDocForLanguage(internalCache, Norm, catalogVersion, languageCode);
            if (doc == null)
                return new Dictionary<string, CategoryRefData>();

            var nodes = doc.SelectNodes(xPath);
            if (nodes != null && nodes.Count > 0)
            {
                refData = new Dictionary<string, CategoryRefData>();
                foreach (XmlNode node in nodes)
                {
                    var itemData = CreateInstanceFromXmlNode(node, catalogVersion);

                    // Dictionary.Add throws ArgumentException on a repeated key, so Code must be
                    // unique among the matched nodes.
                    refData.Add(itemData.Code, itemData);
                }
            }

            return refData ?? new Dictionary<string, CategoryRefData>();
        }

        #endregion
    }
}
