/*
 * Map tunable holding an ordered list of key/value entries for a map member. Deserialise reads
 * "Item" elements one at a time from a forward-only XmlReader and has the factory build each
 * value. Add creates an entry whose value comes from TunableFactory. Serialise writes one element
 * named after the member, with one "Item" per entry. Copying replaces every entry, comparison goes
 * by position, and parent inheritance is offered only inside a structure whose definition uses
 * data inheritance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Map Tunable: keyed entries ("Item" elements with a "key" attribute) in file order.
    /// </summary>
    public class MapTunable : HierarchicalModelBase, ITunable, ITunableSerialisable, IEnumerable<MapItemTunable>
    {
        #region Fields
        private List<MapItemTunable> m_items;
        private bool? m_inheritParent = false;
        #endregion // Fields

        #region Properties
        [DontRegister]
        [Browsable(false)]
        public IMember Definition { get; private set; }

        public String Name
        {
            // With no definition the name is empty, and Serialise then falls back to "Item".
            get { return (null == Definition ? String.Empty : Definition.Name); }
        }

        /// <summary>
        /// Map entries.
        /// </summary>
        public List<MapItemTunable> Items
        {
            // Returns the live list. Editing it directly raises no Items notification, unlike Add.
            get { return m_items; }
        }

        public bool CanInheritParent
        {
            get
            {
                StructureTunable parent = (ParentModel as StructureTunable);
                StructMember def = (null == parent ? null : parent.Definition as StructMember);
                // True only when the parent is a StructureTunable whose StructMember definition
                // has UsesDataInheritance set to true. A map with any other parent, or no parent,
                // gets false.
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
        /// Constructor; an empty map.
        /// </summary>
        public MapTunable(MapMember def, IModel parent)
            : base(parent)
        {
            this.Definition = def;
            m_items = new List<MapItemTunable>();
        }

        /// <summary>
        /// Constructor; from the map element the reader is on. The reader is left past the
        /// element.
        /// </summary>
        public MapTunable(MapMember def, IModel parent, XmlReader reader, XmlTunableFactory factory)
            : this(def, parent)
        {
            Deserialise(reader, factory);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Read the entries from the map element the reader is on.
        /// </summary>
        public void Deserialise(XmlReader reader, XmlTunableFactory factory)
        {
            MapMember def = (this.Definition as MapMember);
            // IsEmptyElement must be read before ReadStartElement moves the reader. For an empty
            // map element there is no end tag to consume, so the method returns at once.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // MoveToContent skips whitespace and comments, and the loop stops at the map's end tag
            // or at end of input. Every pass must advance the reader, so the factory has to leave
            // it past each Item, or the same element would be read again.
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                // Non-Item elements, or every element when the map has no element type, are
                // skipped together with their children.
                if (null == def.ElementType || "Item" != reader.LocalName)
                {
                    reader.Skip();
                    continue;
                }
                // A missing key attribute gives a null key.
                MapItemTunable item = new MapItemTunable(def.ElementType, this, reader.GetAttribute("key"));
                item.Value = factory.Create(item, def.ElementType, reader);
                // Entries whose value the factory could not build are dropped, so Items can hold
                // fewer entries than the file has.
                if (null != item.Value)
                    m_items.Add(item);
            }
            // The end tag is consumed only when the loop stopped on one; at end of input the
            // method returns without error.
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Add an entry with the element type's default value.
        /// </summary>
        public MapItemTunable Add(String key)
        {
            MapMember def = (this.Definition as MapMember);
            MapItemTunable item = new MapItemTunable(def.ElementType, this, key);
            item.Value = TunableFactory.Create(item, def.ElementType);
            m_items.Add(item);
            OnPropertyChanged("Items");
            return (item);
        }

        public XmlElement Serialise(XmlDocument document, bool root)
        {
            // A map with no name is written as "Item", matching SerialiseWithoutChildren.
            String name = (String.IsNullOrEmpty(this.Name) ? "Item" : this.Name);
            XmlElement element = document.CreateElement(name);
            foreach (MapItemTunable item in m_items)
                element.AppendChild(item.Serialise(document, false));
            return (element);
        }

        public String ToXmlString()
        {
            // A map has no scalar text; its content is written only by Serialise.
            return (String.Empty);
        }

        public void SerialiseWithoutChildren(XmlWriter writer)
        {
            writer.WriteStartElement(String.IsNullOrEmpty(this.Name) ? "Item" : this.Name);
            writer.WriteEndElement();
        }

        public void SetInheritParent(bool? newValue)
        {
            // Goes through the property setter, unlike MapItemTunable.SetInheritParent, which
            // writes the field directly.
            InheritParent = newValue;
            OnPropertyChanged("InheritParent");
        }

        /// <summary>
        /// Replace the entries by copies of another map's entries.
        /// </summary>
        public void SetTunableValue(ITunable sourceTunable)
        {
            MapTunable source = (sourceTunable as MapTunable);
            // Copies only between maps that share the same definition object, compared by
            // reference. Any other source leaves this map unchanged.
            if (null == source || source.Definition != this.Definition)
                return;
            // Each Add below raises its own Items notification. For example, a source with keys
            // "a" and "b" gives two notifications and no separate one for the clear.
            m_items.Clear();
            foreach (MapItemTunable sourceItem in source.Items)
            {
                // New entries are made with default values, and each source value is then copied
                // into them, so the source's entry objects are never reused.
                MapItemTunable item = Add(sourceItem.Key);
                if (null != item.Value && null != sourceItem.Value)
                    item.Value.SetTunableValue(sourceItem.Value);
            }
            InheritParent = source.InheritParent;
        }

        public bool HasSameValue(ITunable tunable)
        {
            MapTunable other = (tunable as MapTunable);
            // Comparison goes by position, so the same entries in another order compare unequal.
            // InheritParent is not compared.
            if (null == other || other.Items.Count != m_items.Count)
                return (false);
            for (int i = 0; i < m_items.Count; ++i)
            {
                if (!m_items[i].HasSameValue(other.Items[i]))
                    return (false);
            }
            return (true);
        }
        #endregion // Public Methods

        #region IEnumerable Interface
        public IEnumerator<MapItemTunable> GetEnumerator()
        {
            // Changing the list through Add or SetTunableValue while enumerating makes the List<T>
            // enumerator throw.
            return (m_items.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }
        #endregion // IEnumerable Interface
    } // MapTunable
}
