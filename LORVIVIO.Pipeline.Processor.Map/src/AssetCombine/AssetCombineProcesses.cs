/*
 * Reads an asset-combine description from an XML file into a read-only object model. Document.Load
 * parses the file and builds a Map from the first Map element under the root. The Map then builds
 * one DrawableDictionary or TextureDictionary for each matching direct child element. Each
 * dictionary builds one input object for every Input element under its own Inputs element. All
 * values are set once in the constructors and never change afterwards. Required attributes are
 * read through .Value with no null check, so a missing attribute throws a NullReferenceException
 * while the model is being built.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetPack;

namespace LORVIVIO.Pipeline.Processor.Map.AssetCombine
{
    /// <summary>
    /// A combined drawable dictionary, with the name of its texture dictionary, its LOD name and
    /// the inputs that are combined into it.
    /// </summary>
    internal class DrawableDictionary
    {
        #region Properties
        internal String Name
        {
            get;
            private set;
        }

        internal String TextureDictionaryName
        {
            get;
            private set;
        }

        internal String LOD
        {
            get;
            private set;
        }

        internal bool IsNewDlc
        {
            get;
            private set;
        }

        internal DrawableDictionaryInput[] Inputs
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Reads the attributes name, txd, lod and isNewDlc, all of which must be present, and then
        /// the child Inputs element, which must also be present.
        /// </summary>
        internal DrawableDictionary(XElement element)
        {
            this.Name = element.Attribute("name").Value;
            this.TextureDictionaryName = element.Attribute("txd").Value;
            this.LOD = element.Attribute("lod").Value;

            bool isNewDlc;
            // The result of TryParse is ignored because a failed parse sets isNewDlc to false.
            // Only "true" or "false" in any letter case parse, so "1" or "yes" both end up as
            // false.
            Boolean.TryParse(element.Attribute("isNewDlc").Value, out isNewDlc);
            this.IsNewDlc = isNewDlc;

            // If the Inputs element has no Input children, the array is empty rather than null.
            this.Inputs = (from input in element.Element("Inputs").Elements("Input")
                           select new DrawableDictionaryInput(input)).ToArray();
        }
        #endregion // Constructor(s)
    } // DrawableDictionary

    internal class DrawableDictionaryInput
    {
        #region Properties
        internal String Name
        {
            get;
            private set;
        }

        internal String Type
        {
            get;
            private set;
        }

        internal String CacheDirectory
        {
            get;
            private set;
        }

        internal String SourceZipPathname
        {
            get;
            private set;
        }

        internal bool IsNewDLC
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor taking the input XML element.
        /// </summary>
        internal DrawableDictionaryInput(XElement element)
        {
            // Every input needs name, type, cachedir and source attributes.
            this.Name = element.Attribute("name").Value;
            this.Type = element.Attribute("type").Value;
            this.CacheDirectory = element.Attribute("cachedir").Value;
            this.SourceZipPathname = element.Attribute("source").Value;

            bool isNewDLC = false;
            // The input element uses the snake-case attribute "is_new_dlc", while its parent
            // dictionary uses "isNewDlc". Both branches give false when the text is not "true" or
            // "false".
            if (Boolean.TryParse(element.Attribute("is_new_dlc").Value, out isNewDLC))
            {
                this.IsNewDLC = isNewDLC;
            }
            else
            {
                this.IsNewDLC = false;
            }
        }
        #endregion // Constructor(s)
    } // DrawableDictionaryInput

    internal class Map
    {
        #region Properties
        internal String Name
        {
            get;
            private set;
        }

        internal String CacheDirectory
        {
            get;
            private set;
        }

        internal DrawableDictionary[] DrawableDictionaries
        {
            get;
            private set;
        }

        internal TextureDictionary[] TextureDictionaries
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Elements returns an empty sequence when no children match, so a map with no dictionaries
        /// of one kind gets an empty array for that kind.
        /// </summary>
        internal Map(XElement element)
        {
            this.Name = element.Attribute("name").Value;
            this.CacheDirectory = element.Attribute("cachedir").Value;

            this.DrawableDictionaries = (from drawableDictionaryElement in element.Elements("DrawableDictionary")
                                         select new DrawableDictionary(drawableDictionaryElement)).ToArray();
            this.TextureDictionaries = (from textureDictionaryElement in element.Elements("TextureDictionary")
                                        select new TextureDictionary(textureDictionaryElement)).ToArray();
        }
        #endregion // Constructor(s)
    } // Map

    internal class Document
    {
        #region Properties
        internal Map Map
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Only Load creates a Document. First() throws InvalidOperationException when the root has
        /// no Map child, and any Map elements after the first are ignored.
        /// </summary>
        private Document(XDocument document)
        {
            IEnumerable<XElement> mapElements = document.Root.Elements("Map");
            this.Map = new Map(mapElements.First());
        }
        #endregion // Constructor(s)

        #region Methods
        internal static Document Load(String pathname)
        {
            // XDocument.Load throws when the file is missing or is not well-formed XML, so no
            // partly built Document is ever returned.
            XDocument document = XDocument.Load(pathname);
            return (new Document(document));
        }
        #endregion // Methods
    } // Document

    internal class TextureDictionary
    {
        #region Properties
        internal String Name
        {
            get;
            private set;
        }

        internal bool IsNewDlc
        {
            get;
            private set;
        }

        internal bool IsNewTxd
        {
            get;
            private set;
        }

        internal TextureDictionaryInput[] Inputs
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Reads the name attribute and the two flags isNewDlc and isNewTxd. A flag whose text is
        /// not "true" or "false" becomes false.
        /// </summary>
        internal TextureDictionary(XElement element)
        {
            this.Name = element.Attribute("name").Value;

            bool isNewDlc;
            Boolean.TryParse(element.Attribute("isNewDlc").Value, out isNewDlc);
            this.IsNewDlc = isNewDlc;

            bool isNewTxd;
            Boolean.TryParse(element.Attribute("isNewTxd").Value, out isNewTxd);
            this.IsNewTxd = isNewTxd;

            this.Inputs = (from input in element.Element("Inputs").Elements("Input")
                           select new TextureDictionaryInput(input)).ToArray();
        }
        #endregion // Constructor(s)
    } // TextureDictionary

    internal class TextureDictionaryInput
    {
        #region Properties
        internal string Name
        {
            get;
            private set;
        }

        internal String Type
        {
            get;
            private set;
        }

        internal String CacheDirectory
        {
            get;
            private set;
        }

        internal String SourceZipPathname
        {
            get;
            private set;
        }

        internal IEnumerable<String> RequiredItems
        {
            get;
            private set;
        }

        internal bool IsNewDLC
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor taking the input XML element.
        /// </summary>
        internal TextureDictionaryInput(XElement element)
        {
            this.Name = element.Attribute("name").Value;
            this.Type = element.Attribute("type").Value;
            this.CacheDirectory = element.Attribute("cachedir").Value;
            this.SourceZipPathname = element.Attribute("source").Value;
            
            // RequiredItems is the only optional child element read here.
            XElement requiredItemsElement = element.Element("RequiredItems");
            if (requiredItemsElement != null)
            {
                // Each Item contributes its text content. Duplicate items are kept as they are.
                this.RequiredItems = (from itemElement in requiredItemsElement.Elements("Item")
                                      select itemElement.Value).ToArray();
            }
            else
            {
                // When RequiredItems is absent the property is an empty array, so callers can
                // enumerate it without a null check.
                this.RequiredItems = new String[0];
            }

            bool isNewDLC;
            // As in DrawableDictionaryInput, this reads the snake-case "is_new_dlc" attribute, and
            // an unparseable value gives false.
            Boolean.TryParse(element.Attribute("is_new_dlc").Value, out isNewDLC);
            this.IsNewDLC = isNewDLC;
        }
        #endregion // Constructor(s)
    } // TextureDictionaryInput
}
