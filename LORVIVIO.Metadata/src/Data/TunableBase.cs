using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Base class of the single-value tunables: one instance of a structure member. A tunable
    /// reads itself from its XML element (Deserialise) and writes an element named after its
    /// member (Serialise); derived classes add their value.
    /// </summary>
    public abstract class TunableBase : HierarchicalModelBase, ITunable, ITunableSerialisable
    {
        #region Constants
        /// <summary>
        /// Selects the value attribute of a tunable element.
        /// </summary>
        protected static readonly XPathExpression XPATH_ATTR_VALUE = XPathExpression.Compile("@value");
        #endregion // Constants

        #region Member Data
        private IMember m_definition;
        private bool? m_inheritParent = false;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Member definition of this tunable.
        /// </summary>
        [DontRegister]
        [Browsable(false)]
        public IMember Definition
        {
            get { return m_definition; }
        }

        /// <summary>
        /// Tunable name: its member's name, or for a nameless member (an array element) the short
        /// type name.
        /// </summary>
        public virtual String Name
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
        /// Inheritance is available only inside a structure whose definition uses data
        /// inheritance.
        /// </summary>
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
        /// Constructor; from member definition.
        /// </summary>
        protected TunableBase(IMember def)
            : this(def, null)
        {
        }

        /// <summary>
        /// Constructor; from member definition and parent model.
        /// </summary>
        protected TunableBase(IMember def, IModel parent)
            : base(parent)
        {
            m_definition = def;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Read this tunable's value from its XML element.
        /// </summary>
        public virtual void Deserialise(XmlElement node)
        {
        }

        /// <summary>
        /// Create this tunable's XML element (named after the member, "Item" when nameless);
        /// derived classes add their value.
        /// </summary>
        public XmlElement Serialise(XmlDocument document, bool root)
        {
            String name = (null == m_definition ? null : m_definition.Name);
            return (document.CreateElement(String.IsNullOrEmpty(name) ? "Item" : name));
        }

        /// <summary>
        /// Value as text, as written in the XML.
        /// </summary>
        public abstract String ToXmlString();

        /// <summary>
        /// Write this tunable's element (attributes and text, no child elements).
        /// </summary>
        public virtual void SerialiseWithoutChildren(XmlWriter writer)
        {
            XmlDocument document = new XmlDocument();
            XmlElement element = (this as ITunableSerialisable).Serialise(document, false);
            writer.WriteStartElement(element.Name);
            foreach (XmlAttribute attribute in element.Attributes)
                writer.WriteAttributeString(attribute.Name, attribute.Value);
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlText)
                    writer.WriteString(child.Value);
            }
            writer.WriteEndElement();
        }

        public void SetInheritParent(bool? newValue)
        {
            InheritParent = newValue;
            OnPropertyChanged("InheritParent");
        }

        /// <summary>
        /// Copy the value of a tunable of the same type.
        /// </summary>
        public virtual void SetTunableValue(ITunable sourceTunable)
        {
            if (null == sourceTunable || sourceTunable.GetType() != GetType())
                return;
            PropertyInfo info = GetValueProperty();
            if (null != info && info.CanWrite)
                info.SetValue(this, info.GetValue(sourceTunable, null), null);
            InheritParent = sourceTunable.InheritParent;
        }

        /// <summary>
        /// Whether a tunable of the same type holds an equal value.
        /// </summary>
        public virtual bool HasSameValue(ITunable tunable)
        {
            if (null == tunable || tunable.GetType() != GetType())
                return (false);
            PropertyInfo info = GetValueProperty();
            if (null == info)
                return (ToXmlString() == tunable.ToXmlString());
            return (Object.Equals(info.GetValue(this, null), info.GetValue(tunable, null)));
        }

        /// <summary>
        /// Set (or add) an attribute on an element.
        /// </summary>
        public static void SetXmlAttribute(XmlDocument document, XmlElement element, String name, String value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value;
            element.Attributes.Append(attribute);
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Whether a value lies in the range of this tunable's definition.
        /// </summary>
        protected bool ValidateTunableRange<T>(T newValue)
        {
            ITunableRange<T> range = (this as ITunableRange<T>);
            if (null == range)
                return (true);
            Comparer<T> comparer = Comparer<T>.Default;
            return (comparer.Compare(newValue, range.Minimum) >= 0 && comparer.Compare(newValue, range.Maximum) <= 0);
        }
        #endregion // Protected Methods

        #region Private Methods
        private PropertyInfo GetValueProperty()
        {
            return (GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) ??
                GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance));
        }
        #endregion // Private Methods
    } // TunableBase
}
