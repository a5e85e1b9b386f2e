using System;
using System.Xml;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.SceneXml.MapExport.AssetCombine
{
    /// <summary>
    /// Combined texture dictionary output: a named texture dictionary built from the
    /// texture dictionaries of its inputs.
    /// </summary>
    public class TextureDictionary : AssetOutput
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        public TextureDictionary(String name)
            : base(name)
        {
        }

        /// <summary>
        /// Constructor; a dictionary exported as new content or not, and holding new TXDs or not.
        /// </summary>
        public TextureDictionary(String name, bool isNewDlc, bool isNewTxd = false)
            : base(name)
        {
            this.IsNewDlc = isNewDlc;
            this.IsNewTxd = isNewTxd;
        }

        /// <summary>
        /// Whether the dictionary is exported as new (DLC) content.
        /// </summary>
        public bool IsNewDlc { get; private set; }

        /// <summary>
        /// Whether the dictionary holds new TXDs.
        /// </summary>
        public bool IsNewTxd { get; private set; }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// XML serialisation.
        /// </summary>
        public override XmlElement ToXml(XmlDocument xmlDoc, bool projectIsDlc)
        {
            return (this.ToXml(xmlDoc, "TextureDictionary", projectIsDlc));
        }

        /// <summary>
        /// XML serialisation; for DLC projects inputs that are not new DLC are written as
        /// comments, as for drawable dictionaries.
        /// </summary>
        protected override XmlElement ToXml(XmlDocument xmlDoc, String name, bool projectIsDlc)
        {
            XmlElement elem = xmlDoc.CreateElement(name);
            elem.SetAttribute("name", this.Name);
            XmlElement inputsElem = xmlDoc.CreateElement("Inputs");
            foreach (AssetInput input in this.Inputs)
            {
                XmlElement inputElem = input.ToXml(xmlDoc);
                inputsElem.AppendChild(inputElem);
                if (projectIsDlc && !input.IsNewDLC)
                    inputsElem.ReplaceChild(xmlDoc.CreateComment(inputElem.OuterXml), inputElem);
            }
            elem.AppendChild(inputsElem);
            return (elem);
        }
        #endregion // Public Methods

        #region Static Methods
        /// <summary>
        /// Create from a XmlElement.
        /// </summary>
        public static TextureDictionary Create(IBranch branch, XmlElement xmlElem)
        {
            if (!xmlElem.Name.Equals("TextureDictionary"))
            {
                Log.Log__Error("Invalid XML constructing TextureDictionary ({0}).", xmlElem.Name);
                return (null);
            }

            TextureDictionary txd = new TextureDictionary(xmlElem.GetAttribute("name"));
            foreach (XmlNode inputNode in xmlElem.SelectNodes("Inputs/Input"))
                txd.AddInput(AssetInput.Create(branch, inputNode as XmlElement));
            return (txd);
        }
        #endregion // Static Methods
    }

} // LORVIVIO.SceneXml.MapExport.AssetCombine namespace
