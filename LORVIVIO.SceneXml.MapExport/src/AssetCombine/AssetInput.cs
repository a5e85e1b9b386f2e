using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.MapExport.AssetCombine
{
    /// <summary>
    /// AssetCombine container for input assets (drawables, txds etc).
    /// </summary>
    public class AssetInput
    {
        #region Public Enumerations
        /// <summary>
        /// Input types.
        /// </summary>
        public enum InputType
        {
            Drawable,
            TextureDictionary,
            /// <summary>
            /// A drawable taken from a map section's export.
            /// </summary>
            Map,
        }

        #endregion // Public Enumerations

        #region Properties

        /// <summary>
        /// Name of file (no extension) for cache.
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Type of input.
        /// </summary>
        public InputType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// For cache file run.
        /// </summary>
        public String CacheDir
        {
            get;
            private set;
        }

        /// <summary>
        /// ZIP file pathname.
        /// </summary>
        public String ZipPathname
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether this is a new DLC drawable.
        /// </summary>
        public bool IsNewDLC
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether this is a new TXD drawable.
        /// </summary>
        public bool IsNewTXD
        {
            get;
            private set;
        }

        /// <summary>
        /// Required Items
        /// </summary>
        private HashSet<String> requiredItems_;
        /// <summary>
        /// Exposes the set itself and not a copy. Being a HashSet, duplicate items are kept once,
        /// and the order is not fixed.
        /// </summary>
        public IEnumerable<String> RequiredItems
        {
            get { return (this.requiredItems_); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="cacheDir"></param>
        /// <param name="zipPathname"></param>
        public AssetInput(String name, String cacheDir, String zipPathname, InputType type, bool isNewDLC, bool isNewTxd)
        {
            this.Name = name;
            this.CacheDir = cacheDir;
            this.ZipPathname = zipPathname;
            this.Type = type;
            this.IsNewDLC = isNewDLC;
            this.IsNewTXD = isNewTxd;
            this.requiredItems_ = new HashSet<String>();
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Create a representative XmlElement.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public XmlElement ToXml(XmlDocument xmlDoc)
        {
            XmlElement inputElem = xmlDoc.CreateElement("Input");
            inputElem.SetAttribute("name", this.Name);
            inputElem.SetAttribute("type", this.Type.ToString());
            inputElem.SetAttribute("cachedir", this.CacheDir);
            inputElem.SetAttribute("source", this.ZipPathname);
            inputElem.SetAttribute("is_new_dlc", this.IsNewDLC.ToString());
            inputElem.SetAttribute("is_new_txd", this.IsNewTXD.ToString());

            // The RequiredItems element is written only when there are items, and Create does not
            // read it back.
            if (this.requiredItems_.Count > 0)
            {
                XmlElement requiredItemsElem = xmlDoc.CreateElement("RequiredItems");
                foreach (String requiredItem in this.requiredItems_)
                {
                    XmlElement requiredItemElem = xmlDoc.CreateElement("Item");
                    requiredItemElem.InnerText = requiredItem;
                    requiredItemsElem.AppendChild(requiredItemElem);
                }
                inputElem.AppendChild(requiredItemsElem);
            }

            return (inputElem);
        }

        public void AddRequiredItem(String requiredItem)
        {
            this.requiredItems_.Add(requiredItem);
        }
        #endregion // Public Methods

        #region Static Methods
        /// <summary>
        /// Create from a XmlElement.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="xmlElem"></param>
        /// <returns></returns>
        public static AssetInput Create(IBranch branch, XmlElement xmlElem)
        {
            if (!xmlElem.Name.Equals("Input")) 
            {
                Log.Log__Error("Invalid XML constructing Input ({0}).", xmlElem.Name);
                return (null);
            }

            String name = xmlElem.GetAttribute("name");
            String str_type = xmlElem.GetAttribute("type");
            InputType type;
            // The parse result is ignored, so an unknown or missing type falls back to
            // default(InputType), which is Drawable.
            Enum.TryParse<InputType>(str_type, out type);
            String cacheDir = xmlElem.GetAttribute("cachedir");
            // Only the file name without its extension is kept, so "dir/a.zip" becomes "a", and a
            // save and reload round trip loses the directory.
            String zipPathname = System.IO.Path.GetFileNameWithoutExtension(xmlElem.GetAttribute("source"));
            bool isNewDLC;
            // A missing or unparsable flag is read as false.
            if (!Boolean.TryParse(xmlElem.GetAttribute("is_new_dlc"), out isNewDLC))
                isNewDLC = false;
            bool isNewTxd;
            if (!Boolean.TryParse(xmlElem.GetAttribute("is_new_txd"), out isNewTxd))
                isNewTxd = false;
            return (new AssetInput(name, cacheDir, zipPathname, type, isNewDLC, isNewTxd));
        }
        #endregion // Static Methods
    } // AssetInput
} // LORVIVIO.SceneXml.MapExport.AssetCombine
