using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
{
    /// <summary>
    /// Class to represent a DrawableDictionary.
    /// </summary>
    public class DrawableDictionary : DictionaryAsset
    {
        #region Properties
        /// <summary>
        /// Texture dictionary name for this drawable dictionary.
        /// </summary>
        public String TextureDictionaryName { get; private set; }

        /// <summary>
        /// LOD level for this drawable dictionary.
        /// </summary>
        public String LOD { get; private set; }

        /// <summary>
        /// Content nodes making up this drawable dictionary (generally, cs_*.mesh nodes).
        /// </summary>
        public IEnumerable<DrawableDictionaryInput> Inputs { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor that generates an instance with the specified name and other dictionary data.
        /// </summary>
        /// <param name="name">The name of the drawable dictionary.</param>
        /// <param name="isNewDLC">Whether this asset is new DLC content.</param>
        /// <param name="txdName">The name of the drawable dictionaries texture dictionary.</param>
        /// <param name="lodLevel">The LOD lodLevel of the drawable dictionary.</param>
        /// <param name="inputs">An enumerable of inputs that make up this dictionary.</param>
        public DrawableDictionary(String name, bool isNewDLC, String txdName, String lodLevel, IEnumerable<DrawableDictionaryInput> inputs)
            : base(name, isNewDLC)
        {
            TextureDictionaryName = txdName;
            LOD = lodLevel;
            Inputs = inputs;
        }

        /// <summary>
        /// Constructor that generates an instance from an xml element.
        /// </summary>
        /// <param name="xmlElem">Xml element describing this drawable dictionary.</param>
        public DrawableDictionary(XElement xmlElem)
            : base(xmlElem)
        {
            // TextureDictionaryName, LOD and Inputs are required elements; a missing one throws on
            // Value or Elements.
            TextureDictionaryName = xmlElem.Element(_xmlElemTextureDictionaryName).Value;
            LOD = xmlElem.Element(_xmlElemLODLevel).Value;
            // Inputs stays a lazy query over the source XML, so each enumeration builds new
            // DrawableDictionaryInput objects. Changes to the XElement after construction show up
            // in later reads.
            Inputs = xmlElem.Element(_xmlElemInputs).Elements(_xmlElemInput).Select((XElement input) => { return new DrawableDictionaryInput(input); });
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Used to generate an XElement from this instance.
        /// </summary>
        /// <param name="xmlElemName">Name to use for this element.</param>
        /// <returns>A new XElement instance generated from this instance.</returns>
        public override XElement ToXElement(String xmlElemName)
        {
            XElement result = base.ToXElement(xmlElemName);
            // The type attribute tags the element as a DrawableDictionary so it can be told apart
            // from TextureDictionary items that share the "Item" name.
            result.Add(new XAttribute("type", _xmlAttrDrawableDictionary),
                new XElement(_xmlElemTextureDictionaryName, TextureDictionaryName),
                new XElement(_xmlElemLODLevel, LOD),
                new XElement(_xmlElemInputs, 
                   Inputs.Select((DrawableDictionaryInput i)=> { return i.ToXElement(_xmlElemInput); })
                )
            );

            return (result);
        }
        #endregion // Public Methods

        #region Private Static Data
        /// <summary>
        /// Has the same value as the base class constant, which actually writes and reads the Name
        /// element.
        /// </summary>
        private const String _xmlElemName = "Name";
        private const String _xmlElemTextureDictionaryName = "TextureDictionaryName";
        private const String _xmlElemLODLevel = "LOD";
        private const String _xmlElemInputs = "Inputs";
        private const String _xmlElemInput = "Item";
        private const String _xmlAttrDrawableDictionary = "DrawableDictionary";
        #endregion // Private Static Data
    }

} // namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
