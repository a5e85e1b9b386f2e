using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Structure Tunable: one instance of a structure, holding a tunable per member (base
    /// structure members first) by member name. Without a definition it is a plain named
    /// container (a file's root set).
    /// </summary>
    public class StructureTunable :
        HierarchicalModelBase,
        ITunableStructure,
        ITunableSerialisable
    {
        #region Fields
        private IMember m_definition;
        private Dictionary<String, ITunable> m_members;
        private bool? m_inheritParent = false;
        #endregion // Fields

        #region Properties
        [DontRegister]
        [Browsable(false)]
        public IMember Definition
        {
            get { return m_definition; }
        }

        /// <summary>
        /// Member name, or the structure's short type name for a nameless member.
        /// </summary>
        public String Name
        {
            get
            {
                if (null == m_definition)
                    return (String.Empty);
                if (!String.IsNullOrEmpty(m_definition.Name))
                    return (m_definition.Name);
                return (String.IsNullOrEmpty(m_definition.FriendlyTypeName) ? String.Empty :
                    Namespace.GetShortName(m_definition.FriendlyTypeName));
            }
        }

        /// <summary>
        /// Member tunables by name.
        /// </summary>
        [Browsable(false)]
        public Dictionary<String, ITunable> Members
        {
            get { return m_members; }
        }

        public IEnumerable<ITunable> Values
        {
            get { return m_members.Values; }
        }

        public ITunable this[String name]
        {
            get { return m_members[name]; }
            set { m_members[name] = value; }
        }

        public bool CanInheritParent
        {
            get
            {
                StructureTunable parent = (ParentModel as StructureTunable);
                StructMember def = (null == parent ? null : parent.Definition as StructMember);
                return (null != def && null != def.Definition && def.Definition.UsesDataInheritance == true);
            }
        }

        public bool? InheritParent
        {
            get { return m_inheritParent; }
            set
            {
                SetPropertyValue(value, () => this.InheritParent,
                    new PropertySetDelegate(delegate(Object newValue) { m_inheritParent = (bool?)newValue; }));
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; an empty container.
        /// </summary>
        public StructureTunable(IModel parent)
            : base(parent)
        {
            m_members = new Dictionary<String, ITunable>();
        }

        /// <summary>
        /// Constructor; an instance holding each member's default tunable.
        /// </summary>
        public StructureTunable(StructMember def, IModel parent)
            : this(parent)
        {
            m_definition = def;
            if (null == def.Definition)
                return;

            foreach (IMember member in def.Definition.GetAllMembers())
            {
                ITunable tunable = TunableFactory.Create(this, member);
                if (null != tunable)
                    m_members[member.Name] = tunable;
            }
        }

        /// <summary>
        /// Constructor; an instance read from the structure element the reader is on (members
        /// not in the element keep their defaults). The reader is left past the element.
        /// </summary>
        public StructureTunable(StructMember def, IModel parent, XmlReader reader, XmlTunableFactory factory)
            : this(def, parent)
        {
            Deserialise(reader, factory);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Read member tunables from the structure element the reader is on.
        /// </summary>
        public void Deserialise(XmlReader reader, XmlTunableFactory factory)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            Structure structure = (null == m_definition ? null : (m_definition as StructMember).Definition);
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                IMember member = (null == structure ? null : structure.FindMember(reader.LocalName));
                ITunable tunable = (null == member ? null : factory.Create(this, member, reader));
                if (null == tunable)
                {
                    if (null != member)
                        continue;
                    Metadata.Log.Warning("Element '{0}' is not a member of structure '{1}'; it is skipped.",
                        reader.LocalName, (null == structure ? "" : structure.DataType));
                    reader.Skip();
                    continue;
                }
                m_members[member.Name] = tunable;
            }
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Serialise this structure: a root element is named after the data type, any other after
        /// the member ("Item" when nameless). Members that inherit their parent's value are left out.
        /// </summary>
        public XmlElement Serialise(XmlDocument document, bool root)
        {
            String name;
            StructMember def = (m_definition as StructMember);
            if (root && null != def)
                name = XmlEscape.EscapeDataTypeString(def.FriendlyTypeName);
            else
                name = ((null == m_definition || String.IsNullOrEmpty(m_definition.Name)) ? "Item" : m_definition.Name);

            XmlElement element = document.CreateElement(name);
            foreach (ITunable child in m_members.Values)
            {
                if (child.InheritParent == true)
                    continue;
                Debug.Assert(child is ITunableSerialisable, "Unsupported ITunable, its not serialisable (internal error).");
                if (!(child is ITunableSerialisable))
                    continue;
                element.AppendChild((child as ITunableSerialisable).Serialise(document, false));
            }
            return (element);
        }

        public void Add(String name, ITunable tunable)
        {
            m_members.Add(name, tunable);
        }

        public void Clear()
        {
            m_members.Clear();
        }

        public bool ContainsKey(String name)
        {
            return (m_members.ContainsKey(name));
        }

        /// <summary>
        /// A structure has no single-value text form.
        /// </summary>
        public String ToXmlString()
        {
            return (String.Empty);
        }

        public void SerialiseWithoutChildren(XmlWriter writer)
        {
            String name = ((null == m_definition || String.IsNullOrEmpty(m_definition.Name)) ? "Item" : m_definition.Name);
            writer.WriteStartElement(name);
            writer.WriteEndElement();
        }

        public void SetInheritParent(bool? newValue)
        {
            InheritParent = newValue;
            OnPropertyChanged("InheritParent");
        }

        /// <summary>
        /// Copy the values of the members both structures hold.
        /// </summary>
        public void SetTunableValue(ITunable sourceTunable)
        {
            StructureTunable source = (sourceTunable as StructureTunable);
            if (null == source)
                return;
            foreach (KeyValuePair<String, ITunable> kvp in source.m_members)
            {
                ITunable tunable;
                if (m_members.TryGetValue(kvp.Key, out tunable))
                    tunable.SetTunableValue(kvp.Value);
            }
            InheritParent = source.InheritParent;
        }

        /// <summary>
        /// Same members with the same values.
        /// </summary>
        public bool HasSameValue(ITunable tunable)
        {
            StructureTunable other = (tunable as StructureTunable);
            if (null == other || other.m_members.Count != m_members.Count)
                return (false);
            foreach (KeyValuePair<String, ITunable> kvp in m_members)
            {
                ITunable otherTunable;
                if (!other.m_members.TryGetValue(kvp.Key, out otherTunable) || !kvp.Value.HasSameValue(otherTunable))
                    return (false);
            }
            return (true);
        }
        #endregion // Public Methods

        #region IEnumerable Interface
        public IEnumerator<KeyValuePair<String, ITunable>> GetEnumerator()
        {
            return (m_members.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }
        #endregion // IEnumerable Interface
    } // StructureTunable
}
