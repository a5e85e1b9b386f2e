using System;
using System.Xml.Linq;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// A class containing a matrix value.
    /// </summary>
    public class MatrixData :
        Data,
        IMatrixData,
        IDeepCopyable<MatrixData>,
        IShallowCopyable<MatrixData>
    {
        /// <summary>
        /// Controls the individual <see cref="Value"/> property instances.
        /// </summary>
        private static readonly DataControllerMatrix ValueController =
            new DataControllerMatrix();

        /// <summary>
        /// Private field for the <see cref="Value"/> property.
        /// </summary>
        private Matrix _value;

        /// <summary>
        /// Gets or sets the underlying matrix value.
        /// </summary>
        public Matrix Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Once the object is locked, every assignment throws, even one that would not
                // change the value.
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                // Assigning a value that compares equal to the current one raises no
                // PropertyChanged event.
                if (this._value != value)
                {
                    this._value = value;
                    if (this.RaisingPropertyChangedEvent)
                    {
                        this.RaisePropertyChanged("Value");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the underlying value.
        /// </summary>
        Matrix IMatrixData.Value => this._value;

        /// <summary>
        /// Resets this instance to the state it was in when it was first created.
        /// </summary>
        public override void Reset()
        {
            // The base is reset before the value. The setter checks the lock, so resetting a
            // locked instance throws.
            base.Reset();
            ValueReset();
        }

        /// <summary>
        /// Resets the <see cref="Value"/> property in the class.
        /// </summary>
        public void ValueReset()
        {
            // The default comes from the shared static controller, so all instances agree on what
            // "default" means. Serialisation uses the same default to decide whether to omit
            // Value.
            this.Value = ValueController.GetDefaultValue();
        }

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a shallow copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            // A source that is not a MatrixData only contributes its base part, and Value is left
            // unchanged.
            if (other is MatrixData matrixData)
            {
                // The matrix is assigned as is, without going through the controller's DeepCopy,
                // unlike the deep copy path.
                this.Value = matrixData.Value;
            }
        }

        #region IShallowCopyable<MatrixData> Implementation

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a shallow copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        public void ShallowCopyFrom(MatrixData other)
        {
            this.ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a new <see cref="DataObject"/> that is a shallow copy of the current instance.
        /// </summary>
        /// <returns>
        /// A clone of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// </returns>
        protected override DataObject ShallowCopyInternal()
        {
            // The new instance starts from its reset default state, and the copy then overwrites
            // it.
            MatrixData copy = new MatrixData();
            copy.ShallowCopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Creates a new object that is a shallow copy of the current instance.
        /// </summary>
        /// <returns>
        /// A clone of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// </returns>
        public MatrixData ShallowCopy()
        {
            return this.ShallowCopyInternal() as MatrixData;
        }

        #endregion // IShallowCopyable<MatrixData> Implementation

        #region IDeepCopyable<MatrixData> Implementation

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a deep copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            // A source that is not a MatrixData leaves Value unchanged.
            if (other is MatrixData matrixData)
            {
                // The controller's DeepCopy is used here, so the copy does not depend on the
                // source's matrix instance.
                this.Value = ValueController.DeepCopy(matrixData.Value);
            }
        }

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a deep copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        public void DeepCopyFrom(MatrixData other)
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a new <see cref="DataObject"/> that is a deep copy of the current instance.
        /// </summary>
        /// <returns>
        /// A copy of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// If the object returned is not a reference of this object and it is mutable then its values will be the same as this instance.
        /// </returns>
        protected override DataObject DeepCopyInternal()
        {
            // The new instance starts from its reset default state, and the deep copy then
            // overwrites it.
            MatrixData copy = new MatrixData();
            copy.DeepCopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Creates a new object that is a deep copy of the current instance.
        /// </summary>
        /// <returns>
        /// A copy of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// If the object returned is not a reference of this object and it is mutable then its values will be the same as this instance.
        /// </returns>
        public MatrixData DeepCopy()
        {
            return this.DeepCopyInternal() as MatrixData;
        }

        #endregion // IDeepCopyable<MatrixData> Implementation

        #region DataObject Functions

        /// <summary>
        /// Determines if this data object is in its default state, i.e. if it equals its default values
        /// </summary>
        /// <returns> If this value is in its default state </returns>
        public override bool InDefaultState()
        {
            // Both the base part and Value must be at their defaults. If either differs, the
            // instance is not in its default state.
            return (base.InDefaultState() && ValueInDefaultState());
        }

        /// <summary>
        /// Determines if the <see cref="Value"/> property is in its default state.
        /// </summary>
        /// <returns> True if the <see cref="Value"/> property is in its default state. </returns>
        public Boolean ValueInDefaultState()
        {
            // The comparison is made against the controller's default, which is the same value
            // ValueReset assigns.
            return ValueController.InDefaultState(this.Value);
        }

        /// <summary>
        /// Called by the MetaDeserialize method to deserialize the data object.
        /// </summary>
        /// <param name="unparsed"> The xml object that is to be deserialized. </param>
        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);
            // A missing "Value" element leaves the current Value untouched. On a freshly
            // constructed instance that is the default, which matches MetaSerialize omitting Value
            // when it is at its default.
            XElement valueElement = unparsed.Element("Value");
            if (valueElement != null)
            {
                this.Value = ValueController.MetaDeserialize(valueElement);
            }
        }

        /// <summary>
        /// Called by the MetaSerialize method to serialize the data object.
        /// </summary>
        /// <param name="serializeDefaultValues"> Indicates if we are serializing even if we are in the default values state. </param>
        /// <param name="indentation"> How many indentations to give. Just for formatting purposes. </param>
        /// <returns> The xml object that has been serialized. </returns>
        public override XElement MetaSerialize(
            Boolean serializeDefaultValues = false,
            UInt32 indentation = 0)
        {
            XElement metaSerialized = base.MetaSerialize(serializeDefaultValues, indentation);
            // The element name and the "type" attribute hold the same text. Create relies on this
            // by copying the root name back into "type".
            metaSerialized.Name = "LORVIVIO__TechArt__Data__Generic__MatrixData";
            metaSerialized.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__MatrixData");

            // Value is written only when it differs from its default or when the caller forces it.
            // For example, a reset instance with serializeDefaultValues false produces an element
            // with no "Value" child.
            if (!ValueInDefaultState() || serializeDefaultValues)
            {
                XElement valueElement =
                    ValueController.MetaSerialize(this.Value, serializeDefaultValues, indentation + 1);
                // The controller may return null, and in that case no child element is added.
                if (valueElement != null)
                {
                    // The child is renamed to "Value" because MetaDeserialize looks it up by
                    // exactly that name.
                    valueElement.Name = "Value";
                    metaSerialized.Add(valueElement);
                }
            }

            return metaSerialized;
        }

        /// <summary>
        /// Locks this object which will make it immutable.
        /// </summary>
        public override void Lock()
        {
            // The base is locked first, so the setter already rejects assignments. Then the matrix
            // value itself is locked through the controller.
            base.Lock();
            ValueController.Lock(this.Value);
        }

        /// <summary>
        /// Converts the current instance to its read-only equivalent.
        /// </summary>
        /// <returns>
        /// A read-only version of the current instance. Or, if the current instance is immutable and doesn't have a read-only equivalent it may return a reference to itself.
        /// </returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Constructing the view locks this instance, so calling ToReadOnly makes this
            // MatrixData immutable from then on.
            return new ReadOnlyMatrixData(this);
        }

        /// <summary>
        /// Converts the current instance to its read-only equivalent.
        /// </summary>
        /// <returns>
        /// A read-only version of the current instance. Or, if the current instance is immutable and doesn't have a read-only equivalent it may return a reference to itself.
        /// </returns>
        public ReadOnlyMatrixData ToReadOnly()
        {
            return this.ToReadOnlyInternal() as ReadOnlyMatrixData;
        }

        /// <summary>
        /// When overridden in a derived class, adds a dataobject's properties to a hash stream
        /// </summary>
        /// <param name="hashStream"> The stream to add the object to </param>
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // The base part is hashed first and Value after it. Changing this order changes every
            // resulting hash.
            ValueController.Hash(this.Value, hashStream);
        }

        #endregion // DataObject Functions

        /// <summary>
        /// Gets the string representation of this instance.
        /// </summary>
        /// <returns> The string representation of this instance. </returns>
        public override String ToString()
        {
            // This delegates to the matrix, so two instances with equal matrices give the same
            // text.
            return this.Value.ToString();
        }

        /// <summary>
        /// Creates a value that has been created from a file.
        /// </summary>
        /// <param name="filePath"> A file that contains the data to initialise this value with. </param>
        /// <param name="fileFormat"> The format the file is in. </param>
        /// <returns> A value that has been initialised with the contents of the file. </returns>
        public static MatrixData Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<MatrixData,MatrixData> controller = new DataControllerObject<MatrixData, MatrixData>();
            XDocument xDoc = XDocument.Load(filePath);
            // The root name is copied into "type" to mirror what MetaSerialize writes. Any
            // existing "type" attribute is overwritten.
            xDoc.Root.SetAttributeValue("type", xDoc.Root.Name);
            return controller.MetaDeserialize(xDoc.Root);
        }

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the MatrixData class.
        /// </summary>
        public MatrixData()
        {
            // The instance is reset during construction, so it starts with the controller's
            // default matrix.
            this.Reset();
        }

        /// <summary>
        /// Initialises a new instance of the MatrixData class.
        /// </summary>
        /// <param name="other"> The other MatrixData instance to copy the values from. </param>
        public MatrixData(MatrixData other)
            : this()
        {
            // this() has already reset the instance, so the deep copy overwrites a default state.
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MatrixData" /> class.
        /// </summary>
        /// <param name="value">The matrix to store.</param>
        public MatrixData(Matrix value)
        {
            // This constructor does not chain to this(), so Value is set directly through the
            // setter.
            this.Value = value;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MatrixData" /> class.
        /// </summary>
        /// <param name="value">The value to populate the matrix with.</param>
        public MatrixData(Single value)
        {
            // The single value is handed to the Matrix constructor to fill the matrix.
            this.Value = new Matrix(value);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MatrixData" /> class.
        /// </summary>
        /// <param name="values">An array containing the values to initialise the matrix with.</param>
        public MatrixData(Single[] values)
        {
            // The array is passed straight to the Matrix constructor, which governs the accepted
            // length and ordering.
            this.Value = new Matrix(values);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MatrixData"/> class.
        /// </summary>
        /// <param name="m11">The value of the Matrix.M11 member.</param>
        /// <param name="m12">The value of the Matrix.M12 member.</param>
        /// <param name="m13">The value of the Matrix.M13 member.</param>
        /// <param name="m14">The value of the Matrix.M14 member.</param>
        /// <param name="m21">The value of the Matrix.M21 member.</param>
        /// <param name="m22">The value of the Matrix.M22 member.</param>
        /// <param name="m23">The value of the Matrix.M23 member.</param>
        /// <param name="m24">The value of the Matrix.M24 member.</param>
        /// <param name="m31">The value of the Matrix.M31 member.</param>
        /// <param name="m32">The value of the Matrix.M32 member.</param>
        /// <param name="m33">The value of the Matrix.M33 member.</param>
        /// <param name="m34">The value of the Matrix.M34 member.</param>
        /// <param name="m41">The value of the Matrix.M41 member.</param>
        /// <param name="m42">The value of the Matrix.M42 member.</param>
        /// <param name="m43">The value of the Matrix.M43 member.</param>
        /// <param name="m44">The value of the Matrix.M44 member.</param>
        public MatrixData(
            Single m11, Single m12, Single m13, Single m14,
            Single m21, Single m22, Single m23, Single m24,
            Single m31, Single m32, Single m33, Single m34,
            Single m41, Single m42, Single m43, Single m44)
        {
            this.Value = new Matrix(
                m11, m12, m13, m14,
                m21, m22, m23, m24,
                m31, m32, m33, m34,
                m41, m42, m43, m44);
        }

        #endregion // Constructors
    } // LORVIVIO.TechArt.Data.Generic.MatrixData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
