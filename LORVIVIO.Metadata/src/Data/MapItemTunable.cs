/*
 * One key/value entry of a map tunable. The value is a tunable built for the map's element type,
 * and changes to the key or value go through SetPropertyValue. Serialise flattens the value's own
 * element into an "Item" element that carries a "key" attribute. Copying and comparison check the
 * key first and then defer to the value tunable. Parent inheritance is never offered for entries,
 * although the flag can still be stored.
 */
using System;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// One entry of a map: its key and its value tunable (written as an "Item" element with a
    /// "key" attribute).
    /// </summary>
    public class MapItemTunable : HierarchicalModelBase, ITunable, ITunableSerialisable
    {
        #region Fields
        private String m_key;
        private ITunable m_value;
        private bool? m_inheritParent = false;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// The map's element definition.
        /// </summary>
        [Browsable(false)]
        public IMember Definition { get; private set; }

        public String Key
        {
            get { return m_key; }
            set
            {
                SetPropertyValue(value, () => this.Key,
                    new PropertySetDelegate(delegate(Object newValue) { m_key = (String)newValue; }));
            }
        }

        public ITunable Value
        {
            get { return m_value; }
            set
            {
                SetPropertyValue(value, () => this.Value,
                    new PropertySetDelegate(delegate(Object newValue) { m_value = (ITunable)newValue; }));
            }
        }

        /// <summary>
        /// An entry is named by its key.
        /// </summary>
        public String Name
        {
            get { return m_key; }
        }

        public bool CanInheritParent
        {
            get { return false; }
        }

        public bool? InheritParent
        {
            get { return m_inheritParent; }
            set { m_inheritParent = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        public MapItemTunable(IMember def, IModel parent, String key)
            : base(parent)
        {
            this.Definition = def;
            // The key field is set directly, so construction goes around SetPropertyValue. Value
            // stays null until the owning map assigns it.
            m_key = key;
        }
        #endregion // Constructor(s)

        #region Public Methods
        public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement item = document.CreateElement("Item");
            TunableBase.SetXmlAttribute(document, item, "key", m_key);
            if (m_value is ITunableSerialisable)
            {
                XmlElement valueElement = (m_value as ITunableSerialisable).Serialise(document, false);
                // Copies the value element's attributes onto the item. An attribute named "key"
                // would replace the entry's key attribute already set.
                foreach (XmlAttribute attribute in valueElement.Attributes)
                    item.SetAttribute(attribute.Name, attribute.Value);
                // AppendChild moves each child out of valueElement, so the loop ends once that
                // element is empty. The value element's own name is dropped.
                while (valueElement.HasChildNodes)
                    item.AppendChild(valueElement.FirstChild);
            }
            return (item);
        }

        public String ToXmlString()
        {
            // An entry with no value yields empty text rather than null.
            return (null == m_value ? String.Empty : m_value.ToXmlString());
        }

        public void SerialiseWithoutChildren(XmlWriter writer)
        {
            writer.WriteStartElement("Item");
            writer.WriteAttributeString("key", m_key);
            // Writes only the empty Item element with its key; the value is not written.
            writer.WriteEndElement();
        }

        public void SetInheritParent(bool? newValue)
        {
            m_inheritParent = newValue;
            // Writes the field directly and raises the change notification here, whereas the
            // InheritParent setter raises none.
            OnPropertyChanged("InheritParent");
        }

        public void SetTunableValue(ITunable sourceTunable)
        {
            MapItemTunable source = (sourceTunable as MapItemTunable);
            if (null == source)
                return;
            // The key goes through its setter. The value is copied into the existing value tunable
            // rather than replaced, and is left untouched when either side has no value.
            this.Key = source.Key;
            if (null != m_value && null != source.Value)
                m_value.SetTunableValue(source.Value);
        }

        public bool HasSameValue(ITunable tunable)
        {
            MapItemTunable other = (tunable as MapItemTunable);
            // Keys are compared with ordinal string ==. Two entries with the same key and no value
            // both count as equal.
            return (null != other && other.Key == m_key &&
                (null == m_value ? null == other.Value : null != other.Value && m_value.HasSameValue(other.Value)));
        }
        #endregion // Public Methods
    } // MapItemTunable
}
