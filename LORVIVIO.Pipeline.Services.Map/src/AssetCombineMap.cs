using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
{

    /// <summary>
    /// Used to encapsulate an asset combine input (map).
    /// </summary>
    public class AssetCombineMap
    {
        #region Properties
        /// <summary>
        /// The name of this asset combine map.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The cache directory where the generative data for this map can be found.
        /// </summary>
        public string CacheDirectory { get; private set; }

        /// <summary>
        /// Drawable dictionaries associated with this asset combine map.
        /// </summary>
        public ICollection<DrawableDictionary> DrawableDictionaries
        {
            get { return _drawableDictionaries; }
        }

        /// <summary>
        /// Texture dictionaries associated with this asset combine map.
        /// </summary>
        public ICollection<TextureDictionary> TextureDictionaries
        {
            get { return _textureDictionaries; }
        }
        #endregion // Properties

        #region Class Members
        /// <summary>
        /// Drawable dictionaries associated with this asset combine map.
        /// </summary>
        private ICollection<DrawableDictionary> _drawableDictionaries;

        /// <summary>
        /// Texture dictionaries associated with this asset combine map.
        /// </summary>
        private ICollection<TextureDictionary> _textureDictionaries;
        #endregion // Class Members

        #region Constructor(s)
        /// <summary>
        /// Constructor that generates an instance with the specified name, cache directory and dictionaries.
        /// </summary>
        /// <param name="name">The name of the map.</param>
        /// <param name="cacheDir">The cache directory of the map.</param>
        /// <param name="drawableDictionaries">The drawable dictionaries of the map.</param>
        /// <param name="textureDictionaries">The texture dictionaries of the map.</param>
        public AssetCombineMap(String name, String cacheDir, IEnumerable<DrawableDictionary> drawableDictionaries, IEnumerable<TextureDictionary> textureDictionaries)
        {
            Name = name;
            CacheDirectory = cacheDir;
            // Copies the given sequences into new lists, so later Add calls never modify the
            // caller's collections. Null arguments throw.
            _drawableDictionaries = new List<DrawableDictionary>(drawableDictionaries);
            _textureDictionaries = new List<TextureDictionary>(textureDictionaries);
        }

        /// <summary>
        /// Constructor that generates an instance from an xml element.
        /// </summary>
        /// <param name="element">Xml element describing this map.</param>
        public AssetCombineMap(XElement element)
        {
            Name = element.Element(_xmlElemName).Value;
            CacheDirectory = element.Element(_xmlElemCacheDirectory).Value;
            // Both dictionary lists are read eagerly with ToList, so the AddDrawableDictionary and
            // AddTextureDictionary methods can grow them after loading.
            _drawableDictionaries = element.Element(_xmlElemDrawableDictionaries).Elements(_xmlElemDrawableDictionary).Select((XElement drawableDictionaryElement) => { return new DrawableDictionary(drawableDictionaryElement); }).ToList();
            _textureDictionaries = element.Element(_xmlElemTextureDictionaries).Elements(_xmlElemTextureDictionary).Select((XElement textureDictionaryElement) => { return new TextureDictionary(textureDictionaryElement); }).ToList();
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Adds a drawable dictionary.
        /// </summary>
        /// <param name="drawableDict">A reference to the drawable dictionary.</param>
        public void AddDrawableDictionary(DrawableDictionary drawableDict)
        {
            _drawableDictionaries.Add(drawableDict);
        }

        /// <summary>
        /// Adds a texture dictionary.
        /// </summary>
        /// <param name="txd">A reference to the texture dictionary.</param>
        public void AddTextureDictionary(TextureDictionary txd)
        {
            _textureDictionaries.Add(txd);
        }

        /// <summary>
        /// Converts this instance to its xml equivalent.
        /// </summary>
        /// <param name="elementName">Name to use for this element.</param>
        /// <param name="isProjectDLC">Determines if the project itself is DLC or base game.</param>
        /// <returns>A new xml element representing this class instance.</returns>
        public XElement ToXElement(string elementName, bool isProjectDLC)
        {
            // Element names must match those read by the XElement constructor; each dictionary is
            // written as "Item", which is the name the constructor selects.
            return (new XElement(elementName,
                        new XElement(_xmlElemName, Name),
                        new XElement(_xmlElemCacheDirectory, CacheDirectory),
                        new XElement(_xmlElemDrawableDictionaries,
                            this.DrawableDictionaries.Select((DrawableDictionary dd) => { return (dd.ToXElement("Item")); })),
                        new XElement(_xmlElemTextureDictionaries,
                            this.TextureDictionaries.Select((TextureDictionary td) => { return (td.ToXElement("Item")); }))
                    ));
        }
        #endregion

        #region Private Static Data
        private const String _xmlElemName = "Name";
        private const String _xmlElemCacheDirectory = "CacheDirectory";
        private const String _xmlElemDrawableDictionaries = "DrawableDictionaries";
        private const String _xmlElemDrawableDictionary = "Item";
        private const String _xmlAttrDrawableDictionary = "DrawableDictionary";
        private const String _xmlElemTextureDictionaries = "TextureDictionaries";
        private const String _xmlElemTextureDictionary = "Item";
        #endregion
    }
}
