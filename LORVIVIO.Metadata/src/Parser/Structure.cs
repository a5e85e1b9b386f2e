using System;
using System.Collections.Generic;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Structure definition: one structdef element of a PSC file, with its members in definition
    /// order. A structure may derive from a base structure; the base is linked, and the members of
    /// each member type resolved, by Postprocess once every definition file has loaded.
    /// </summary>
    public class Structure
    {
        #region Constants
        private static readonly String ATTR_TYPE = "type";
        private static readonly String ATTR_BASE = "base";
        private static readonly String ATTR_UI_LIVEEDIT = "ui_liveedit";
        private static readonly String ATTR_USES_DI = "usesDI";
        #endregion // Constants

        #region Member Data
        private List<Structure> m_descendants;
        private bool m_postProcessed;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Dictionary this structure was loaded into.
        /// </summary>
        public StructureDictionary Dictionary { get; private set; }

        /// <summary>
        /// Full data type name, e.g. "rage::Foo".
        /// </summary>
        public String DataType { get; private set; }

        /// <summary>
        /// Short data type name, e.g. "Foo".
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Base structure data type name (empty when there is none).
        /// </summary>
        public String BaseDataType { get; private set; }

        /// <summary>
        /// Base structure; set by Postprocess.
        /// </summary>
        public Structure Base { get; private set; }

        /// <summary>
        /// Members declared by this structure (not its bases), by name, in definition order.
        /// </summary>
        public Dictionary<String, IMember> Members { get; private set; }

        /// <summary>
        /// Structures that derive directly from this one; set by Postprocess.
        /// </summary>
        public IEnumerable<Structure> ImmediateDescendants
        {
            get { return m_descendants; }
        }

        /// <summary>
        /// Source filename of this structure definition.
        /// </summary>
        public String Filename { get; private set; }

        /// <summary>
        /// Line number of the structdef element.
        /// </summary>
        public int LineNumber { get; private set; }

        /// <summary>
        /// Whether members can be edited live (members inherit it unless they say otherwise).
        /// </summary>
        public bool CanLiveEdit { get; private set; }

        /// <summary>
        /// Whether instances of this structure use data inheritance.
        /// </summary>
        public bool? UsesDataInheritance { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; an empty structure of the given data type.
        /// </summary>
        public Structure(StructureDictionary dictionary, String dataType)
        {
            this.Dictionary = dictionary;
            this.DataType = Namespace.ConvertDataTypeToFriendlyName(dataType);
            this.Name = Namespace.GetShortName(dataType);
            this.BaseDataType = String.Empty;
            this.Members = new Dictionary<String, IMember>();
            this.m_descendants = new List<Structure>();
            this.Filename = String.Empty;
            this.CanLiveEdit = true;
            this.UsesDataInheritance = false;
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Create a structure from the structdef element the reader is on; the reader is left
        /// past the element.
        /// </summary>
        public static Structure Create(StructureDictionary dictionary, IBranch branch, String filename, XmlTextReader reader)
        {
            String type = reader.GetAttribute(ATTR_TYPE);
            Structure structure = new Structure(dictionary, String.IsNullOrWhiteSpace(type) ? "NULL" : type);
            structure.Filename = filename;
            structure.LineNumber = reader.LineNumber;

            String baseType = reader.GetAttribute(ATTR_BASE);
            if (!String.IsNullOrWhiteSpace(baseType))
                structure.BaseDataType = Namespace.ConvertDataTypeToFriendlyName(baseType);

            bool flag;
            if (Boolean.TryParse(reader.GetAttribute(ATTR_UI_LIVEEDIT), out flag))
                structure.CanLiveEdit = flag;
            if (Boolean.TryParse(reader.GetAttribute(ATTR_USES_DI), out flag))
                structure.UsesDataInheritance = flag;

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return (structure);
            }

            reader.ReadStartElement();
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                IMember member = MemberFactory.Create(branch, structure, reader);
                if (null == member)
                    continue;

                if (structure.Members.ContainsKey(member.Name))
                    dictionary.AddError(String.Format(SR.StructDuplicateMember, member.Name, filename, member.LineNumber));
                else
                    structure.Members.Add(member.Name, member);
            }
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
            return (structure);
        }

        /// <summary>
        /// Post-process every structure of a dictionary with one shared type lookup.
        /// </summary>
        internal static void PostprocessAll(StructureDictionary defDict)
        {
            Dictionary<int, Object> lookup = CreateLookup(defDict);
            foreach (Structure structure in defDict.Structures)
                structure.Postprocess(defDict, ref lookup);
        }

        /// <summary>
        /// Structures and enumerations of a dictionary keyed by the hash code of their data type
        /// name, as the members look them up.
        /// </summary>
        internal static Dictionary<int, Object> CreateLookup(StructureDictionary defDict)
        {
            Dictionary<int, Object> lookup = new Dictionary<int, Object>();
            foreach (KeyValuePair<String, Enumeration> kvp in defDict.Enumerations)
                lookup[kvp.Key.GetHashCode()] = kvp.Value;
            foreach (KeyValuePair<String, Structure> kvp in defDict)
                lookup[kvp.Key.GetHashCode()] = kvp.Value;
            return (lookup);
        }
        #endregion // Static Methods

        #region Public Methods
        /// <summary>
        /// Link this structure to its base and resolve its members' types.
        /// </summary>
        public void Postprocess(StructureDictionary defDict)
        {
            if (m_postProcessed)
                return;
            Dictionary<int, Object> lookup = CreateLookup(defDict);
            Postprocess(defDict, ref lookup);
        }

        /// <summary>
        /// Whether this structure is the given structure or derives from it.
        /// </summary>
        public bool IsA(Structure structure)
        {
            for (Structure s = this; null != s; s = s.Base)
            {
                if (s == structure)
                    return (true);
            }
            return (false);
        }

        /// <summary>
        /// Every member of this structure, the base structures' first, in definition order.
        /// </summary>
        public IEnumerable<IMember> GetAllMembers()
        {
            List<Structure> chain = new List<Structure>();
            for (Structure s = this; null != s && !chain.Contains(s); s = s.Base)
                chain.Insert(0, s);
            foreach (Structure s in chain)
            {
                foreach (IMember member in s.Members.Values)
                    yield return (member);
            }
        }

        /// <summary>
        /// Find a member by name in this structure or its bases.
        /// </summary>
        public IMember FindMember(String name)
        {
            for (Structure s = this; null != s; s = s.Base)
            {
                IMember member;
                if (s.Members.TryGetValue(name, out member))
                    return (member);
            }
            return (null);
        }

        public override String ToString()
        {
            return (this.DataType);
        }
        #endregion // Public Methods

        #region Private Methods
        private void Postprocess(StructureDictionary defDict, ref Dictionary<int, Object> lookup)
        {
            if (m_postProcessed)
                return;
            m_postProcessed = true;

            if (!String.IsNullOrEmpty(this.BaseDataType))
            {
                Object baseObject;
                if (lookup.TryGetValue(this.BaseDataType.GetHashCode(), out baseObject) && baseObject is Structure)
                {
                    this.Base = (baseObject as Structure);
                    lock (this.Base.m_descendants)
                    {
                        if (!this.Base.m_descendants.Contains(this))
                            this.Base.m_descendants.Add(this);
                    }
                }
                else if (null != this.Dictionary)
                {
                    this.Dictionary.AddError(String.Format(SR.StructUnresolvedRef, this.BaseDataType, this.Filename, this.LineNumber));
                }
            }

            foreach (IMember member in this.Members.Values)
                member.Postprocess(defDict, ref lookup);
        }
        #endregion // Private Methods
    } // Structure

} // LORVIVIO.Metadata.Parser namespace
