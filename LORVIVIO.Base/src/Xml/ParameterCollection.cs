using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using System.Collections;
using System.Runtime.Serialization;
using LORVIVIO.Base.Xml;

namespace LORVIVIO.Base.Xml
{
    /// <summary>
    /// Parameter dictionary collection; parsed from XML
    /// </summary>
    [KnownType(typeof(List<LORVIVIO.Base.Xml.ParameterDictionary>))]
    [CollectionDataContract]
    [KnownType(typeof(ParameterDictionary))]
    public class ParameterCollection : ICollection<ParameterDictionary>
    {
        #region Variables
        /// <summary>
        /// Parameter dictionary collection.
        /// </summary>
        [DataMember]
        private ICollection<ParameterDictionary> _parameterCollection;
        #endregion // Variables

        #region Properties
        /// <summary>
        /// Number of dictionaries in this collection.
        /// </summary>
        public int Count
        {
            get { return (_parameterCollection.Count); }
        }

        /// <summary>
        /// Read-only flag.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (false); }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public ParameterCollection()
        {
            // A list keeps load order and allows several dictionaries with the same name.
            // GetDictionary returns the first one with a matching name.
            _parameterCollection = new List<ParameterDictionary>();
        }
        #endregion // Constructor

        #region Static Overloaded Functions
        /// <summary>
        /// Static function for loading a collection from a stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ParameterCollection Load(Stream stream)
        {
            XDocument xmlDoc = XDocument.Load(stream);
            ParameterCollection collection = new ParameterCollection();
            // The root must have a ParameterDictionaries child, otherwise NotSupportedException is
            // thrown.
            collection.LoadInline(xmlDoc.Root);

            return (collection);
        }

        /// <summary>
        /// Static function for loading a collection from a filename.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static ParameterCollection Load(IUniversalLog log, String filename)
        {
            String parentDirectory = Path.GetDirectoryName(filename);
            String rawFilename = Path.GetFileNameWithoutExtension(filename);
            // For C:\cfg\gen.xml on machine BUILD01 the overrides are C:\cfg\gen.BUILD01.meta and
            // C:\cfg\gen.local.meta.
            String machineFilename = ParameterDictionary.FilenameToMachineName(filename, System.Environment.MachineName);
            String localFilename = ParameterDictionary.FilenameToLocalName(filename);
            ParameterCollection collection = null;

            // The base file must exist, since FileMode.Open throws if it does not. Missing
            // override files are skipped.
            using (FileStream filestream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                collection = Load(filestream);
            }

            // Also load machine and local override files
            XDocument xmlDoc;
            // Override dictionaries are appended after the base ones, not merged into them,
            // machine file first and local file second. A name already loaded from the base file
            // still resolves to the base dictionary in GetDictionary. The log is used only when an
            // override file exists.
            if (File.Exists(machineFilename))
            {
                log.Message("Loading parCodeGen parameters from {0}.", machineFilename);
                xmlDoc = XDocument.Load(machineFilename);
                collection.LoadInline(xmlDoc.Root);
            }
            if (File.Exists(localFilename))
            {
                log.Message("Loading parCodeGen parameters from {0}.", localFilename);
                xmlDoc = XDocument.Load(localFilename);
                collection.LoadInline(xmlDoc.Root);
            }

            return (collection);
        }

        /// <summary>
        /// Loads ParameterDictionary into existing ParameterCollection.
        /// </summary>
        /// <param name="parameterCollection"></param>
        /// <param name="xElement"></param>
        public static void LoadInto(ref ParameterCollection parameterCollection, XElement xElement)
        {
            // A null reference is replaced by a new collection, which the caller's variable
            // receives through ref.
            if (parameterCollection == null)
                parameterCollection = new ParameterCollection();
            parameterCollection.LoadInline(xElement);
        }

        /// <summary>
        /// Grab a ParameterDictionary from the collection by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>ParameterDictionary for specified name, or null.</returns>
        public ParameterDictionary GetDictionary(String name)
        {
            // Matches Name exactly and case-sensitively. Returns null when no dictionary matches.
            return (this.FirstOrDefault(d => d.Name == name));
        }
        #endregion // Static Overloaded Functions

        #region IEnumerable<ParameterDictionary> Interface Methods
        /// <summary>
        /// Returns a new enumerator for this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<ParameterDictionary> GetEnumerator()
        {
            // Iterates the underlying list lazily, so adding or removing dictionaries inside a
            // foreach over this collection throws InvalidOperationException.
            foreach (ParameterDictionary d in _parameterCollection)
                yield return (d);
        }

        /// <summary>
        /// Returns a new enumerator for this collection.
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }
        #endregion // IEnumerable<ParameterDictionary> Interface Methods

        #region ICollection<ParameterDictionary> Interface Methods
        public void Add(ParameterDictionary item)
        {
            _parameterCollection.Add(item);
        }

        public void Clear()
        {
            _parameterCollection.Clear();
        }

        public bool Contains(ParameterDictionary item)
        {
            return (_parameterCollection.Contains(item));
        }

        public void CopyTo(ParameterDictionary[] array, int arrayIndex)
        {
            _parameterCollection.CopyTo(array, arrayIndex);
        }

        public bool Remove(ParameterDictionary item)
        {
            return (_parameterCollection.Remove(item));
        }

        /// <summary>
        /// Save collection to Stream.
        /// </summary>
        /// <param name="stream"></param>
        public void Save(System.IO.Stream stream)
        {
            // Writes a ParameterCollection root with a ParameterDictionaries element holding one
            // Item element per dictionary, in list order.
            XDocument xmlDoc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("ParameterCollection",
                    new XElement("ParameterDictionaries",
                        from c in this._parameterCollection
                        select c.ToXElement("Item")))
            );

            xmlDoc.Save(stream);
        }

        /// <summary>
        /// Save collection to XML file.
        /// </summary>
        /// <param name="filename"></param>
        public void Save(String filename)
        {
            // FileMode.Create truncates an existing file.
            using (FileStream filestream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                Save(filestream);
            }
        }
        #endregion // ICollection<ParameterDictionary> Interface Methods

        #region Private Methods
        /// <summary>
        /// Parse "standard" ParameterDictionary object.
        /// </summary>
        /// <param name="xmlElem"></param>
        private void LoadInline(XElement xmlElem)
        {
            XElement xmlParamCollElem = xmlElem.Element("ParameterDictionaries");
            if (null == xmlParamCollElem)
                throw (new NotSupportedException("Missing ParameterDictionaries element."));

            // Only Item children whose type attribute is exactly ParameterDictionary are read, and
            // others are skipped. Every match is added, with no check for an existing name.
            IEnumerable<XElement> xmlParamDictElems = xmlParamCollElem.XPathSelectElements("Item[@type='ParameterDictionary']");
            foreach (XElement xmlParamDictElem in xmlParamDictElems)
            {
                ParameterDictionary dict = new ParameterDictionary(xmlParamDictElem);
                _parameterCollection.Add(dict);
            }
        }
        #endregion // Private Methods
    }
}
