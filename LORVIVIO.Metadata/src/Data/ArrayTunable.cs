/*
 * Holds one array-typed metadata value as an ordered list of element tunables and converts it to
 * and from XML. Elements come either from the array definition's Size, as default tunables made by
 * TunableFactory, or from an XmlReader, where the layout depends on the element type:
 * whitespace-separated text for plain scalars, Item children for bitsets and enums, grouped
 * component text for vectors, and factory-built child elements otherwise. Serialise builds an
 * XmlElement with a layout chosen per element type and adds a content attribute to text-based
 * arrays. The list-editing methods raise CollectionChanged; edits made through Items directly do
 * not.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Collections;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Util;
using System.Diagnostics;
using System.Xml;

namespace LORVIVIO.Metadata.Data
{

    /// <summary>
    /// View model for the array metadata member.
    /// </summary>
    public class ArrayTunable :
        HierarchicalModelBase,
        ITunableArray,
        ITunableSerialisable
    {
        #region Events

        /// <summary>
        /// Raised only by this class's Add, Remove, RemoveAt, Insert and Clear, with this array as
        /// sender; the indexer setter, Move and SetTunableValue change the list without raising it.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion // Events

        #region Fields

        /// <summary>
        /// The private field used for the Definition property.
        /// </summary>
        private IMember m_definition;

        /// <summary>
        /// The private field used for the Name property.
        /// </summary>
        private string m_name;

        /// <summary>
        /// The private field used for the Items property.
        /// </summary>
        private ModelObservableCollection<ITunable> m_Items;

        /// <summary>
        /// Starts as false; SetTunableValue copies it from the source array along with the items.
        /// </summary>
        private bool? m_inheritParent = false;

        #endregion // Fields

        #region Properties

        [DontRegister]
        [System.ComponentModel.Browsable(false)]
        public IMember Definition
        {
            get { return this.m_definition; }
            set
            {
                this.SetPropertyValue(value, () => this.Definition,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_definition = (IMember)newValue; }));
            }
        }

        /// <summary>
        /// Number of elements currently in Items; the constructor compares it with the definition's
        /// Size while filling the array.
        /// </summary>
        public int Length
        {
            get { return this.m_Items.Count; }
        }

        public String Name
        {
            get { return m_name; }
            set
            {
                this.SetPropertyValue(value, () => this.Name,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_name = (String)newValue; }));
            }
        }
        /// <summary>
        /// Gets a value indicating whether the member can actually use the inherit parent propert.
        /// </summary>
        public bool CanInheritParent
        {
            // True only when the parent is a StructureTunable whose StructMember definition
            // reports UsesDataInheritance as true; any other parent gives false.
            get
            {
                if (ParentModel is StructureTunable)
                {
                    if (((ParentModel as StructureTunable).Definition as Parser.StructMember).Definition.UsesDataInheritance == true)
                        return true;
                }
                return false;
            }
        }

        public bool? InheritParent
        {
            get { return this.m_inheritParent; }
            set
            {
                this.SetPropertyValue(value, () => this.InheritParent,
                        new PropertySetDelegate(delegate(Object newValue) { this.m_inheritParent = (bool?)newValue; }));
            }
        }


        [UndoableProperty]
        public ModelObservableCollection<ITunable> Items
        {
            get { return this.m_Items; }
            set
            {
                this.SetPropertyValue(value, () => this.Items,
                    new PropertySetDelegate(delegate(Object newValue) { this.m_Items = (ModelObservableCollection<ITunable>)newValue; }));
            }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Builds an array with default elements, taking its name from the definition, or from the
        /// short form of FriendlyTypeName when the definition has no name; if both are empty, Name
        /// stays unset.
        /// </summary>
        public ArrayTunable(ArrayMember def, IModel parent)
            : base(parent)
        {

            this.ParentModel = parent;
            this.Definition = def;

            if (String.IsNullOrEmpty(def.Name))
            {
                if (!String.IsNullOrEmpty(def.FriendlyTypeName))
                {
                    this.Name = LORVIVIO.Metadata.Parser.Namespace.GetShortName(def.FriendlyTypeName);
                }
            }
            else
            {
                this.Name = def.Name;
            }

            // The collection must exist before the fill loop below, because Length reads its
            // Count.
            this.Items = new ModelObservableCollection<ITunable>(this, "Items");

            // For Size 4 the loop calls TunableFactory.Create four times, giving four default
            // elements of ElementType; a Size of 0 or -1 adds nothing, since Length starts at
            // zero.
            int size = def.Size;
            if (size != -1 || size != 0) // Initialise with size
            {
                while (this.Length < size)
                {
                    this.Items.Add(TunableFactory.Create(this, def.ElementType));
                }
            }

        }

        /// <summary>
        /// Builds the array from XML. Naming is the same as in the other constructor, and
        /// Definition and Items are set before Deserialise runs because it reads the definition and
        /// adds through Add.
        /// </summary>
        public ArrayTunable(ArrayMember def, IModel parent, XmlReader reader, XmlTunableFactory factory)
            : base(parent)
        {
            this.ParentModel = parent;
            this.Definition = def;

            if (String.IsNullOrEmpty(def.Name))
            {
                if (!String.IsNullOrEmpty(def.FriendlyTypeName))
                {
                    this.Name = LORVIVIO.Metadata.Parser.Namespace.GetShortName(def.FriendlyTypeName);
                }
            }
            else
            {
                this.Name = def.Name;
            }

            this.Items = new ModelObservableCollection<ITunable>(this, "Items");
            this.Deserialise(reader, factory);
        }

        #endregion // Constructor(s)

        #region IList<T> Interface

        /// <summary>
        /// Indexer.
        /// </summary>
        public ITunable this[int index]
        {
            get { return this.m_Items[index]; }
            set { this.m_Items[index] = value; }
        }

        #endregion

        #region ITunableArray Interface

        public void Deserialise(XmlReader reader, XmlTunableFactory factory)
        {
            // Reading depends on ArrayMember's ElementType and Size, so a definition of any other
            // kind cannot be loaded.
            Debug.Assert(this.Definition is ArrayMember, "ArrayTunable requires ArrayMember definition.");
            ArrayMember aMemberDef = (this.Definition as ArrayMember);

            // IsEmptyElement has to be captured before ReadStartElement moves past the start tag.
            // A self-closing array has no content and no end tag, so the whole body below is
            // skipped for it.
            bool bIsEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            // With no resolved element type there is no way to build elements; the failure is
            // logged with the structure type name and NotSupportedException is thrown.
            if (aMemberDef.ElementType == null)
            {
                Metadata.Log.Error("Unable to load metadata file, the structure with type name '({0})' doesn't appear to exist. Please make sure the type exists in a psc file.", 
                    aMemberDef.ElementStructureType);

                throw new System.NotSupportedException();
            }

            if (!bIsEmpty)
            {
                if (aMemberDef.ElementType is IMemberScalar)
                {
                    // Plain scalar arrays are one text node of values. For "1 2\n3" the split
                    // gives three strings, and each becomes one scalar element in order.
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        string[] values = reader.ReadString().Split(
                            new string[] {" ", "\t", "\r", "\r\n", "\n"},
                            StringSplitOptions.RemoveEmptyEntries);

                        foreach (string value in values)
                        {
                            ITunable tunable = TunableFactory.CreateScalarMember(this, aMemberDef.ElementType, value);
                            Add(tunable);
                        }
                    }
                    else if (aMemberDef.ElementType is BitsetMember || aMemberDef.ElementType is EnumMember)
                    {
                        // Bitset and enum elements are read from Item children, one value each,
                        // trimmed. Any other child element is skipped whole, and the loop stops at
                        // the first non-element node, normally the array's end tag.
                        while (reader.MoveToContent() == XmlNodeType.Element)
                        {
                            if (reader.Name == "Item")
                            {
                                // Captured before ReadStartElement for the same reason as the
                                // array's own flag; an empty Item adds no element and has no end
                                // tag to read.
                                bool bItemIsEmpty = reader.IsEmptyElement;
                                reader.ReadStartElement();

                                if (!bItemIsEmpty && reader.NodeType == XmlNodeType.Text)
                                {
                                    ITunable tunable = TunableFactory.CreateScalarMember(
                                        this, aMemberDef.ElementType, reader.ReadString().Trim());
                                    Add(tunable);
                                }

                                if (!bItemIsEmpty && reader.NodeType == XmlNodeType.EndElement)
                                    reader.ReadEndElement();
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }           
                    }
                }
                else if (aMemberDef.ElementType is VectorMemberBase && reader.MoveToContent() == XmlNodeType.Text)
                {
                    // Vectors are written as one text of all their components (see Serialise), so
                    // the values are taken Size at a time.
                    int size = (aMemberDef.ElementType as VectorMemberBase).Size;
                    string[] values = reader.ReadString().Split(
                        new char[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    // Components are taken Size at a time. With Size 3 and the text "1 2 3 4 5 6
                    // 7", elements "1 2 3" and "4 5 6" are made, and the seventh value does not
                    // fill a group, so it is not used.
                    for (int i = 0; i + size <= values.Length; i += size)
                    {
                        Add(TunableFactory.CreateScalarMember(this, aMemberDef.ElementType,
                            string.Join(" ", values, i, size)));
                    }
                }
                else
                {
                    // The loop ends only when MoveToContent finds a non-element node, so each
                    // factory.Create call has to move the reader past the element it builds from.
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        Add(factory.Create(this, aMemberDef.ElementType, reader));
                    }
                }

                // Any text left after the items is read and discarded so that the closing tag can
                // be consumed; whitespace-only content (an empty scalar array) is skipped first.
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Text)
                    reader.ReadString();

                // The array's end tag is consumed only when the reader is on it; the empty-element
                // case never gets here.
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
        }

        public System.Xml.XmlElement Serialise(System.Xml.XmlDocument document, bool root)
        {
            Debug.Assert(this.Definition is ArrayMember, "ArrayTunable requires ArrayMember definition.");
            ArrayMember aMemberDef = (this.Definition as ArrayMember);

            // A nameless array definition, such as an array nested as the element of another
            // array, is written under the tag name Item.
            String arrayName = (this.Definition as ArrayMember).Name;
            if (String.IsNullOrEmpty(arrayName))
            {
                arrayName = "Item";
            }

            XmlElement arrayElement = document.CreateElement(arrayName);
            IMember elementDefinition = aMemberDef.ElementType;
            
            // Bitset, enum and string elements each write their own item element through
            // SerialiseToArray. Other scalars are joined into one text node.
            if (aMemberDef.ElementType is IMemberScalar)
            {
                if (aMemberDef.ElementType is BitsetMember)
                {
                    foreach (ITunable item in this.m_Items)
                    {
                        ITunable tunable = item;
                        XmlElement itemElement = (tunable as BitsetTunable).SerialiseToArray(document, false);
                        arrayElement.AppendChild(itemElement);
                    }
                }
                else if (aMemberDef.ElementType is EnumMember)
                {
                    foreach (ITunable item in this.m_Items)
                    {
                        ITunable tunable = item;
                        XmlElement itemElement = (tunable as EnumTunable).SerialiseToArray(document, false);
                        arrayElement.AppendChild(itemElement);
                    }
                }
                else if (aMemberDef.ElementType is StringMember)
                {
                    foreach (ITunable item in this.m_Items)
                    {
                        ITunable tunable = item;
                        XmlElement itemElement = (tunable as StringTunable).SerialiseToArray(document, false);
                        arrayElement.AppendChild(itemElement);
                    }
                }
                else
                {
                    // Each value is followed by a newline, and all but the first are also preceded
                    // by a space. Items 1 and 2 give "1" + NewLine + " 2" + NewLine.
                    String scalarArrayText = String.Empty;
                    Int32 i = 0;
                    foreach (ITunable item in this.m_Items)
                    {
                        ITunable tunable = item;

                        // space not needed for first element
                        if (i == 0)
                            scalarArrayText += string.Format("{0}{1}", tunable.ToXmlString(), System.Environment.NewLine);
                        else
                            scalarArrayText += string.Format(" {0}{1}", tunable.ToXmlString(), System.Environment.NewLine);

                        i++;
                    }

                    // An empty array gets no text node, but the content attribute below is still
                    // set.
                    if (this.m_Items.Count > 0)
                    {
                        XmlText scalarArrayValue = document.CreateTextNode(scalarArrayText);
                        arrayElement.AppendChild(scalarArrayValue);
                    }

                    // Add a content type attribute!
                    if ((this.Definition as ArrayMember).ElementType is UInt8Member)
                    {
                        arrayElement.SetAttribute("content", "char_array");
                    }
                    else if ((this.Definition as ArrayMember).ElementType is UInt16Member)
                    {
                        arrayElement.SetAttribute("content", "short_array");
                    }
                    else if ((this.Definition as ArrayMember).ElementType is UInt32Member)
                    {
                        arrayElement.SetAttribute("content", "int_array");
                    }
                    else if ((this.Definition as ArrayMember).ElementType is Int8Member)
                    {
                        arrayElement.SetAttribute("content", "char_array");
                    }
                    else if ((this.Definition as ArrayMember).ElementType is Int16Member)
                    {
                        arrayElement.SetAttribute("content", "short_array");
                    }
                    else if ((this.Definition as ArrayMember).ElementType is Int32Member)
                    {
                        arrayElement.SetAttribute("content", "int_array");
                    }
                    else if ((this.Definition as ArrayMember).ElementType is FloatMember)
                    {
                        arrayElement.SetAttribute("content", "float_array");
                    }
                    else
                    {
                        // Types not matched above get their FriendlyTypeName followed by "_array".
                        arrayElement.SetAttribute("content", string.Format("{0}_array", (this.Definition as ArrayMember).ElementType.FriendlyTypeName));
                    }
                }
            }
            else if (elementDefinition is VecBoolVMember || 
                    (elementDefinition is Vector2Member || elementDefinition is Vec2VMember) ||
                    (elementDefinition is Vector3Member || elementDefinition is Vec3VMember) ||
                    aMemberDef.ElementType is Vector4Member || aMemberDef.ElementType is Vec4VMember)
            {
                // Vector values are joined by single spaces with no newlines, which Deserialise's
                // vector path splits again into groups of the vector's Size.
                String scalarArrayText = String.Empty;
                Int32 i = 0;
                foreach (ITunable item in this.m_Items)
                {
                    ITunable tunable = item;

                    // space not needed for first element
                    if (i == 0)
                        scalarArrayText += string.Format("{0}", tunable.ToXmlString());
                    else
                        scalarArrayText += string.Format(" {0}", tunable.ToXmlString());

                    i++;
                }

                if (this.m_Items.Count > 0)
                {
                    XmlText scalarArrayValue = document.CreateTextNode(scalarArrayText);
                    arrayElement.AppendChild(scalarArrayValue);
                }

                // The vector content attribute puts the prefix first, "array_" followed by the
                // FriendlyTypeName, unlike the scalar "_array" suffix.
                arrayElement.SetAttribute("content", 
                    string.Format("array_{0}", (this.Definition as ArrayMember).ElementType.FriendlyTypeName));
            }
			else
			{
				if (aMemberDef.ElementType is StringMember)
				{
					foreach (ITunable tunable in this.m_Items)
					{
						// Outside debug builds an element that is not ITunableSerialisable is
						// skipped rather than failing the whole array.
						Debug.Assert(tunable is ITunableSerialisable);
						if (!(tunable is ITunableSerialisable))
							continue;

						ITunableSerialisable serialisableTunable = tunable as ITunableSerialisable;
						// A StringTunable is written as its Value inside an Item tag; any other
						// element type here has its own serialised children wrapped in Item.
						if (tunable is StringTunable)
						{
							XmlElement valueElement = document.CreateElement("Item");
							XmlText content = document.CreateTextNode((tunable as StringTunable).Value);
							valueElement.AppendChild(content);
							arrayElement.AppendChild(valueElement);
						}
						else
						{
							XmlElement elementMetadata = serialisableTunable.Serialise(document, false);
							XmlElement valueElement = document.CreateElement("Item");
							foreach (var childElement in elementMetadata.ChildNodes)
							{
								XmlNode childNode = childElement as XmlNode;
								// Nodes are cloned because AppendChild on a node that already has
								// a parent removes it from that parent, which would change the
								// ChildNodes list being iterated.
								valueElement.AppendChild(childNode.Clone());
							}
							arrayElement.AppendChild(valueElement);
						}
					}
				}
				else
				{
                    foreach (ITunable tunable in this.m_Items)
					{
						Debug.Assert(tunable is ITunableSerialisable);
						if (!(tunable is ITunableSerialisable))
							continue;

						ITunableSerialisable serialisableTunable = tunable as ITunableSerialisable;
						XmlElement elementMetadata = serialisableTunable.Serialise(document, false);

						XmlElement valueElement = null;

						if (tunable is PointerTunable)
						{
							PointerMember pointerDef = (tunable as PointerTunable).Definition as PointerMember;
							// Pointers with the ExternalNamed, Link or LazyLink policies are
							// written as a reference only, an item element whose ref attribute
							// holds the value's string form.
							if (pointerDef.Policy == PointerMember.PointerPolicy.ExternalNamed ||
								pointerDef.Policy == PointerMember.PointerPolicy.Link ||
								pointerDef.Policy == PointerMember.PointerPolicy.LazyLink)
							{
								string val = "NULL";
								if ((tunable as PointerTunable).Value != null)
								{
									val = (tunable as PointerTunable).Value.ToString();
									// A null value, or one whose string form is empty or
									// whitespace, is written as the literal NULL.
									if (string.IsNullOrEmpty(val) || string.IsNullOrWhiteSpace(val))
										val = "NULL";
								}
                                valueElement = Util.Xml.CreateElementWithAttribute<string>(document, null, "item", "ref", val);
							}
							else
							{
								// Pointers with other policies copy their serialised content
								// inside an Item element, as non-pointer elements do.
								valueElement = document.CreateElement("Item");
								foreach (var childElement in elementMetadata.ChildNodes)
								{
									XmlNode childNode = childElement as XmlNode;
									valueElement.AppendChild(childNode.Clone());
								}

                                Parser.PointerMember.PointerPolicy policyType = ((tunable as PointerTunable).Definition as PointerMember).Policy;
								// Only the None and SimpleOwner policies also record what the
								// pointer holds. A struct value writes its TypeName, another
								// tunable writes its FriendlyTypeName, a string value is written
								// as-is, and any other value gets no type attribute.
								if (policyType == Parser.PointerMember.PointerPolicy.None ||
                                    policyType == Parser.PointerMember.PointerPolicy.SimpleOwner)
								{
									if ((tunable as PointerTunable).Value is ITunable)
									{
										IMember m = ((tunable as PointerTunable).Value as ITunable).Definition;
										if (m is StructMember)
										{
											valueElement.SetAttribute("type", (m as StructMember).TypeName);
										}
										else
										{
											valueElement.SetAttribute("type", m.FriendlyTypeName);
										}
									}
									else if ((tunable as PointerTunable).Value is string)
									{
										valueElement.SetAttribute("type", (tunable as PointerTunable).Value as string);
									}
								}
							}
						}
						else
						{
							valueElement = document.CreateElement("Item");
							foreach (var childElement in elementMetadata.ChildNodes)
							{
								XmlNode childNode = childElement as XmlNode;
								valueElement.AppendChild(childNode.Clone());
							}
						}

						arrayElement.AppendChild(valueElement);
					}
				}
			}

            return arrayElement;
        }

        public virtual String ToXmlString()
        {
            return "";
        }

        public void SerialiseWithoutChildren(System.Xml.XmlWriter writer)
        {
        }

        public void SetInheritParent(bool? newValue)
        {
            InheritParent = newValue;
            OnPropertyChanged("InheritParent");
        }

        /// <summary>
        /// Copies another array's contents into this one. It does nothing unless the source is an
        /// ArrayTunable that shares the same Definition object, compared by reference.
        /// </summary>
        public virtual void SetTunableValue(ITunable sourceTunable)
        {
            ArrayTunable tunable = sourceTunable as ArrayTunable;
            if (null == tunable)
                return;

            if (tunable.Definition != this.Definition)
                return;


            // The list is changed through Items directly, so CollectionChanged is not raised for
            // the copy.
            this.Items.Clear();
            ITunable newTunable;
            foreach (var item in tunable.Items)
            {
                // Each source element is recreated from its own definition with this array as
                // parent and then given the source's value, so the two arrays never share element
                // objects.
                newTunable = TunableFactory.Create(this, item.Definition);
                newTunable.SetTunableValue(item);
                Items.Add(newTunable);
            }

            InheritParent = tunable.InheritParent;
        }
        #endregion
        #region IObservableCollection Interface

        public void Add(ITunable item)
        {
            this.m_Items.Add(item);

            // Event triggering.
            if (null != CollectionChanged)
                CollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public bool Remove(ITunable item)
        {
            // The Remove event is raised only when the item was actually found and removed.
            bool retval = m_Items.Remove(item);

            // Event triggering.
            if (retval && null != CollectionChanged)
                CollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));

            return (retval);
        }

        public void RemoveAt(int index)
        {
            // The element is read before removal so that the event can carry both the removed item
            // and its old index.
            ITunable item = m_Items[index];
            m_Items.RemoveAt(index);

            // Event triggering.
            if (null != CollectionChanged)
                CollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public int IndexOf(ITunable item)
        {
            return (m_Items.IndexOf(item));
        }

        public void Insert(int index, ITunable item)
        {
            m_Items.Insert(index, item);

            // Event triggering.
            if (null != CollectionChanged)
                CollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        /// <summary>
        /// Clear Collection
        /// </summary>
        public void Clear()
        {
            // A clear is reported as a Reset rather than as a list of removed items.
            m_Items.Clear();

            // Event triggering.
            if (null != CollectionChanged)
                CollectionChanged(this, 
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Executes the move item on the current collection.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            // Both steps run inside one BatchUndoRedoBlock created for this array. They go through
            // Items rather than this class's RemoveAt and Insert, so CollectionChanged is not
            // raised. newIndex is applied to the list after the removal.
            using (new BatchUndoRedoBlock(this))
            {
                ITunable myObj = this[oldIndex];
                Items.RemoveAt(oldIndex);
                Items.Insert(newIndex, myObj);
            }
        }
        #region IEnumerable Interface

        public System.Collections.Generic.IEnumerator<ITunable> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion // IEnumerable Interface

        #endregion // IObservableCollection Interface



        /// <summary>
        /// Compares element by element with the other array's own HasSameValue. Lengths that
        /// differ, or an argument that is not an ArrayTunable, give false, and two empty arrays
        /// count as equal.
        /// </summary>
        public bool HasSameValue(ITunable tunable)
        {
            if (tunable is ArrayTunable)
            {
                if (Length != (tunable as ArrayTunable).Length)
                    return false;

                for (int i = 0; i < Length; i++)
                {
                    if (false == this.m_Items[i].HasSameValue((tunable as ArrayTunable).m_Items[i]))
                        return false;
                }

                return true;
            }

            return false;
        }
    } // ArrayTunable
}
