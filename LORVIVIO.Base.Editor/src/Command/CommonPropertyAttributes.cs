namespace LORVIVIO.Base.Editor.Command
{
    using System;

    /// <summary>
    /// Defines an attribute that can be used to mark a view model property as one that the
    /// property change tracking system should track.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UndoableProperty : Attribute
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="UndoableProperty"/> class.
        /// </summary>
        public UndoableProperty()
            : base()
        {
        }
    }

    /// <summary>
    /// Defines an attribute that can be used to mark a view model property as one that the
    /// property change tracking system should track. This attribute is for collapsable
    /// properties which take a PropertyCollection in there constructor and a string name
    /// followed by a collection of each commands which need to be invoked together to perform
    /// the operation fully. When the commands are added to the stack the are collapsed into one
    /// single entry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UndoableCollectionProperty : Attribute
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="UndoableCollectionProperty"/> class.
        /// </summary>
        public UndoableCollectionProperty()
            : base()
        {
        }
    }

    /// <summary>
    /// Defines an attribute that can be used to mark a view model property as one that the
    /// property change tracking system should track. This attribute is for collapsable
    /// properties which take a CommandArgs in there constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CollapsableProperty : Attribute
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CollapsableProperty"/> class.
        /// </summary>
        public CollapsableProperty()
            : base()
        {
        }

        /// <summary>
        /// Receives the property's previous and new value. It is virtual so derived attributes can
        /// decide per pair of values whether the change merges into the previous entry.
        /// </summary>
        public virtual bool Collapse(object oldValue, object newValue)
        {
            // The base attribute merges every change, whatever the values, including nulls.
            return true;
        }
    }

    /// <summary>
    /// Defines an attribute that can be used to mark a view model property as one that the
    /// used undo stack should not be marked as dirty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotDirtyProperty : Attribute
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="NotDirtyProperty"/> class.
        /// </summary>
        public NotDirtyProperty()
            : base()
        {
        }
    }

    /// <summary>
    /// Marker with no members, allowed only on properties and at most once per property. Any effect
    /// comes from code that looks for this attribute on a property. The same applies to the other
    /// marker attributes here, apart from the Collapse decision on CollapsableProperty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DontRegister : Attribute
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DontRegister"/> class.
        /// </summary>
        public DontRegister()
            : base()
        {
        }
    }
}
