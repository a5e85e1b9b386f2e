/*
 * Represents an asset-combine drawable dictionary: it adds a TXD name, a LOD level and a new-DLC
 * flag to the inputs inherited from AssetOutput, and writes and reads them as a DrawableDictionary
 * XML element. The public ToXml builds the element and its Inputs through the protected overload
 * and then sets the extra attributes, and Create reads the same attribute names back. In a DLC
 * project, inputs not flagged as new DLC are written as XML comments, so Create does not read them
 * back from that file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using System.Xml;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.MapExport.AssetCombine
{
    /// <summary>
    /// AssetCombine Drawable Dictionary asset for pipeline purpose.
    /// </summary>
    public class DrawableDictionary : AssetOutput
    {
        #region Enumerations
        /// <summary>
        /// LOD levels.
        /// </summary>
        public enum LodLevel
        {
            /// <summary>
            /// Values are ordered from HD = 0 upward; Create parses the lod attribute by name, or
            /// by number.
            /// </summary>
            HD = 0,
            LOD = 1,
            SLOD1 = 2,
            SLOD2 = 3,
            SLOD3 = 4,
            SLOD4 = 5,
            /// <summary>
            /// No LOD level (a dictionary without children).
            /// </summary>
            Invalid = -1,
        }
        #endregion // Enumerations

        #region Properties
        /// <summary>
        /// TXD.
        /// </summary>
        public String TXD
        {
            get;
            set;
        }

        /// <summary>
        /// Drawable LOD.
        /// </summary>
        public LodLevel LOD
        {
            get;
            set;
        }

        /// <summary>
        /// New drawable.
        /// </summary>
        public Boolean IsNewDlc
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        public DrawableDictionary(String name, bool isNewDlc=false)
            : this(name, String.Empty, LodLevel.HD, isNewDlc)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="lod"></param>
        public DrawableDictionary(String name, String txd, LodLevel lod, bool isNewDlc=false)
            : base(name)
        {
            this.TXD = txd;
            this.LOD = lod;
            this.IsNewDlc = isNewDlc;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// XML serialisation.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public override XmlElement ToXml(XmlDocument xmlDoc, bool projectIsDlc)
        {
            // Name and Inputs come from the overload, and the remaining attributes are added after
            // it, giving the attribute order name, txd, lod, isNewDlc.
            XmlElement elem = this.ToXml(xmlDoc, "DrawableDictionary", projectIsDlc);
            elem.SetAttribute("txd", this.TXD);
            // Written by enum name, for example "SLOD2", which Create turns back into the same
            // value.
            elem.SetAttribute("lod", this.LOD.ToString());
            elem.SetAttribute("isNewDlc", this.IsNewDlc.ToString());

            return (elem);
        }

        /// <summary>
        /// XML serialisation.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected override XmlElement ToXml(XmlDocument xmlDoc, String name, bool projectIsDlc)
        {
            XmlElement elem = xmlDoc.CreateElement(name);
            elem.SetAttribute("name", this.Name);
            XmlElement inputsElem = xmlDoc.CreateElement("Inputs");
            foreach (AssetInput input in this.Inputs)
            {
                XmlElement inputElem = input.ToXml(xmlDoc);
                inputsElem.AppendChild(inputElem);
                // The input is appended first and then swapped for a comment holding its OuterXml,
                // so it keeps its place; in a DLC project an input with is_new_dlc False shows up
                // as a commented-out Input element.
                if (projectIsDlc && !input.IsNewDLC)
                {
                    XmlComment inputComment = xmlDoc.CreateComment(inputElem.OuterXml);
                    inputsElem.ReplaceChild(inputComment, inputElem);
                }
            }
            elem.AppendChild(inputsElem);

            return (elem);
        }
        #endregion // Public Methods

        #region Static Methods
        /// <summary>
        /// Create from a XmlElement.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="xmlElem"></param>
        /// <returns></returns>
        public static DrawableDictionary Create(IBranch branch, XmlElement xmlElem)
        {
            if (!xmlElem.Name.Equals("DrawableDictionary"))
            {
                Log.Log__Error("Invalid XML constructing DrawableDictionary ({0}).", xmlElem.Name);
                return (null);
            }

            String name = xmlElem.GetAttribute("name");
            String txd = xmlElem.GetAttribute("txd");
            String lod = xmlElem.GetAttribute("lod");
            bool isNewDlc;
            // A missing or unparsable attribute leaves the flag false.
            Boolean.TryParse(xmlElem.GetAttribute("isNewDlc"), out isNewDlc);
            LodLevel lodLevel;
            // When parsing fails, lodLevel stays at its default of 0, which is HD; a numeric
            // string such as "3" parses as SLOD2.
            Enum.TryParse<LodLevel>(lod, out lodLevel);
            // The relative path matches only Input elements inside direct Inputs children;
            // commented-out inputs are not elements and are skipped.
            XmlNodeList inputNodes = xmlElem.SelectNodes("Inputs/Input");
            DrawableDictionary drwDictionary = new DrawableDictionary(name, txd, lodLevel, isNewDlc);
            foreach (XmlNode inputNode in inputNodes)
            {
                // Every selected node is an Input element, so AssetInput.Create gets past its name
                // check here.
                AssetInput input = AssetInput.Create(branch, inputNode as XmlElement);
                drwDictionary.AddInput(input);
            }
            return (drwDictionary);
        }

        /// <summary>
        /// Converts the scene object's LOD level to this enum; HD through SLOD3 map to the values
        /// of the same name.
        /// </summary>
        public static LodLevel GetLodLevel(TargetObjectDef obj)
        {
            switch (obj.LODLevel)
            {
                case ObjectDef.LodLevel.HD: return LodLevel.HD;
                case ObjectDef.LodLevel.LOD: return LodLevel.LOD;
                case ObjectDef.LodLevel.SLOD1: return LodLevel.SLOD1;
                case ObjectDef.LodLevel.SLOD2: return LodLevel.SLOD2;
                case ObjectDef.LodLevel.SLOD3: return LodLevel.SLOD3;
                case ObjectDef.LodLevel.SLOD4: 
                default: return LodLevel.HD;
            }
        }
        #endregion // Static Methods
    } // DrawableDictionary
} // LORVIVIO.SceneXml.MapExport.AssetCombine
