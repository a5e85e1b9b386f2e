using System;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Very basic representation of an inputs.xml data; this is just to avoid pulling in
    /// the metadata dependencies into the core mapexport assemblies for us to be simple
    /// and managed code.  The full representation should be context specific to a project
    /// and in the project map export directory.
    /// </summary>
    public class ArchetypeLite
    {
        /// <summary>
        /// Archetype name.
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Archetype texture dictionary name.
        /// </summary>
        public String TXD
        {
            get;
            private set;
        }

        public String ModelDictionary
        {
            get;
            private set;
        }

        public String PhysicsDictionary
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor from an XmlElement (standard inputs.xml format).
        /// </summary>
        /// <param name="xmlArchetypeElem"></param>
        public ArchetypeLite(XElement xmlArchetypeElem)
        {
            // Missing elements become empty strings, never null, and present values are lowercased
            // so names compare case-insensitively.
            XElement nameElem = xmlArchetypeElem.Element("name");
            if (null != nameElem)
                this.Name = nameElem.Value.ToLower();
            else
                this.Name = String.Empty;

            XElement txdElem = xmlArchetypeElem.Element("textureDictionary");
            if (null != txdElem)
                this.TXD = txdElem.Value.ToLower();
            else
                this.TXD = String.Empty;

            XElement modelDictElem = xmlArchetypeElem.Element("drawableDictionary");
            // Only this element also maps an empty value to String.Empty explicitly. For the
            // others an empty element already yields an empty string.
            if (null != modelDictElem && !String.IsNullOrEmpty(modelDictElem.Value))
                this.ModelDictionary = modelDictElem.Value.ToLower();
            else
                this.ModelDictionary = String.Empty;

            XElement physicsDictElem = xmlArchetypeElem.Element("physicsDictionary");
            if (null != physicsDictElem)
                this.PhysicsDictionary = physicsDictElem.Value.ToLower();
            else
                this.PhysicsDictionary = String.Empty;
        }

        public override string ToString()
        {
            return this.Name;
        }

    } // ArchetypeLite
} // LORVIVIO.SceneXml.MapExport
