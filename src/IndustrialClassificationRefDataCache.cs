/*
 * Serves industrial classification entries from XML files in a configured folder, not from the
 * service. WarmUp reads every file in that folder and keys each document by the Norm, Version and
 * Lang attributes of its root. It then swaps the new set in and sets a static flag. Get works out
 * code, version and norm from a composed key or from the current version cache. It then picks a
 * document through CacheHelper, finds the IndClass element by code and builds the entity from its
 * attributes. The base store is not used for lookups, so AddInternal and GetAll throw.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Entities.Client.Helpers
{
    public class IndustrialClassificationRefDataCache : Cache<string, IndustrialClassificationRefData>
    {
        internal const string ReferenceDataName = "IndustrialClassificationRefData";

        private static object lockObject = new object();
        /// <summary>
        /// Static and set only after the whole folder has loaded. ClearCache resets it, and Get
        /// retries WarmUp while it is false.
        /// </summary>
        private static bool warmupDone = false;

        private static IndustrialClassificationRefDataCache _instance;

        /// <summary>
        /// Cache Instance. For cache to be accessed please use inly this property, do not create new cache object.
        /// </summary>
        public static IndustrialClassificationRefDataCache Instance
        {
            get
            {
                // Uses the same double-checked creation as the other caches. An exception from the
                // folder load in the constructor leaves _instance null, so the next access tries
                // again.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new IndustrialClassificationRefDataCache();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Kesh for internal work
        /// </summary>
        private Dictionary<string, XmlDocument> internalCache = new Dictionary<string, XmlDocument>();

        private IndustrialClassificationRefDataCache()
        {
            WarmUp();
        }

        /// <summary>
        /// Add single item to the cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override IndustrialClassificationRefData AddInternal(string key)
        {
            // Entries are never added one by one; every lookup is answered from the loaded XML
            // documents.
            throw new NotSupportedException("All items must be in xml document");
        }

        public override System.Collections.Concurrent.ConcurrentDictionary<string, IndustrialClassificationRefData> GetAll()
        {
            // Callers must ask for single entries through Get.
            throw new NotSupportedException("It is not possible to return all nodes at once!");
        }

        /// <summary>
        /// Cache warm up. Fills the cache with data.
        /// </summary>
        public override void WarmUp()
        {
            // The flag is checked before and after taking the lock, so concurrent callers load the
            // folder only once.
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {
                        // The setting and the name are joined with no separator, so CacheFolder
                        // must end with one; for example, "C:\Cache\" gives
                        // "C:\Cache\IndustrialClassificationRefData".
                        string directoryPath = string.Format("{0}{1}",
                            ConfigurationManager.AppSettings["CacheFolder"], ReferenceDataName);

                        // Loaded apart and then swapped in, so a failed load leaves no partial
                        // set behind and lookups meanwhile read the old one.
                        var loaded = new Dictionary<string, XmlDocument>();
                        // Every file in the folder, whatever its extension, is loaded as XML. A
                        // file that does not parse aborts the load with the flag still false.
                        foreach (string xmlFilePath in Directory.EnumerateFiles(directoryPath))
                        {
                            XmlDocument xml = new XmlDocument();
                            using (XmlTextReader reader = new XmlTextReader(xmlFilePath))
                            {
                                // With namespaces off, plain names such as
                                // "IndustrialClassifications" match in XPath. A null resolver
                                // means no external DTDs or entities are fetched.
                                reader.Namespaces = false;
                                reader.XmlResolver = null;
                                xml.Load(reader);
                            }

                            // For example, Norm "N1", Version "2" and Lang "en" give the key
                            // "N1_2_en". Two files with the same triple make Add throw, which
                            // aborts the whole load.
                            string key = string.Format("{0}_{1}_{2}",
                                xml.SelectSingleNode("IndustrialClassifications").Attributes["Norm"].Value,
                                xml.SelectSingleNode("IndustrialClassifications").Attributes["Version"].Value,
                                xml.SelectSingleNode("IndustrialClassifications").Attributes["Lang"].Value);

                            loaded.Add(key, xml);
                        }
                        // The set is swapped in before the flag is raised, so a reader that sees
                        // the flag as true also sees the full set.
                        internalCache = loaded;
                        warmupDone = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        public override void ClearCache()
        {
            // The lock is held across the reset and the reload, so no other WarmUp can run between
            // them. The nested lock in WarmUp is re-entered on the same thread.
            lock (lockObject)
            {
                base.ClearCache();
                warmupDone = false;
                WarmUp();
            }

        }

        /// <summary>
        /// Returns object from the cache.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override IndustrialClassificationRefData Get(string key)
        {
            // Reloads lazily if an earlier load failed or the cache was cleared.
            if (!warmupDone)
            {
                WarmUp();
            }

            string code = key;
            string version;
            string norm;
            // A composed key is split into its three parts. A plain code takes the version and
            // norm currently registered for this data name.
            if (CacheKeyHelper.IsComposedKey(key))
            {
                CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
            }
            else
            {
                ReferenceDataVersionDataContract versionInfo = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
                version = versionInfo.Version;
                norm = versionInfo.Norm;
            }

            // CacheHelper picks a document from the map for the given norm and version.
            XmlDocument xml = CacheHelper.GetXmlDocForLanguage(this.internalCache, norm, version);

            // Finds the first IndClass with that Code at any depth in the document. If none
            // matches, the result is null.
            XmlNode node = xml.SelectSingleNode(string.Format("//IndClass[@Code='{0}']", code));
            if (node != null)
            {
                return CreateInstanceFromXmlNode(xml, node);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns object from the cache.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="version"></param>
        /// <param name="norm"></param>
        /// <returns></returns>
        public IndustrialClassificationRefData Get(string code, string version, string norm)
        {
            // Builds a composed key, so Get splits it again instead of consulting the current
            // version.
            string key = CacheKeyHelper.GetKey(code, version, norm);
            return Get(key);
        }

        /// <summary>
        /// Create instance of the object from the xml definition.
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        private IndustrialClassificationRefData CreateInstanceFromXmlNode(XmlDocument xml, XmlNode node)
        {
            // A node without attributes yields null. Every named attribute read below must exist,
            // or GetNamedItem returns null and reading InnerText throws.
            if (node.Attributes.Count > 0)
            {
                IndustrialClassificationRefData entity = new IndustrialClassificationRefData();
                entity.Code = node.Attributes.GetNamedItem("Code").InnerText;
                // Version and norm come from the document's root element, after any declaration.
                entity.Version = xml.DocumentElement.Attributes.GetNamedItem("Version").InnerText;
                entity.Norm = xml.DocumentElement.Attributes.GetNamedItem("Norm").InnerText;
                entity.Description = node.Attributes.GetNamedItem("Desc").InnerText;

                entity.DivisionCode = node.Attributes.GetNamedItem("DivisionCode").InnerText;
                entity.GroupCode = node.Attributes.GetNamedItem("GroupCode").InnerText;
                entity.ClassCode = node.Attributes.GetNamedItem("ClassCode").InnerText;

                // A parent is set only when the entry sits directly inside another IndClass.
                // Top-level entries keep an empty parent. The parent shares the document's version
                // and norm.
                if (node.ParentNode != null && node.ParentNode.Name.Equals("IndClass"))
                {
                    entity.ParentCode = node.ParentNode.Attributes.GetNamedItem("Code").InnerText;
                    entity.ParentVersion = entity.Version;
                    entity.ParentNorm = entity.Norm;
                }

                return entity;
            }
            else
            {
                return null;
            }
        }
    }
}
