using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.MapExport.AssetCombine
{
    /// <summary>
    /// Contains a collection of assets; in the same cache/export directory.
    /// </summary>
    public class MapAssetCollection : IAssetCollection
    {
        #region Properties

        /// <summary>
        /// Map collection name.
        /// </summary>
        /// Usually a module/map combination: ie. "gta_test"
        /// 
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Cache directory contaiing monolithic/export data.
        /// </summary>
        /// Path is relative and qualified by code.
        /// 
        public String CacheDir
        {
            get;
            private set;
        }

        /// <summary>
        /// Output assets (AssetOutput objects).
        /// </summary>
        private List<AssetOutput> m_Contents;
        public AssetOutput[] Contents
        {
            // Returns a copy, so changing the array does not change the collection; use
            // AddContent.
            get { return (this.m_Contents.ToArray()); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="cacheDir"></param>
        public MapAssetCollection(String name, String cacheDir)
        {
            this.Name = name;
            this.CacheDir = cacheDir;
            this.m_Contents = new List<AssetOutput>();
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Add asset output to list of contents.
        /// </summary>
        /// <param name="output"></param>
        public void AddContent(AssetOutput output)
        {
            this.m_Contents.Add(output);
        }

        /// <summary>
        /// Add collection of asset output to list of contents.
        /// </summary>
        /// <param name="outputs"></param>
        public void AddContentRange(IEnumerable<AssetOutput> outputs)
        {
            foreach (AssetOutput output in outputs)
                AddContent(output);
        }

        /// <summary>
        /// Create XmlElement representation of this object.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public XmlElement ToXml(XmlDocument xmlDoc, bool projectIsDLC)
        {
            XmlElement mapElem = xmlDoc.CreateElement("Map");
            mapElem.SetAttribute("name", this.Name);
            mapElem.SetAttribute("cachedir", this.CacheDir);

            foreach (AssetOutput output in this.Contents)
            {
                XmlElement outputElem = output.ToXml(xmlDoc, projectIsDLC);
                mapElem.AppendChild(outputElem);
            }

            return (mapElem);
        }
        #endregion // Public Methods

        #region Static Methods

        /// <summary>
        /// Create from a XmlElement.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="xmlElem"></param>
        /// <returns></returns>
        public static MapAssetCollection Create(IBranch branch, XmlElement xmlElem)
        {
            // The name check is ordinal and case-sensitive.
            if (!xmlElem.Name.Equals("Map"))
            {
                Log.Log__Error("Invalid XML constructing MapAssetCollection ({0}).", xmlElem.Name);
                return (null);
            }

            String name = xmlElem.GetAttribute("name");
            String cacheDir = xmlElem.GetAttribute("cachedir");
            MapAssetCollection map = new MapAssetCollection(name, cacheDir);

            XmlNodeList dwdElems = xmlElem.SelectNodes("DrawableDictionary");
            foreach (XmlNode dwdNode in dwdElems)
            {
                XmlElement dwdElem = (dwdNode as XmlElement);
                // A child whose Create returned null is still added as a null entry.
                map.AddContent(DrawableDictionary.Create(branch, dwdElem));
            }

            XmlNodeList txdElems = xmlElem.SelectNodes("TextureDictionary");
            foreach (XmlNode txdNode in txdElems)
            {
                XmlElement txdElem = (txdNode as XmlElement);
                // The drawable dictionaries are added before the texture dictionaries, so Contents
                // keeps that grouping and not the file order.
                map.AddContent(TextureDictionary.Create(branch, txdElem));
            }
            return (map);
        }
        #endregion // Static Methods
    } // MapAssetCollection
} // LORVIVIO.SceneXml.MapExport.AssetCombine
