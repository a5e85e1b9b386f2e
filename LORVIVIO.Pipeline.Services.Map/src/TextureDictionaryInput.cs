using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
{
    /// <summary>
    /// Class to represent a TextureDictionary input.
    /// </summary>
    public class TextureDictionaryInput : InputAsset
    {
        /// <summary>
        /// Texture filenames required by this input.
        /// </summary>
        private ICollection<String> _requiredItems;

        /// <summary>
        /// Texture filenames this input needs; never null, whether built from arguments or from
        /// XML.
        /// </summary>
        public IEnumerable<String> RequiredItems
        {
            get { return _requiredItems; }
        }

        #region Constructor(s)
        /// <summary>
        /// Constructor that generates an instance with the specified name, cache directory, source zip, new dlc state, and required items.
        /// </summary>
        /// <param name="name">The name of this texture dictionary input.</param>
        /// <param name="cacheDir">Our cache directory containing the zipped content for this input.</param>
        /// <param name="sourceZipFilename">The source zip filename of this input.</param>
        /// <param name="isNewDLC">Determines if this is new dlc content (true) or base game content (false).</param>
        /// <param name="requiredItems">Enumerator of input content.</param>
        public TextureDictionaryInput(String name, String cacheDir, String sourceZipFilename, bool isNewDLC, IEnumerable<String> requiredItems)
            : base(name, cacheDir, sourceZipFilename, isNewDLC)
        {
            _requiredItems = new List<String>(requiredItems);
        }

        /// <summary>
        /// Constructor that generates an instance from an xml element.
        /// </summary>
        /// <param name="xmlElem">Xml element describing this texture dictionary input.</param>
        public TextureDictionaryInput(XElement xmlElem)
            : base(xmlElem)
        {
            XElement requiredItems = xmlElem.Element(_xmlElemRequiredItems);
            // RequiredItems is optional in XML: when it is absent the list starts empty rather
            // than null, so RequiredItems and AddRequiredItem are always usable.
            if(requiredItems != null)
                _requiredItems = requiredItems.Elements(_xmlElemRequiredItem).Select((XElement itemElement) => { return itemElement.Value; }).ToList();
            else
                _requiredItems = new List<String>();
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Adds a required texture filename.
        /// </summary>
        public void AddRequiredItem(String textureFilename)
        {
            // Interned because the same texture filenames repeat across many inputs. Duplicates
            // are not filtered, and a null filename throws inside String.Intern.
            _requiredItems.Add(String.Intern(textureFilename));
        }

        /// <summary>
        /// Used to generate an XElement from this instance.
        /// </summary>
        /// <param name="xmlElemName">Name to use for this element.</param>
        /// <returns>A new XElement instance generated from this instance.</returns>
        public override XElement ToXElement(String xmlElemName)
        {
            XElement result = base.ToXElement(xmlElemName);
            result.Add(new XAttribute("type", "TextureDictionaryInput"));
            // RequiredItems is always written, even when empty, so reloading produces an empty
            // list, matching the absent-element case.
            result.Add(new XElement(_xmlElemRequiredItems,
                    this.RequiredItems.Select((String i) => { return new XElement(_xmlElemRequiredItem, i); })
                )
            );
            return (result);
        }
        #endregion // Public Methods

        #region Private Static Data
        private const String _xmlElemRequiredItems = "RequiredItems";
        private const String _xmlElemRequiredItem = "Item";
        #endregion // Private Static Data
    }

} // namespace
