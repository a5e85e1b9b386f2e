/*
 * Holds one Guid value as a data object that can be reset, copied shallowly or deeply, written to
 * and read from XML, hashed, locked and wrapped in a read-only view. Each operation runs the base
 * class step first and then handles Value through one static controller that is shared by all
 * instances. The Value setter rejects changes once the object is locked and raises a change event
 * only when the value really differs. Every constructor runs Reset first, so Value starts from the
 * controller's default before any copy or assignment.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
public class GuidData : LORVIVIO.TechArt.Data.Data,
                         LORVIVIO.TechArt.Data.Generic.IGuidData,
                         LORVIVIO.TechArt.Interfaces.IHashable128Bit,
                         LORVIVIO.TechArt.Interfaces.IDeepCopyable<GuidData>,
                         LORVIVIO.TechArt.Interfaces.IShallowCopyable<GuidData>
{

    /// <summary>
    /// Built with Guid.Empty; the default, copy, default-state test, serialisation, locking and
    /// hashing of Value all go through this controller.
    /// </summary>
    private static readonly LORVIVIO.TechArt.Data.DataControllerGuid ValueController =
        new LORVIVIO.TechArt.Data.DataControllerGuid(System.Guid.Empty);

    private System.Guid _value;
    public System.Guid Value
    {
        get { return _value; }
        set
        {
            // A locked object rejects every assignment, even one that would leave the value
            // unchanged.
            if (this.IsLocked) { throw new ObjectLockedException(); }
            // An equal value is skipped, so assigning the current value raises no change event.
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
    /// The explicit interface member reads the field directly and has no setter.
    /// </summary>
    System.Guid IGuidData.Value
    {
        get { return _value; }
    }

    public override void Reset()
    {
        base.Reset();
        this.ValueReset();
    }
    public void ValueReset()
    {
        // This goes through the setter, so resetting a locked object throws ObjectLockedException.
        this.Value = ValueController.GetDefaultValue();
    }

    protected override void ShallowCopyFromInternal(DataObject other)
    {
        base.ShallowCopyFromInternal(other);
        GuidData castOther = other as GuidData;
        // If other is null or not a GuidData, only the base state is copied and Value keeps its
        // current content.
        if (castOther != null)
        {
            this.Value = castOther.Value;
        }
    }
    public void ShallowCopyFrom(GuidData other)
    {
        this.ShallowCopyFromInternal(other);
    }
    protected override DataObject ShallowCopyInternal()
    {
        GuidData copy = new GuidData();
        copy.ShallowCopyFrom(this);
        return copy;
    }
    public new GuidData ShallowCopy()
    {
        return this.ShallowCopyInternal() as GuidData;
    }

    protected override void DeepCopyFromInternal(DataObject other)
    {
        base.DeepCopyFromInternal(other);
        GuidData castOther = other as GuidData;
        if (castOther != null)
        {
            // The value passes through the controller's DeepCopy rather than being assigned
            // directly as in the shallow copy.
            this.Value = ValueController.DeepCopy(castOther.Value);
        }
    }
    public void DeepCopyFrom(GuidData other)
    {
        this.DeepCopyFromInternal(other);
    }
    protected override DataObject DeepCopyInternal()
    {
        GuidData copy = new GuidData();
        copy.DeepCopyFrom(this);
        return copy;
    }
    public new GuidData DeepCopy()
    {
        return this.DeepCopyInternal() as GuidData;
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
        if (valueElement != null)
        {
            // If the Value element is missing, the value stays as it was, which after construction
            // is the controller's default.
            this.Value = ValueController.MetaDeserialize(valueElement);
        }
    }

    public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
    {
        XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
        // The element name and type attribute are set to the same fixed tag; Create copies the
        // root name back into the type attribute when loading.
        element.Name = @"LORVIVIO__TechArt__Data__Generic__GuidData";
        element.SetAttributeValue(@"type", @"LORVIVIO__TechArt__Data__Generic__GuidData");

        // A default value is left out unless serializeDefaultValues is set, and loading that
        // element then leaves the default in place.
        if ((!this.ValueInDefaultState()) || serializeDefaultValues)
        {
            XElement valueElement = ValueController.MetaSerialize(this.Value, serializeDefaultValues, indentation + 1);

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
        // The base class is locked first, then the value is locked through the controller.
        ValueController.Lock(this.Value);
    }

    protected override LORVIVIO.TechArt.Data.ReadOnlyDataObject ToReadOnlyInternal()
    {
        // The read-only wrapper locks this instance in its constructor, so calling ToReadOnly
        // makes this object reject later edits.
        return new ReadOnlyGuidData(this);
    }
    public new ReadOnlyGuidData ToReadOnly()
    {
        return (this.ToReadOnlyInternal() as ReadOnlyGuidData);
    }

    public override void Hash(LORVIVIO.TechArt.HashStream hashStream)
    {
        base.Hash(hashStream);
        ValueController.Hash(this.Value, hashStream);
    }

    public new static GuidData Create(string filePath, LORVIVIO.TechArt.Data.FileFormat fileFormat)
    {
        LORVIVIO.TechArt.Data.DataControllerObject<GuidData, GuidData> classController =
            new LORVIVIO.TechArt.Data.DataControllerObject<GuidData, GuidData>();
        XDocument xmlDocument = XDocument.Load(filePath);
        // The root name is copied into the type attribute before the controller reads it, so it
        // matches the type tag that MetaSerialize writes.
        xmlDocument.Root.SetAttributeValue("type", xmlDocument.Root.Name);
        GuidData result = classController.MetaDeserialize(xmlDocument.Root);
        return result;
    }

    public GuidData()
        : base()
    {
        this.Reset();
    }

    public GuidData(GuidData other)
        : this()
    {
        // this() has already reset the object; if other is null, the deep copy only reaches the
        // base class.
        this.DeepCopyFromInternal(other);
    }

    public GuidData(System.Guid value)
        : this()
    {
        // Runs after Reset, so a change event is raised only when value differs from the default
        // and events are enabled.
        this.Value = value;
    }

    public override string ToString()
    {
        return this.Value.ToString();
    }
}

} // LORVIVIO.TechArt.Data.Generic
