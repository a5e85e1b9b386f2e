/*
 * Holds one pointer member's value and moves it between XML and the editor model. An owning
 * pointer stores a nested StructureTunable whose structure is picked by the "type" attribute
 * through the definition's dictionary. A reference pointer stores the "ref" text. Deserialise
 * reads from an XmlReader and leaves it past the element. Serialise builds a DOM element and moves
 * the nested structure's children into it, so each pointer is one flat element either way.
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
    /// Pointer Tunable. An owning pointer's Value is the pointed-to StructureTunable (written
    /// inline with a "type" attribute naming its structure, "NULL" when null); a reference
    /// pointer's Value is the referenced name (written as a "ref" attribute).
    /// </summary>
    public class PointerTunable : TunableBase, ITunableSerialisable
    {
        #region Fields
        /// <summary>
        /// Null, a StructureTunable for an owning pointer, or a String name for a reference
        /// pointer.
        /// </summary>
        private Object m_value;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Pointed-to tunable, referenced name, or null.
        /// </summary>
        [Category("Pointer"), Description("Pointer value.")]
        public Object Value
        {
            get { return m_value; }
            set
            {
                // Outside writes go through SetPropertyValue, which is given the property
                // expression and a delegate that stores into m_value; Deserialise writes the field
                // directly instead.
                SetPropertyValue(value, () => this.Value,
                    new PropertySetDelegate(delegate(Object newValue) { m_value = newValue; }));
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; a null pointer.
        /// </summary>
        public PointerTunable(PointerMember def, IModel parent)
            : base(def, parent)
        {
        }

        /// <summary>
        /// Constructor; from the pointer element the reader is on. The reader is left past the
        /// element.
        /// </summary>
        public PointerTunable(PointerMember def, IModel parent, XmlReader reader, XmlTunableFactory factory)
            : base(def, parent)
        {
            Deserialise(reader, factory);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Read the pointer from the element the reader is on.
        /// </summary>
        public void Deserialise(XmlReader reader, XmlTunableFactory factory)
        {
            PointerMember def = (Definition as PointerMember);
            if (def.IsReference())
            {
                String reference = reader.GetAttribute("ref");
                // A missing attribute and the literal "NULL" both give a null reference.
                m_value = (null == reference || "NULL" == reference ? null : reference);
                // Skip also passes any children, so the caller continues at the next sibling.
                reader.Skip();
                return;
            }

            // Only owning pointers reach here; an absent attribute leaves the declared ObjectType
            // in use.
            String type = reader.GetAttribute("type");
            if ("NULL" == type)
            {
                m_value = null;
                reader.Skip();
                return;
            }

            Structure structure = def.ObjectType;
            if (!String.IsNullOrEmpty(type) && null != def.Dictionary)
            {
                Structure derived;
                // The attribute is converted to a friendly name before the lookup. When a
                // structure is found under that name it replaces the declared one; otherwise the
                // declared one is kept with a warning.
                if (def.Dictionary.TryGetValue(Namespace.ConvertDataTypeToFriendlyName(type), out derived))
                    structure = derived;
                else
                    Metadata.Log.Warning("Pointer type '{0}' is not defined; '{1}' is used.", type, def.ObjectTypeName);
            }
            // Reached when neither ObjectType nor the lookup gave a structure; the element is
            // still skipped so the reader ends past it.
            if (null == structure)
            {
                Metadata.Log.Error("Pointer '{0}' has no structure definition; its data is skipped.", def.Name);
                m_value = null;
                reader.Skip();
                return;
            }
            // The nested tunable consumes the rest of the element from the reader and takes this
            // pointer as its parent.
            m_value = new StructureTunable(new StructMember(structure, def.ParentStructure), this, reader, factory);
        }

        /// <summary>
        /// Serialise the pointer as its own element.
        /// </summary>
        new public XmlElement Serialise(XmlDocument document, bool root)
        {
            XmlElement element = base.Serialise(document, root);
            PointerMember def = (Definition as PointerMember);
            if (def.IsReference())
            {
                String reference = (null == m_value ? null : m_value.ToString());
                // Null, empty or whitespace names are all written as "NULL", which Deserialise
                // reads back as null.
                SetXmlAttribute(document, element, "ref", String.IsNullOrWhiteSpace(reference) ? "NULL" : reference);
            }
            else if (m_value is StructureTunable)
            {
                StructureTunable target = (m_value as StructureTunable);
                SetXmlAttribute(document, element, "type", (target.Definition as StructMember).TypeName);
                // The target is serialised only to take its content; attributes on targetElement
                // are not copied.
                XmlElement targetElement = target.Serialise(document, false);
                // AppendChild removes each node from targetElement, so FirstChild advances until
                // it is empty and order is kept.
                while (targetElement.HasChildNodes)
                    element.AppendChild(targetElement.FirstChild);
            }
            else if (m_value is String)
            {
                SetXmlAttribute(document, element, "type", m_value as String);
            }
            else
            {
                SetXmlAttribute(document, element, "type", "NULL");
            }
            return (element);
        }

        public override String ToXmlString()
        {
            return (null == m_value ? "NULL" : m_value.ToString());
        }

        public override void SetTunableValue(ITunable sourceTunable)
        {
            PointerTunable source = (sourceTunable as PointerTunable);
            if (null == source)
                return;
            // An owned target is deep-copied into a new StructureTunable parented here, so later
            // edits to one pointer's target leave the other's alone.
            if (source.Value is StructureTunable)
            {
                StructureTunable sourceTarget = (source.Value as StructureTunable);
                StructureTunable target = new StructureTunable(sourceTarget.Definition as StructMember, this);
                target.SetTunableValue(sourceTarget);
                this.Value = target;
            }
            else
            {
                this.Value = source.Value;
            }
            InheritParent = source.InheritParent;
        }

        public override bool HasSameValue(ITunable tunable)
        {
            PointerTunable other = (tunable as PointerTunable);
            if (null == other)
                return (false);
            // Nested tunables compare by content; if only this side holds a tunable, the result is
            // false.
            if (m_value is ITunable)
                return (other.Value is ITunable && (m_value as ITunable).HasSameValue(other.Value as ITunable));
            // Strings compare by text, and two nulls count as equal.
            return (Object.Equals(m_value, other.Value));
        }
        #endregion // Public Methods
    } // PointerTunable
}
