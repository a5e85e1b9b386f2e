/*
 * Reads an ITYP XML document and sorts its archetype entries by the type attribute on each
 * /CMapTypes/archetypes/Item. Load runs from either constructor, so every list is filled once, and
 * only there. The file name comes from /CMapTypes/name. CBaseArchetypeDef, CTimeArchetypeDef and
 * CMloArchetypeDef items each fill their own list of names. All three kinds also append
 * ArchetypeLite objects to one shared list.
 */
using LORVIVIO.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    /// <summary>
    /// Deserialise ITYP containing archetype definitions.
    /// </summary>
    public class SceneDeserialiserITYP
    {
        #region Properties
        /// <summary>
        /// Definition file name.
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// List of Archetypes defined within ITYP file.
        /// </summary>
        public IEnumerable<ArchetypeLite> ArchetypeObjects
        {
            // Returns the backing list itself rather than a copy, in the order Load appended base,
            // then time, then interior entries.
            get { return (m_lArchetypeObjects); }
        }
        private List<ArchetypeLite> m_lArchetypeObjects;

        /// <summary>
        /// List of Archetypes defined within ITYP file.
        /// </summary>
        public IEnumerable<String> Archetypes
        {
            get { return (m_lArchetypes); }
        }
        private List<String> m_lArchetypes;

        /// <summary>
        /// List of InteriorArchetypes defined within ITYP file.
        /// </summary>
        public IEnumerable<String> InteriorArchetypes
        {
            get { return (m_lInteriorArchetypes); }
        }
        private List<String> m_lInteriorArchetypes;

        /// <summary>
        /// List of TimeArchetypes defined within ITYP file.
        /// </summary>
        public IEnumerable<String> TimeArchetypes
        {
            get { return (m_lTimeArchetypes); }
        }
        private List<String> m_lTimeArchetypes;
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor; form IO.Stream.
        /// </summary>
        /// <param name="stream"></param>
        public SceneDeserialiserITYP(System.IO.Stream stream)
        {
            // The caller's stream is not disposed here, so the caller keeps ownership of it.
            Load(stream);
        }

        /// <summary>
        /// Constructor; from filename.
        /// </summary>
        /// <param name="filename"></param>
        public SceneDeserialiserITYP(String filename)
        {
            using (System.IO.FileStream fs = System.IO.File.OpenRead(filename))
            {
                // The file can close as soon as Load returns, because XDocument.Load has already
                // read the whole document into memory.
                Load(fs);
            }
        }
        #endregion // Constructors

        #region Private Methods
        /// <summary>
        /// Deserialise stream.
        /// </summary>
        /// <param name="stream"></param>
        private void Load(System.IO.Stream stream)
        {
            XDocument xmlDoc = XDocument.Load(stream);

            // Get definition File name
            XElement xmlElemName = xmlDoc.XPathSelectElement("/CMapTypes/name");
            // If the document has no name element, Name stays null instead of throwing.
            if (null != xmlElemName)
            {
                Name = xmlElemName.Value;
            }

            // CBaseArchetypeDef
            m_lArchetypeObjects = new List<ArchetypeLite>();
            // Each Item must carry a type attribute, because the filter reads its Value directly.
            // The result is the Item's name child element, not the Item itself.
            var xmlArchetypeElems = from xmlElem in xmlDoc.XPathSelectElements("/CMapTypes/archetypes/Item")
                                    where (xmlElem.Attribute("type").Value == "CBaseArchetypeDef")
                                    select (xmlElem.XPathSelectElement("name"));
            m_lArchetypes = new List<String>();
            // The query is deferred, so this line and the next each run the XPath selection again.
            // For two base items, both lists get two entries in the same document order.
            m_lArchetypes.AddRange(from xmlElem in xmlArchetypeElems select (xmlElem.Value));
            // ArchetypeLite is built from the name element, and every selected Item needs one,
            // since a missing name would give a null element here and on the line above.
            m_lArchetypeObjects.AddRange(from xmlElem in xmlArchetypeElems select (new ArchetypeLite(xmlElem)));

            // CTimeArchetypeDef
            var xmlTimeArchetypeElems = from xmlElem in xmlDoc.XPathSelectElements("/CMapTypes/archetypes/Item")
                                        where (xmlElem.Attribute("type").Value == "CTimeArchetypeDef")
                                        select (xmlElem.XPathSelectElement("name"));
            m_lTimeArchetypes = new List<String>();
            m_lTimeArchetypes.AddRange(from xmlElem in xmlTimeArchetypeElems select (xmlElem.Value));
            // Time archetypes go onto the end of the shared object list, after every base
            // archetype.
            m_lArchetypeObjects.AddRange(from xmlElem in xmlTimeArchetypeElems select (new ArchetypeLite(xmlElem)));

            // CMloArchetypeDef
            var xmlInteriorArchetypeElems = from xmlElem in xmlDoc.XPathSelectElements("/CMapTypes/archetypes/Item")
                                            where (xmlElem.Attribute("type").Value == "CMloArchetypeDef")
                                            select (xmlElem.XPathSelectElement("name"));
            m_lInteriorArchetypes = new List<String>();
            m_lInteriorArchetypes.AddRange(from xmlElem in xmlInteriorArchetypeElems select (xmlElem.Value));
            // Interior archetypes come last. Items whose type matches none of the three kinds
            // appear in no list.
            m_lArchetypeObjects.AddRange(from xmlElem in xmlInteriorArchetypeElems select (new ArchetypeLite(xmlElem)));
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5 namespace
