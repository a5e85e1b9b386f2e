/*
 * Wraps one bool as a data object, adding lock checks, change notification, shallow and deep
 * copying, default-state tests, XML serialization, locking, hashing and a read-only view. Work on
 * the value itself is handed to one shared DataControllerBoolean. Each override runs its
 * base-class step before handling Value. Every write to the field goes through the Value setter,
 * so a locked object rejects resets, copies and deserialization alike, and a change event fires
 * only when the stored bool actually changes.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
public class BooleanData : 
    LORVIVIO.TechArt.Data.Data,
    LORVIVIO.TechArt.Data.Generic.IBooleanData,
    LORVIVIO.TechArt.Interfaces.IHashable128Bit,
    LORVIVIO.TechArt.Interfaces.IDeepCopyable<BooleanData>,
    LORVIVIO.TechArt.Interfaces.IShallowCopyable<BooleanData>
{

    /// <summary>
    /// Shared by every instance and built with false, it supplies the default that ValueReset and
    /// ValueInDefaultState use and does the copy, XML, lock and hash work for the bool.
    /// </summary>
    private static readonly LORVIVIO.TechArt.Data.DataControllerBoolean ValueController =
        new LORVIVIO.TechArt.Data.DataControllerBoolean(false);

    private bool _value;
    public bool Value
    {
        get { return _value; }
        set
        {
            // The lock check comes before the comparison, so a locked object throws even when the
            // write would leave the value unchanged.
            if (this.IsLocked) { throw new ObjectLockedException(); }
            // Writing the value already held does nothing and raises no event, so listeners hear
            // only real changes.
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
    /// Interface callers get a read-only view of the same field; writing needs the concrete type.
    /// </summary>
    bool IBooleanData.Value
    {
        get { return _value; }
    }

    public override void Reset()
    {
        base.Reset();
        // Runs after base.Reset and goes through the setter, so a locked object throws here, and a
        // change event is raised only if Value was not already the default.
        this.ValueReset();
    }
    public void ValueReset()
    {
        this.Value = ValueController.GetDefaultValue();
    }

    protected override void ShallowCopyFromInternal(DataObject other)
    {
        base.ShallowCopyFromInternal(other);
        BooleanData castOther = other as BooleanData;
        // If other is not a BooleanData, only the base part is copied and Value keeps its current
        // state.
        if (castOther != null)
        {
            this.Value = castOther.Value;
        }
    }
    public void ShallowCopyFrom(BooleanData other)
    {
        this.ShallowCopyFromInternal(other);
    }
    protected override DataObject ShallowCopyInternal()
    {
        BooleanData copy = new BooleanData();
        // The new object is already reset by its constructor, then takes this object's state
        // through the same path ShallowCopyFrom uses.
        copy.ShallowCopyFrom(this);
        return copy;
    }
    public new BooleanData ShallowCopy()
    {
        return this.ShallowCopyInternal() as BooleanData;
    }

    protected override void DeepCopyFromInternal(DataObject other)
    {
        base.DeepCopyFromInternal(other);
        BooleanData castOther = other as BooleanData;
        if (castOther != null)
        {
            this.Value = ValueController.DeepCopy(castOther.Value);
        }
    }
    public void DeepCopyFrom(BooleanData other)
    {
        this.DeepCopyFromInternal(other);
    }
    protected override DataObject DeepCopyInternal()
    {
        BooleanData copy = new BooleanData();
        copy.DeepCopyFrom(this);
        return copy;
    }
    public new BooleanData DeepCopy()
    {
        return this.DeepCopyInternal() as BooleanData;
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
        // When the XML has no Value child, the current value is kept rather than reset.
        if (valueElement != null)
        {
            this.Value = ValueController.MetaDeserialize(valueElement);
        }
    }

    public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
    {
        XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
        // The element is renamed and typed after the base builds it, so the output names this
        // class rather than the base.
        element.Name = @"LORVIVIO__TechArt__Data__Generic__BooleanData";
        element.SetAttributeValue(@"type", @"LORVIVIO__TechArt__Data__Generic__BooleanData");

        // Example: if false is the default, Value true writes a Value child, while Value false
        // writes none unless serializeDefaultValues is true.
        if ((!this.ValueInDefaultState()) || serializeDefaultValues)
        {
            XElement valueElement = ValueController.MetaSerialize(this.Value, serializeDefaultValues, indentation + 1);

            // The controller may return no element, in which case nothing is added.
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
        return new ReadOnlyBooleanData(this);
    }
    public new ReadOnlyBooleanData ToReadOnly()
    {
        return (this.ToReadOnlyInternal() as ReadOnlyBooleanData);
    }

    public override void Hash(LORVIVIO.TechArt.HashStream hashStream)
    {
        base.Hash(hashStream);
        // The value is fed after the base state, so the hash depends on this order as well as on
        // the data.
        ValueController.Hash(this.Value, hashStream);
    }

    public new static BooleanData Create(string filePath, LORVIVIO.TechArt.Data.FileFormat fileFormat)
    {
        LORVIVIO.TechArt.Data.DataControllerObject<BooleanData, BooleanData> classController =
            new LORVIVIO.TechArt.Data.DataControllerObject<BooleanData, BooleanData>();
        XDocument xmlDocument = XDocument.Load(filePath);
        // Copying the root's name into the type attribute gives the controller the same type
        // marker that MetaSerialize writes.
        xmlDocument.Root.SetAttributeValue("type", xmlDocument.Root.Name);
        BooleanData result = classController.MetaDeserialize(xmlDocument.Root);
        return result;
    }

    public BooleanData()
        : base()
    {
        // Brings the base state and Value to their defaults through the normal setter.
        this.Reset();
    }

    public BooleanData(BooleanData other)
        : this()
    {
        // Runs after the default constructor has reset the object, then deep-copies other over it.
        this.DeepCopyFromInternal(other);
    }

    public BooleanData(bool value)
        : base()
    {
        // Chains to base() rather than this(), so Reset is not called; only the setter runs.
        this.Value = value;
    }

    public override string ToString()
    {
        // Gives the bool's own text, "True" or "False".
        return this.Value.ToString();
    }
}

} // LORVIVIO.TechArt.Data.Generic
