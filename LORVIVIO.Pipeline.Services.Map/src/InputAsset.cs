using System;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
{
    /// <summary>
    /// Class to represent an input asset.
    /// </summary>
    public abstract class InputAsset
    {
        #region Properties
        /// <summary>
        /// This input's name.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// The cache directory where the sourceZipFilename can be found unzipped.
        /// </summary>
        public String CacheDirectory { get; private set; }

        /// <summary>
        /// The source zip filename for this input.
        /// </summary>
        public String SourceZipFilename { get; private set; }

        /// <summary>
        /// Determines if this asset is a new dlc asset.  This means it's only available in the new DLC and is chosen over the core DLC by asset combine.
        /// </summary>
        public bool IsNewDLC { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor that generates an instance with the specified name, cache directory, source zip and new dlc state.
        /// </summary>
        /// <param name="name">The name of the input.</param>
        /// <param name="cacheDir">Generative/cache sub-directory for this dictionary input.</param>
        /// <param name="sourceZipFilename">Name of zip filename this input was generated from.</param>
        /// <param name="isNewDLC">Whether these assets are new DLC versions or original.</param>
        public InputAsset(String name, String cacheDir, String sourceZipFilename, bool isNewDLC)
        {
            Name = name;
            CacheDirectory = cacheDir;
            SourceZipFilename = sourceZipFilename;
            IsNewDLC = isNewDLC;
        }

        /// <summary>
        /// Constructor that generates an instance from an xml element.
        /// </summary>
        /// <param name="xmlElem">Xml element describing this input.</param>
        public InputAsset(XElement xmlElem)
        {
            Name = xmlElem.Element(_xmlElemName).Value;
            // The cache directory and zip path are interned because many inputs share the same few
            // values, so equal strings share one instance.
            CacheDirectory = String.Intern(xmlElem.Element(_xmlElemCacheDirectory).Value);
            SourceZipFilename = String.Intern(xmlElem.Element(_xmlElemSourceZipFilename).Value);

            // IsNewDLC is optional here: an absent or unparsable element leaves it false.
            // ToXElement writes it, so a save and reload keeps the flag.
            if (xmlElem.Element(_xmlElemIsNewDLC) != null)
            {
                bool result = false;
                if (Boolean.TryParse(xmlElem.Element(_xmlElemIsNewDLC).Value, out result) == true)
                    IsNewDLC = result;
                else
                    IsNewDLC = false;
            }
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
            // Writes Name, CacheDirectory, SourceZipFilename and IsNewDLC only; subclasses add the type
            // attribute and their own children.
            return (new XElement(xmlElemName,
                new XElement(_xmlElemName, Name),
                new XElement(_xmlElemCacheDirectory, CacheDirectory),
                new XElement(_xmlElemSourceZipFilename, SourceZipFilename),
                new XElement(_xmlElemIsNewDLC, IsNewDLC)
            ));
        }
        #endregion // Public Methods

        #region Private Static Data
        private const String _xmlElemName = "Name";
        private const String _xmlElemType = "Type";
        private const String _xmlElemCacheDirectory = "CacheDirectory";
        private const String _xmlElemSourceZipFilename = "SourceZipFilename";
        private const String _xmlElemIsNewDLC = "IsNewDLC";
        #endregion // Private Static Data
    }

} // namespace 
