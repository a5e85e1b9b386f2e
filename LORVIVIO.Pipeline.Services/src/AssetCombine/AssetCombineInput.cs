/*
 * Holds one scene input of a combine task (scene XML path, zip path, scene type and DLC flag) and
 * converts it to and from an Input element. Each value is stored as an attribute. The XElement
 * constructor reads exactly what ToXElement writes, using the same attribute-name constants.
 */
using System;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.AssetCombine
{
    public class AssetCombineInput
    {
        /// <summary> The xml pathname series data name. </summary>
        private const string xmlPathnameElementName_ = "xmlPathname";

        /// <summary> The zip pathname series data name. </summary>
        private const string zipPathnameElementName_ = "zipPathname";

        /// <summary> The scene type series data name. </summary>
        private const string sceneTypeElementName_ = "sceneType";

        /// <summary> The is dlc series data name. </summary>
        private const string isDlcElementName_ = "isDLC";

        public string SceneXmlPathname { get; private set; }
        public string ZipPathname { get; private set; }
        
        public string SceneType { get; private set; }
        public bool IsDLC { get; private set; }
        
        public AssetCombineInput(string sceneXmlPathname, string zipPathname, string sceneType, bool isDLC)
        {
            this.SceneXmlPathname = sceneXmlPathname;
            this.ZipPathname = zipPathname;
            this.SceneType = sceneType;
            this.IsDLC = isDLC;
        }

        public AssetCombineInput(XElement element)
        {
            // The xmlPathname, zipPathname, sceneType and isDLC attributes are all required. If
            // one is missing, Attribute returns null and reading Value throws.
            this.SceneXmlPathname = element.Attribute(xmlPathnameElementName_).Value;
            this.ZipPathname = element.Attribute(zipPathnameElementName_).Value;
            this.SceneType = element.Attribute(sceneTypeElementName_).Value;
            bool isDLC = false;
            // A value TryParse rejects, such as "yes", leaves IsDLC false instead of throwing.
            // TryParse ignores case, and ToXElement writes the bool as "true" or "false", so the
            // round trip keeps it.
            if (Boolean.TryParse(element.Attribute(isDlcElementName_).Value, out isDLC))
            {
                this.IsDLC = isDLC;
            }
        }

        public XElement ToXElement()
        {
            return new XElement("Input",
                new XAttribute(xmlPathnameElementName_, this.SceneXmlPathname),
                new XAttribute(zipPathnameElementName_, this.ZipPathname),
                new XAttribute(sceneTypeElementName_, this.SceneType),
                new XAttribute(isDlcElementName_, this.IsDLC));
        }
    }
}
