using System;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
{
    /// <summary>
    /// Class to represent a DrawableDictionary input.
    /// </summary>
    public class DrawableDictionaryInput : InputAsset
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor that generates an instance with the specified name, cache directory, source zip, and new dlc state.
        /// </summary>
        /// <param name="name">The name of this drawable dictionary input.</param>
        /// <param name="cacheDir">Our cache directory containing the zipped content for this input.</param>
        /// <param name="sourceZipFilename">The source zip filename of this input.</param>
        /// <param name="isNewDLC">Determines if this is new dlc content (true) or base game content (false).</param>
        public DrawableDictionaryInput(String name, String cacheDir, String sourceZipFilename, bool isNewDLC)
            : base(name, cacheDir, sourceZipFilename, isNewDLC)
        {
        }

        /// <summary>
        /// Constructor that generates an instance from an xml element.
        /// </summary>
        /// <param name="xmlElem">Xml element describing this drawable dictionary input.</param>
        public DrawableDictionaryInput(XElement xmlElem)
            : base(xmlElem)
        {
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
            // The type attribute marks drawable inputs, since both input kinds are serialised as
            // "Item" elements.
            XElement result = base.ToXElement(xmlElemName);
            result.Add(new XAttribute("type", "DrawableDictionaryInput"));
            return (result);
        }
        #endregion // Public Methods
    }

} // namespace
