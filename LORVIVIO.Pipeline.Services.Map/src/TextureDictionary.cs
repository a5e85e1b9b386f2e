using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
{
    /// <summary>
    /// Class to represent a TextureDictionary.
    /// </summary>
    public class TextureDictionary : DictionaryAsset
    {
        /// <summary>
        /// Content nodes making up this texture dictionary.
        /// </summary>
        private ICollection<TextureDictionaryInput> _inputs;

        /// <summary>
        /// Inputs making up this texture dictionary.
        /// </summary>
        public IEnumerable<TextureDictionaryInput> Inputs
        {
            get { return _inputs; }
        }

        #region Constructor(s)
        /// <summary>
        /// Constructor that generates an instance with the specified name and other dictionary data.
        /// </summary>
        /// <param name="name">The name of the texture dictionary.</param>
        /// <param name="isNewDLC">Whether these assets are new DLC versions or original.</param>
        /// <param name="inputs">Enumerator of input content.</param>
        public TextureDictionary(String name, bool isNewDLC, IEnumerable<TextureDictionaryInput> inputs)
            : base(name, isNewDLC)
        {
            // Copies the inputs into a private list so AddInput can append without touching the
            // caller's sequence.
            _inputs = new List<TextureDictionaryInput>(inputs);
        }

        /// <summary>
        /// Constructor that generates an instance from an xml element.
        /// </summary>
        /// <param name="xmlElem">Xml element describing this texture dictionary.</param>
        public TextureDictionary(XElement xmlElem)
            : base(xmlElem)
        {
            // Reads inputs eagerly into a mutable list, unlike DrawableDictionary, so AddInput
            // also works on instances loaded from XML.
            _inputs = xmlElem.Element(_xmlElemInputs).Elements(_xmlElemInput).Select((XElement input) => { return new TextureDictionaryInput(input); }).ToList();
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Determines whether an input with the given name exists (case-insensitive).
        /// </summary>
        /// <param name="txdName">Name of the input.</param>
        /// <returns>True if this input already exists.</returns>
        public bool HasInput(String txdName)
        {
            // Name matching ignores case, so "Foo" and "foo" count as the same input. AddInput
            // does not check this, so callers must call HasInput first to avoid duplicates.
            return _inputs.Any((TextureDictionaryInput input) =>
            {
                return String.Equals(input.Name, txdName, StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// Adds an input to this texture dictionary.
        /// </summary>
        /// <param name="input">The input to add.</param>
        public void AddInput(TextureDictionaryInput input)
        {
            _inputs.Add(input);
        }

        /// <summary>
        /// Returns the input with the given name (case-insensitive), or null.
        /// </summary>
        /// <param name="txdName">Name of the input.</param>
        public TextureDictionaryInput GetInputByName(String txdName)
        {
            // Returns the first match when case-variant duplicates exist, and null when there is
            // no match.
            return _inputs.FirstOrDefault((TextureDictionaryInput input) =>
            {
                return String.Equals(input.Name, txdName, StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// Used to generate an XElement from this instance.
        /// </summary>
        /// <param name="xmlElemName">Name to use for this element.</param>
        /// <returns>A new XElement instance generated from this instance.</returns>
        public override XElement ToXElement(String xmlElemName)
        {
            XElement result = base.ToXElement(xmlElemName);
            result.Add(new XAttribute("type", _xmlAttrTextureDictionary),
                new XElement(_xmlElemInputs,
                    this.Inputs.Select((TextureDictionaryInput i) => { return i.ToXElement(_xmlElemInput); })
                )
            );
            return (result);
        }
        #endregion // Public Methods

        #region Private Static Data
        private const String _xmlElemInputs = "Inputs";
        private const String _xmlElemInput = "Item";
        private const String _xmlAttrTextureDictionary = "TextureDictionary";
        #endregion // Private Static Data
    }

} // namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
