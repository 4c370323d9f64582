/*
 * Serves location reference data, meaning countries and their nested subdivisions, from XML files
 * and answers every lookup with an XPath query over the cached documents. The singleton's
 * constructor runs WarmUp, which reads each file in the configured cache folder into a dictionary
 * keyed by the root's Norm, Version and Lang. Lookups pick a document through
 * CacheHelper.GetXmlDocForLanguage, using a norm and version taken either from a composed key or
 * from ReferenceDataCurrentVersionNormCache. A matched Location element becomes a LocationRefData
 * through CreateInstanceFromXmlNode, which also builds its chain of parents. Nothing is fetched or
 * listed item by item, so AddInternal and GetAll refuse.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Configuration;
using System.Collections.Generic;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Services;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    /// <summary>
    /// The nesting of XML elements is the hierarchy: a Location directly under the root Locations
    /// element has Level 1 and is treated as a country, and deeper Location elements are its
    /// subdivisions.
    /// </summary>
    public class LocationRefDataCache : Cache<string, LocationRefData>
    {
        internal const string ReferenceDataName = "LocationRefData";

        private static LocationRefDataCache _instance;
        /// <summary>
        /// Created lazily with double-checked locking on lockObject; the constructor calls WarmUp,
        /// which locks the same object, and this works because a C# lock can be re-entered by the
        /// thread that already holds it.
        /// </summary>
        public static LocationRefDataCache Instance
        {
            get
            {
                if (_instance == null)
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new LocationRefDataCache();
                        }
                    }
                return _instance;
            }
        }

        /// <summary>
        /// Parsed documents keyed "{Norm}_{Version}_{Lang}" from each file's root attributes, so a
        /// root with Norm="A", Version="2" and Lang="en" is stored under "A_2_en"; WarmUp replaces
        /// the whole dictionary instead of editing it.
        /// </summary>
        private Dictionary<string, XmlDocument> internalCache = new Dictionary<string, XmlDocument>();

        private LocationRefDataCache()
        {
            WarmUp();
        }

        protected override LocationRefData AddInternal(string key)
        {
            // Every location has to come from a loaded XML document, so fetching a single item on
            // demand is refused.
            throw new NotSupportedException("All items must be in xml document");
        }

        /// <summary>
        /// Not supported!
        /// </summary>
        public override System.Collections.Concurrent.ConcurrentDictionary<string, LocationRefData> GetAll()
        {
            throw new NotSupportedException("It is not possible to return all nodes at once!");
        }

        private static object lockObject = new object();
        /// <summary>
        /// Static flag that is set only after all files have loaded, so an exception during loading
        /// leaves it false and the next Get or GetFromLanguage tries the load again.
        /// </summary>
        private static bool warmupDone = false;
        public override void WarmUp()
        {
            // Checked once without the lock and again inside it, so concurrent first callers load
            // the folder only once.
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {
                        // The path is the CacheFolder app setting with the data name appended
                        // directly, so a setting of "C:\cache\" gives "C:\cache\LocationRefData";
                        // no separator is inserted, so the setting must end with one.
                        var cacheDirectory = String.Format("{0}{1}", ConfigurationManager.AppSettings["CacheFolder"], ReferenceDataName);
                        // Loaded apart and then swapped in, so a failed load leaves no partial set
                        // behind and lookups meanwhile read the old one.
                        var loaded = new Dictionary<string, XmlDocument>();

                        // Every file in the folder is parsed as XML, whatever its extension; a
                        // file that is not well-formed, or whose root is not Locations with Norm,
                        // Version and Lang attributes, throws and stops the whole load.
                        foreach (var xmlFilePath in Directory.EnumerateFiles(cacheDirectory))
                        {
                            XmlDocument xml = new XmlDocument();
                            using (XmlTextReader reader = new XmlTextReader(xmlFilePath))
                            {
                                reader.Namespaces = false; // turn off namespaces
                                // With no resolver, the reader does not fetch external DTDs or
                                // entities that a file refers to.
                                reader.XmlResolver = null;
                                xml.Load(reader);
                            }
                            var key = string.Format("{0}_{1}_{2}",
                                xml.SelectSingleNode("Locations").Attributes["Norm"].Value,
                                xml.SelectSingleNode("Locations").Attributes["Version"].Value,
                                xml.SelectSingleNode("Locations").Attributes["Lang"].Value);
                            // Add throws on a repeated key, so two files with the same Norm,
                            // Version and Lang stop the load.
                            loaded.Add(key, xml);
                        }
                        internalCache = loaded;
                        warmupDone = true;
                    }
                }
            }
        }

        public override void ClearCache()
        {
            // The lock is held across the reset and the reload so that no other WarmUp runs in
            // between; WarmUp re-enters the same lock on this thread, and the reload replaces the
            // XML documents.
            lock (lockObject)
            {
                base.ClearCache();
                warmupDone = false;
                WarmUp();
            }
        }

        public override LocationRefData Get(string key)
        {
            if (!warmupDone)
            {
                WarmUp();
            }
            var locationCode = key;
            var version = string.Empty;
            var norm = string.Empty;
            // A composed key is split into code, version and norm; a plain code uses the version
            // and norm currently in force for LocationRefData.
            if (key.IsComposedKey())
            {
                key.GetKeyPart(out locationCode, out version, out norm);
            }
            else
            {
                var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
                version = refDataVersion.Version;
                norm = refDataVersion.Norm;
            }

            // No language is passed here; GetFromLanguage follows the same steps and differs only
            // by passing languageCode.
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, norm, version);

            // ToXPathLiteral quotes the code so that a quote inside it cannot end the literal
            // early; the first Location with that Code at any depth matches, case-sensitively, and
            // no match returns null.
            var node = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(locationCode) + "]");
            if (node != null)
            {
                return CreateInstanceFromXmlNode(xml, node);
            }
            return null;
        }

        /// <summary>
        /// Returns RD according to specified locale language code instead of ContextSetting language code.
        /// </summary>
        public LocationRefData GetFromLanguage(string key, string languageCode)
        {
            // Same steps as Get(string), except that languageCode is handed to
            // CacheHelper.GetXmlDocForLanguage when the document is chosen.
            if (!warmupDone)
            {
                WarmUp();
            }
            var locationCode = key;
            var version = string.Empty;
            var norm = string.Empty;
            if (key.IsComposedKey())
            {
                key.GetKeyPart(out locationCode, out version, out norm);
            }
            else
            {
                var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
                version = refDataVersion.Version;
                norm = refDataVersion.Norm;
            }

            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, norm, version, languageCode);

            var node = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(locationCode) + "]");
            if (node != null)
            {
                return CreateInstanceFromXmlNode(xml, node);
            }
            return null;
        }

        public LocationRefData Get(string code, string version, string norm)
        {
            // Builds a key with CacheKeyHelper and sends it through Get(string), so it follows the
            // same lookup path as any other key.
            var key = CacheKeyHelper.GetKey(code, version, norm);

            return Get(key);
        }

        /// <summary>
        /// Needs Code, Desc and Level on the node and Version and Norm on the document's root
        /// element, and Level must parse as an integer; a node without attributes, such as a
        /// comment or text node, returns null.
        /// </summary>
        private LocationRefData CreateInstanceFromXmlNode(XmlDocument xml, XmlNode node)
        {
            if (node.Attributes != null && node.Attributes.Count > 0)
            {
                var data = new LocationRefData();

                data.Code = node.Attributes.GetNamedItem("Code").InnerText;
                data.Version = xml.DocumentElement.Attributes.GetNamedItem("Version").InnerText;
                data.Norm = xml.DocumentElement.Attributes.GetNamedItem("Norm").InnerText;
                data.Description = node.Attributes.GetNamedItem("Desc").InnerText;
                data.Level = int.Parse(node.Attributes.GetNamedItem("Level").InnerText);

                // CallingCode is optional; a missing or empty attribute leaves the property unset.
                if (node.Attributes.GetNamedItem("CallingCode") != null &&
                    !String.IsNullOrEmpty(node.Attributes.GetNamedItem("CallingCode").Value))
                {
                    data.CallingCode = node.Attributes.GetNamedItem("CallingCode").InnerText;
                }

                // Recursion gives the result its whole ancestry: a Level 3 node builds its Level 2
                // parent, that builds the Level 1 country, and the chain stops there because the
                // country's parent is the root Locations element. Parents share the child's
                // version and norm because they come from the same document.
                if (node.ParentNode != null && node.ParentNode.Name.Equals("Location"))
                {
                    data.ParentLocationCode = node.ParentNode.Attributes.GetNamedItem("Code").InnerText;
                    data.ParentLocationVersion = data.Version;
                    data.ParentLocationNorm = data.Norm;
                    data.ParentLocation = CreateInstanceFromXmlNode(xml, node.ParentNode);
                }

                return data;
            }
            return null;
        }

        public IEnumerable<LocationRefData> GetCountries()
        {
            var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, refDataVersion.Norm, refDataVersion.Version);
            // Countries are the Level 1 Location children of a Locations element, always taken
            // from the current version and norm; the list is empty when there are none.
            var nodeList = xml.SelectNodes("//Locations/Location[@Level='1']");
            var locList = new List<LocationRefData>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    locList.Add(CreateInstanceFromXmlNode(xml, node));
                }
            }
            return locList;
        }

        /// <summary>
        /// Returns the direct children of the country whose code is countryCode.
        /// </summary>
        public IEnumerable<LocationRefData> GetByCountry(string countryCode)
        {
            var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, refDataVersion.Norm, refDataVersion.Version);
            // Both predicates must hold, so a code that exists only below Level 1 gives an empty
            // list; unlike GetByCountryCode, the code comparison here is case-sensitive.
            var nodeList = xml.SelectNodes("//Locations/Location[@Level='1'][@Code=" + ToXPathLiteral(countryCode) + "]");
            var locList = new List<LocationRefData>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode child in nodeList)
                {
                    // Only the country's direct child nodes are converted, not deeper descendants;
                    // GetAllLocationsByCountryCode returns the whole subtree.
                    if (child.ChildNodes != null && child.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode node in child.ChildNodes)
                        {
                            locList.Add(CreateInstanceFromXmlNode(xml, node));
                        }
                    }
                }
            }
            return locList;
        }

        /// <summary>
        /// Returns country level node LocationRefData
        /// </summary>
        public LocationRefData GetByCountryCode(string countryCode)
        {
            if (countryCode == null)
                return null;
            // Null or blank input returns null; otherwise the code is trimmed and upper-cased, so
            // " de " becomes "DE", and because the query also upper-cases the stored Code, "de"
            // and "DE" both match.
            var code = countryCode.Trim().ToUpper();
            if (code.Length == 0)
                return null;

            var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, refDataVersion.Norm, refDataVersion.Version);

            // translate code to uppercase because LocationRefType.Code xsd pattern wrongly validates it as 2 chars (a-z)...
            var node = xml.SelectSingleNode(string.Format("//Locations/Location[translate(@Code, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')={0} and @Level='1']", ToXPathLiteral(code)));
            if (node != null)
            {
                return CreateInstanceFromXmlNode(xml, node);
            }
            return null;
        }

        /// <summary>
        /// Returns listaof all LocationRefData under country level node
        /// </summary>
        public IEnumerable<LocationRefData> GetAllLocationsByCountryCode(string countryCode)
        {
            // Trimmed and upper-cased as in GetByCountryCode, so the country is found whatever its
            // case; when no country matches, the list comes back empty.
            var code = countryCode.Trim().ToUpper();

            var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, refDataVersion.Norm, refDataVersion.Version);

            // translate code to uppercase because LocationRefType.Code xsd pattern wrongly validates it as 2 chars (a-z)...
            var node = xml.SelectSingleNode(string.Format("//Locations/Location[translate(@Code, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')={0} and @Level='1']", ToXPathLiteral(code)));
            var locList = new List<LocationRefData>();
            if (node == null)
                return locList;
            // The union picks every Location descendant of the country at any depth, in document
            // order, so a region R is followed by its city C and then by the next region; the
            // country itself is left out.
            var nodeList = node.SelectNodes("Location | Location//Location");
            foreach (XmlNode child in nodeList)
            {
                locList.Add(CreateInstanceFromXmlNode(xml, child));
            }
            return locList;
        }

        /// <summary>
        /// Returns subordinate units of specific LocationRefData to which we are browsing.
        /// </summary>
        public IEnumerable<LocationRefData> GetChildrenByParentLocation(string parentCode)
        {
            var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, refDataVersion.Norm, refDataVersion.Version);

            // Takes the first Location with parentCode at any depth and converts each of its
            // direct child nodes; an unknown code gives an empty list.
            var parentNode = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(parentCode) + "]");
            var list = new List<LocationRefData>();
            if (parentNode != null && parentNode.ChildNodes != null)
            {
                foreach (XmlNode node in parentNode.ChildNodes)
                {
                    list.Add(CreateInstanceFromXmlNode(xml, node));
                }
            }
            return list;
        }

        /// <summary>
        /// Recursively returns subordinate units of specific LocationRefData to which we are browsing.
        /// </summary>
        public IEnumerable<LocationRefData> GetChildrenByParentLocationRecursively(string parentCode)
        {
            var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, refDataVersion.Norm, refDataVersion.Version);

            var parentNode = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(parentCode) + "]");
            var list = new List<LocationRefData>();
            if (parentNode != null && parentNode.ChildNodes != null)
            {
                list.AddRange(GetChildrenByParentLocationRecursively(xml, parentNode.ChildNodes));
            }
            return list;
        }

        /// <summary>
        /// Going down the xml doc recursively.
        /// </summary>
        private IEnumerable<LocationRefData> GetChildrenByParentLocationRecursively(XmlDocument xml, XmlNodeList nodes)
        {
            var list = new List<LocationRefData>();
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    list.Add(CreateInstanceFromXmlNode(xml, node));
                    if (node.ChildNodes != null)
                    {
                        list.AddRange(GetChildrenByParentLocationRecursively(xml, node.ChildNodes));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns superior unit to which we are browsing (parent)
        /// </summary>
        public LocationRefData GetParentLocation(string locationCode)
        {
            var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, refDataVersion.Norm, refDataVersion.Version);

            // Takes the first Location with this code at any depth.
            var childNode = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(locationCode) + "]");
            // A country returns null, since its parent is the root Locations element, not a Location.
            if (childNode != null && childNode.ParentNode != null && childNode.ParentNode.Name == "Location")
            {
                return CreateInstanceFromXmlNode(xml, childNode.ParentNode);
            }

            return null;
        }

        /// <summary>
        /// Recursively returns superior units to which we are browsing (parents)
        /// </summary>
        public IEnumerable<LocationRefData> GetParentLocationRecursively(string locationCode)
        {
            var refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, refDataVersion.Norm, refDataVersion.Version);

            var childNode = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(locationCode) + "]");
            var list = new List<LocationRefData>();
            // Starts at the node's parent and walks upward, nearest first, so a city under region
            // R in country K yields R, K; a country or an unknown code gives an empty list.
            if (childNode != null && childNode.ParentNode != null)
            {
                list.AddRange(GetParentLocationRecursively(xml, childNode.ParentNode));
            }
            return list;
        }

        /// <summary>
        /// Going up the xml doc recursively.
        /// </summary>
        private IEnumerable<LocationRefData> GetParentLocationRecursively(XmlDocument xml, XmlNode node)
        {
            var list = new List<LocationRefData>();
            // Stops at the first ancestor that is not a Location, which is the root Locations
            // element.
            if (node.Name == "Location")
            {
                list.Add(CreateInstanceFromXmlNode(xml, node));
                if (node.ParentNode != null)
                {
                    list.AddRange(GetParentLocationRecursively(xml, node.ParentNode));
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a quoted XPath string literal for the given value.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // Null becomes an empty literal. A value without apostrophes is wrapped in
            // apostrophes, and one with apostrophes but no double quotes is wrapped in double
            // quotes, so x'y gives "x'y". When both occur, the value is split at each apostrophe
            // and joined with concat, so a'b"c gives concat('a', "'", 'b"c').
            if (value == null)
                return "''";
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
    }
}
