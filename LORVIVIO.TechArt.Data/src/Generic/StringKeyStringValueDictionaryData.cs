/*
 * Holds an editable string-to-string dictionary as a data object, and one static controller shared
 * by all instances handles its default, copying, read-only view, locking, hashing and XML. The
 * Value setter is the single path for replacing the dictionary: it refuses changes once locked,
 * rebuilds the read-only proxy and raises a change event. The constructor runs Reset, so a new
 * instance begins with the controller's default. Serialization leaves out a default Value, and
 * deserialization keeps the current one when the element is absent, so the two match. ToReadOnly
 * locks this instance and wraps it.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Alex Carter")]
    [DataName("String Key / String Value Dictionary", "A key/value pair based on strings.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "StringKeyStringValueDictionary.png")]
    [DataPreviewProvider(typeof(DataPreviewTextAttribute), "{Value}")]
    public class StringKeyStringValueDictionaryData :
        Data,
        IStringKeyStringValueDictionaryData, IDeepCopyable<StringKeyStringValueDictionaryData>
    {
        #region Fields
        /// <summary>
        /// Static, so a single controller serves every instance; both DataControllerString
        /// arguments go straight into the dictionary controller.
        /// </summary>
        private static readonly DataControllerDictionary<string, string, string> ValueController = new DataControllerDictionary<string, string, string>(new DataControllerString(), new DataControllerString());

        private LockableDictionary<string, string> _value;
        /// <summary>
        /// Read-only view of _value that IStringKeyStringValueDictionaryData.Value hands out; the
        /// setter rebuilds it on each replacement, so it never wraps an older dictionary.
        /// </summary>
        private IReadOnlyDictionary<string, string> _valueReadOnlyProxy;
        #endregion

        #region Constructors
        public StringKeyStringValueDictionaryData()
        {
            // Sets the dictionary and its proxy before any caller can read them.
            Reset();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the default state exists before the
        /// deep copy replaces it with a dictionary built from other.
        /// </summary>
        public StringKeyStringValueDictionaryData(StringKeyStringValueDictionaryData other)
            : this()
        {
            DeepCopyFromInternal(other);
        }
        #endregion

        #region Properties
        public LockableDictionary<string, string> Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Replacing the dictionary on a locked object throws ObjectLockedException before
                // anything changes.
                if (IsLocked == true)
                {
                    throw new ObjectLockedException();
                }
                // Only a value that != reports as different is stored, so reassigning the current
                // dictionary raises no event and keeps the existing proxy.
                if (_value != value)
                {
                    _value = value;
                    // Built after _value is stored, because AsReadOnly reads through the Value
                    // getter; in the other order the proxy would wrap the old dictionary.
                    _valueReadOnlyProxy = ValueController.AsReadOnly(Value);
                    if (RaisingPropertyChangedEvent == true)
                    {
                        RaisePropertyChanged("Value");
                    }
                }
            }
        }
        /// <summary>
        /// Code holding the interface gets the read-only proxy, while code holding the class gets
        /// the editable LockableDictionary.
        /// </summary>
        IReadOnlyDictionary<string, string> IStringKeyStringValueDictionaryData.Value => _valueReadOnlyProxy;
        #endregion

        #region Methods
        public override void Reset()
        {
            // Resets the base state first, then returns Value to the controller's default through
            // the setter, which throws if the object is locked.
            base.Reset();
            ValueReset();
        }

        public void ValueReset()
        {
            Value = ValueController.GetDefaultValue();
        }

        /// <summary>
        /// Copies by reference: afterwards both objects hold the same dictionary instance, so
        /// editing entries through one shows in the other.
        /// </summary>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);

            StringKeyStringValueDictionaryData otherTyped = other as StringKeyStringValueDictionaryData;
            // A null or differently typed source fails the as cast, so only the base part is
            // copied and Value keeps what it had.
            if (otherTyped != null)
            {
                Value = otherTyped.Value;
            }
        }

        public void ShallowCopyFrom(StringKeyStringValueDictionaryData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The new instance runs Reset in its constructor before its dictionary is replaced by
            // this object's.
            StringKeyStringValueDictionaryData other = new StringKeyStringValueDictionaryData();
            other.ShallowCopyFrom(this);
            return other;
        }

        public StringKeyStringValueDictionaryData ShallowCopy()
        {
            return ShallowCopyInternal() as StringKeyStringValueDictionaryData;
        }

        /// <summary>
        /// Unlike the shallow copy, this gives Value a new dictionary from the controller's
        /// DeepCopy, so the two objects no longer share entries.
        /// </summary>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);

            StringKeyStringValueDictionaryData otherTyped = other as StringKeyStringValueDictionaryData;
            if (otherTyped != null)
            {
                Value = ValueController.DeepCopy(otherTyped.Value);
            }
        }

        public void DeepCopyFrom(StringKeyStringValueDictionaryData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            StringKeyStringValueDictionaryData other = new StringKeyStringValueDictionaryData();
            other.DeepCopyFrom(this);
            return other;
        }

        public StringKeyStringValueDictionaryData DeepCopy()
        {
            return DeepCopyInternal() as StringKeyStringValueDictionaryData;
        }

        public override bool InDefaultState()
        {
            // The && stops early, so the dictionary is not checked when the base state is already
            // non-default.
            return base.InDefaultState() && ValueInDefaultState();
        }

        public bool ValueInDefaultState()
        {
            return ValueController.InDefaultState(Value);
        }

        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);

            XElement valueElement = unparsed.Element("Value");
            // With no Value child, Value keeps what it held, which for a fresh instance is the
            // default; this pairs with MetaSerialize leaving out default values.
            if (valueElement != null)
            {
                Value = ValueController.MetaDeserialize(valueElement);
            }
        }

        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
            // Renames the base element and sets its type attribute to the same underscored class
            // name; Create relies on these two being equal.
            element.Name = "LORVIVIO__TechArt__Data__Generic__StringKeyStringValueDictionaryData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__StringKeyStringValueDictionaryData");

            // The Value child is written only when it differs from the default or
            // serializeDefaultValues is true, one indentation level below its parent.
            if (ValueInDefaultState() == false || serializeDefaultValues == true)
            {
                XElement serializedValue = ValueController.MetaSerialize(Value, serializeDefaultValues, indentation + 1);
                // A null result from the controller adds nothing; otherwise the child is renamed
                // Value, so MetaDeserialize finds it with Element("Value").
                if (serializedValue != null)
                {
                    serializedValue.Name = "Value";
                    element.Add(serializedValue);
                }
            }

            return element;
        }

        public override void Lock()
        {
            // Locks the base object, then passes the dictionary itself to the controller's Lock,
            // so locking reaches the collection and not only the Value setter.
            base.Lock();
            ValueController.Lock(Value);
        }

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Passes this instance, not a copy; the wrapper's constructor locks it, so Value can
            // no longer be replaced here afterwards.
            return new ReadOnlyStringKeyStringValueDictionaryData(this);
        }

        public ReadOnlyStringKeyStringValueDictionaryData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyStringKeyStringValueDictionaryData;
        }

        public override void Hash(HashStream hashStream)
        {
            // The base state goes into the stream before the dictionary; writing them in another
            // order would give a different hash for the same data.
            base.Hash(hashStream);
            ValueController.Hash(Value, hashStream);
        }

        public static StringKeyStringValueDictionaryData Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<StringKeyStringValueDictionaryData, StringKeyStringValueDictionaryData> controller = new DataControllerObject<StringKeyStringValueDictionaryData, StringKeyStringValueDictionaryData>();
            // XDocument.Load throws if the file is missing or the XML is malformed.
            XDocument document = XDocument.Load(filePath);
            // Copies the root element's name into its type attribute, replacing any value already
            // there, so the controller reads the same type name that MetaSerialize writes as the
            // element name.
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }
        #endregion
    }
}
