using System;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
{
    /// <summary>
    /// Base class for texture dictionaries and drawable dictionaries.
    /// </summary>
    public abstract class DictionaryAsset
    {
        #region Properties
        /// <summary>
        /// This dictionary's name.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Determines if this asset is a new dlc asset.  This means it's only available in the new DLC and is chosen over the core DLC by asset combine.
        /// </summary>
        public bool IsNewDLC { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor that generates an instance with the specified name and new dlc state.
        /// </summary>
        /// <param name="name">The name of the dictionary.</param>
        /// <param name="isNewDLC">Whether this asset is new DLC content.</param>
        public DictionaryAsset(String name, bool isNewDLC)
        {
            Name = name;
            IsNewDLC = isNewDLC;
        }

        /// <summary>
        /// Constructor that generates an instance from an xml element.
        /// </summary>
        /// <param name="xmlElem">Xml element describing this dictionary.</param>
        public DictionaryAsset(XElement xmlElem)
        {
            // Name is required: a missing Name element makes Element() return null and reading
            // Value throws a NullReferenceException.
            Name = xmlElem.Element(_xmlElemName).Value;

            // IsNewDLC must be present too, but unparsable text such as "yes" or "1" falls back to
            // false instead of throwing; Boolean.TryParse only accepts "True"/"False" in any case.
            bool result = false;
            if (Boolean.TryParse(xmlElem.Element(_xmlElemIsNewDLC).Value, out result) == true)
                IsNewDLC = result;
            else
                IsNewDLC = false;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Used to generate an XElement from this instance.
        /// </summary>
        /// <param name="xmlElemName">Name to use for this element.</param>
        /// <returns>A new XElement instance generated from this instance.</returns>
        public virtual XElement ToXElement(String xmlElemName)
        {
            // Emits the Name and IsNewDLC children the XElement constructor reads back; derived
            // classes append their own children and a type attribute to this element.
            return (new XElement(xmlElemName,
                    new XElement(_xmlElemName, Name),
                    new XElement(_xmlElemIsNewDLC, IsNewDLC)
                ));
        }
        #endregion // Public Methods

        #region Private Static Data
        /// <summary>
        /// Element names are shared with the XML constructor, so renaming either one breaks
        /// round-tripping of files already saved.
        /// </summary>
        private const String _xmlElemName = "Name";
        private const String _xmlElemIsNewDLC = "IsNewDLC";
        #endregion // Private Static Data
    }

} // namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
