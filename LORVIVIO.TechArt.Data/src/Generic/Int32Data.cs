/*
 * Holds one 32-bit integer as a data object, with the same lock, change-notification, copy,
 * default-state, XML, hash and read-only-view behaviour as BooleanData. A static
 * DataControllerInt32 built with 0 carries out the per-value operations, and every override runs
 * the base-class step before handling Value. Every write to the field passes through the Value
 * setter, which throws on a locked object and raises a property-changed event only for an actual
 * change. Create loads an XML file and hands its root to a DataControllerObject to build the
 * instance.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
public class Int32Data : LORVIVIO.TechArt.Data.Data,
                         LORVIVIO.TechArt.Data.Generic.IInt32Data,
                         LORVIVIO.TechArt.Interfaces.IHashable128Bit,
                         LORVIVIO.TechArt.Interfaces.IDeepCopyable<Int32Data>,
                         LORVIVIO.TechArt.Interfaces.IShallowCopyable<Int32Data>
{

    /// <summary>
    /// One controller shared across all instances, constructed with 0; default value, default test,
    /// copy, XML, lock and hash all go through it.
    /// </summary>
    private static readonly LORVIVIO.TechArt.Data.DataControllerInt32 ValueController =
        new LORVIVIO.TechArt.Data.DataControllerInt32(0);

    private System.Int32 _value;
    public System.Int32 Value
    {
        get { return _value; }
        set
        {
            // The lock is checked before the equality test, so writing 7 over 7 on a locked object
            // still throws, while on an unlocked one it changes nothing and raises no event.
            if (this.IsLocked) { throw new ObjectLockedException(); }
            if (_value != value)
            {
                _value = value;
                if (this.RaisingPropertyChangedEvent)
                {
                    this.RaisePropertyChanged(@"Value");
                }
            }
        }
    }
    /// <summary>
    /// The interface exposes only a getter over the same field.
    /// </summary>
    System.Int32 IInt32Data.Value
    {
        get { return _value; }
    }

    public override void Reset()
    {
        base.Reset();
        // Base state resets first, then Value; for example, Value 42 becomes the controller's
        // default and, if events are on, one Value change is raised.
        this.ValueReset();
    }
    public void ValueReset()
    {
        this.Value = ValueController.GetDefaultValue();
    }

    protected override void ShallowCopyFromInternal(DataObject other)
    {
        base.ShallowCopyFromInternal(other);
        Int32Data castOther = other as Int32Data;
        // A DataObject of another type leaves Value untouched; only the base part is copied.
        if (castOther != null)
        {
            // The shallow path assigns the int directly, while the deep path sends it through the
            // controller's DeepCopy.
            this.Value = castOther.Value;
        }
    }
    public void ShallowCopyFrom(Int32Data other)
    {
        this.ShallowCopyFromInternal(other);
    }
    protected override DataObject ShallowCopyInternal()
    {
        Int32Data copy = new Int32Data();
        copy.ShallowCopyFrom(this);
        return copy;
    }
    public new Int32Data ShallowCopy()
    {
        return this.ShallowCopyInternal() as Int32Data;
    }

    protected override void DeepCopyFromInternal(DataObject other)
    {
        base.DeepCopyFromInternal(other);
        Int32Data castOther = other as Int32Data;
        if (castOther != null)
        {
            this.Value = ValueController.DeepCopy(castOther.Value);
        }
    }
    public void DeepCopyFrom(Int32Data other)
    {
        this.DeepCopyFromInternal(other);
    }
    protected override DataObject DeepCopyInternal()
    {
        Int32Data copy = new Int32Data();
        // The copy starts reset by the default constructor and is then overwritten; DeepCopy casts
        // this result back to Int32Data.
        copy.DeepCopyFrom(this);
        return copy;
    }
    public new Int32Data DeepCopy()
    {
        return this.DeepCopyInternal() as Int32Data;
    }

    public override System.Boolean InDefaultState()
    {
        return (base.InDefaultState() && this.ValueInDefaultState());
    }
    public bool ValueInDefaultState()
    {
        return ValueController.InDefaultState(this.Value);
    }

    public override void MetaDeserialize(XElement unparsed)
    {
        base.MetaDeserialize(unparsed);
        XElement valueElement = unparsed.Element(@"Value");
        // A missing Value child leaves the current value as it is.
        if (valueElement != null)
        {
            this.Value = ValueController.MetaDeserialize(valueElement);
        }
    }

    public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
    {
        XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
        // Rename and type attribute are applied over whatever the base produced, so the element
        // names this class.
        element.Name = @"LORVIVIO__TechArt__Data__Generic__Int32Data";
        element.SetAttributeValue(@"type", @"LORVIVIO__TechArt__Data__Generic__Int32Data");

        // Example: Value 5 with serializeDefaultValues false writes a Value child; a Value equal
        // to the default writes none unless serializeDefaultValues is true.
        if ((!this.ValueInDefaultState()) || serializeDefaultValues)
        {
            XElement valueElement = ValueController.MetaSerialize(this.Value, serializeDefaultValues, indentation + 1);

            // Nothing is added when the controller returns no element.
            if (valueElement != null)
            {
                valueElement.Name = @"Value";
                element.Add(valueElement);
            }
        }

        return element;
    }

    public override void Lock()
    {
        base.Lock();
        ValueController.Lock(this.Value);
    }

    protected override LORVIVIO.TechArt.Data.ReadOnlyDataObject ToReadOnlyInternal()
    {
        // Wraps this object in a ReadOnlyInt32Data; ToReadOnly casts it back to that type.
        return new ReadOnlyInt32Data(this);
    }
    public new ReadOnlyInt32Data ToReadOnly()
    {
        return (this.ToReadOnlyInternal() as ReadOnlyInt32Data);
    }

    public override void Hash(LORVIVIO.TechArt.HashStream hashStream)
    {
        base.Hash(hashStream);
        // Base state is hashed before the value, so the order is part of the result.
        ValueController.Hash(this.Value, hashStream);
    }

    public new static Int32Data Create(string filePath, LORVIVIO.TechArt.Data.FileFormat fileFormat)
    {
        LORVIVIO.TechArt.Data.DataControllerObject<Int32Data, Int32Data> classController =
            new LORVIVIO.TechArt.Data.DataControllerObject<Int32Data, Int32Data>();
        XDocument xmlDocument = XDocument.Load(filePath);
        // Puts the root's element name in the type attribute before the controller parses the
        // root.
        xmlDocument.Root.SetAttributeValue("type", xmlDocument.Root.Name);
        Int32Data result = classController.MetaDeserialize(xmlDocument.Root);
        return result;
    }

    public Int32Data()
        : base()
    {
        this.Reset();
    }

    public Int32Data(Int32Data other)
        : this()
    {
        // The default constructor resets the object first, then other is deep-copied over it.
        this.DeepCopyFromInternal(other);
    }

    /// <summary>
    /// Chains to this(), so the object is reset first; new Int32Data(3) then ends with Value 3,
    /// raising a change only if 3 differs from the default.
    /// </summary>
    public Int32Data(System.Int32 value)
        : this()
    {
        this.Value = value;
    }

    public override string ToString()
    {
        // Uses int.ToString, which formats with the current culture.
        return this.Value.ToString();
    }
}

} // LORVIVIO.TechArt.Data.Generic
