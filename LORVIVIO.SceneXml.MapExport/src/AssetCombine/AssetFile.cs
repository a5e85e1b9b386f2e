/*
 * Holds the map asset collections produced by asset combine and moves them to and from an XML file
 * whose root element is AssetCombineProcessor, with one Map child per collection. Each constructor
 * fills Maps first and only then calls InitMapDictionary, which builds a name lookup plus two
 * lookups keyed by input name that come from drawable dictionaries. Those lookups are built once,
 * so maps added to the Maps list afterwards are not indexed by name and their inputs are not
 * mapped. Save hands each map to MapAssetCollection.ToXml, and Load hands each Map element to
 * MapAssetCollection.Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.MapExport.AssetCombine
{
    /// <summary>
    /// Metadata representation of final results of asset combine.
    /// </summary>
    public class AssetFile
    {
        #region Constants
        /// <summary>
        /// Save writes this root name, and Load's XPath "/AssetCombineProcessor/Map" spells the
        /// same name by hand, so renaming one means renaming the other.
        /// </summary>
        private static readonly String XML_DOC_ROOT = "AssetCombineProcessor";
        private static readonly String XML_DECL_VER = "1.0";
        private static readonly String XML_DECL_ENCODING = "utf-8";
        private static readonly String URL_MULTIPLE_LOD_LINKS = "https://wiki.example/index.php/Map_Export_Errors#Multiple_LOD_Links_to_Asset";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// List of map collections.
        /// </summary>
        public List<MapAssetCollection> Maps
        {
            get;
            private set;
        }

        /// <summary>
        /// Dictionary for easy name-> element.
        /// </summary>
        private Dictionary<String, MapAssetCollection> MapDictionary;
        #endregion // Properties

        /// <summary>
        /// Indexer for stored map collections.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MapAssetCollection this[String name]
        {
            // Throws KeyNotFoundException for an unknown name; the match is case-sensitive because
            // the dictionary uses the default string comparer.
            get { return (this.MapDictionary[name]); }
        }

        /// <summary>
        /// Dictionary mapping drawable input to drawable dictionary output.
        /// </summary>
        public Dictionary<String, String> InputDrawableDictionaries { get; private set; }

        /// <summary>
        /// Dictionary mapping drawable input to TXD.
        /// </summary>
        public Dictionary<String, String> InputTextureDictionaries { get; private set; }

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="branch"></param>
        public AssetFile(IBranch branch)
        {
            this.Maps = new List<MapAssetCollection>();

            InitMapDictionary();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="maps"></param>
        public AssetFile(IBranch branch, MapAssetCollection[] maps)
        {
            this.Maps = new List<MapAssetCollection>();
            this.Maps.AddRange(maps);

            InitMapDictionary();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="filename"></param>
        public AssetFile(IBranch branch, String filename)
        {
            this.Maps = new List<MapAssetCollection>();
            // Load runs before InitMapDictionary so that the lookups see the loaded maps.
            MapAssetCollection[] maps = Load(branch, filename);
            this.Maps.AddRange(maps);

            InitMapDictionary();
        }
        #endregion // Constructor(s)
        
        #region Public Methods
        /// <summary>
        /// Save this AssetFile to disk.
        /// </summary>
        /// <param name="filename"></param>
        public void Save(String filename, bool projectIsDLC)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // An empty standalone argument makes XmlDocument omit the standalone attribute from
            // the declaration.
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration(XML_DECL_VER, XML_DECL_ENCODING, String.Empty));
            XmlElement rootElem = xmlDoc.CreateElement(XML_DOC_ROOT);
            // DateTime.Now.ToString() uses local time and the current culture, so the text of this
            // attribute varies between machines.
            rootElem.SetAttribute("timestamp", DateTime.Now.ToString());
            xmlDoc.AppendChild(rootElem);

            foreach (MapAssetCollection map in this.Maps)
            {
                // The flag reaches each output's ToXml, where drawable dictionaries write non-DLC
                // inputs as XML comments when it is true.
                XmlElement mapElem = map.ToXml(xmlDoc, projectIsDLC);
                rootElem.AppendChild(mapElem);
            }
            xmlDoc.Save(filename);
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Initialise the MapDictionary.
        /// </summary>    
        private void InitMapDictionary()
        {
            this.MapDictionary = new Dictionary<String, MapAssetCollection>();
            foreach (MapAssetCollection map in this.Maps)
            {
                // Dictionary.Add throws ArgumentException when two maps share a name, so a
                // duplicate map name makes the constructor fail.
                this.MapDictionary.Add(map.Name, map);
            }
            this.InputDrawableDictionaries = new Dictionary<String, String>();
            this.InputTextureDictionaries = new Dictionary<String, String>();
            // Only DrawableDictionary outputs add entries, so inputs of texture dictionaries never
            // appear in either lookup.
            foreach (KeyValuePair<String, MapAssetCollection> kvp in this.MapDictionary)
            {
                foreach (AssetOutput output in kvp.Value.Contents)
                {
                    if (output is DrawableDictionary)
                    {
                        DrawableDictionary drwDictionary = (output as DrawableDictionary);
                        foreach (AssetInput input in drwDictionary.Inputs)
                        {
                            // Both lookups receive the same keys together, so an input name
                            // already seen in any earlier drawable dictionary, in any map, is only
                            // logged and keeps its first mapping.
                            if ( this.InputDrawableDictionaries.ContainsKey(input.Name) ||
                                this.InputTextureDictionaries.ContainsKey(input.Name ) )
                            {
                                Log.Log__ErrorCtx(input.Name, "Object '{0}' already processed; multiple LOD links to same asset?  Current output: '{1}'.  See {2} for more information.", input.Name, output.Name, URL_MULTIPLE_LOD_LINKS);
                            }
                            else
                            {
                                this.InputDrawableDictionaries.Add(input.Name, output.Name);
                                // The TXD can be an empty string when the dictionary was built
                                // with the name-only constructor.
                                this.InputTextureDictionaries.Add(input.Name, drwDictionary.TXD);
                            }
                        }
                    }
                }
            }
        }

        /// <param name="branch"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private MapAssetCollection[] Load(IBranch branch, String filename)
        {
            List<MapAssetCollection> maps = new List<MapAssetCollection>();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(filename);

            // The absolute path matches Map elements only directly under an AssetCombineProcessor
            // root, so a file with any other root yields no maps.
            XmlNodeList mapNodes = xmlDoc.SelectNodes("/AssetCombineProcessor/Map");
            foreach (XmlNode mapNode in mapNodes)
            {
                if (mapNode is XmlElement)
                {
                    XmlElement mapElem = (mapNode as XmlElement);
                    MapAssetCollection map = MapAssetCollection.Create(branch, mapElem);
                    // MapAssetCollection.Create returns null for an element not named "Map", and
                    // such results are dropped.
                    if (null != map)
                        maps.Add(map);
                }
            }
            return (maps.ToArray());
        }
        #endregion // Private Methods
    } // AssetFile
}
