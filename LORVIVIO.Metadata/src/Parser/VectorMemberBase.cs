/*
 * Models the float vector members of a structure definition, each holding an initial value of Size
 * components plus one minimum, maximum and step. The base constructor fixes Size and resets the
 * defaults. It then parses the element's general data, initial value, range and step before moving
 * the reader past the element. The typed subclasses only fix the component count and the reported
 * type name. The aligned variants inherit all parsing from the plain vector of the same size, and
 * VecBoolVMember reads only the general member data.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Float vector member base: an initial value of Size components plus range and step.
    /// </summary>
    public abstract class VectorMemberBase : MemberBase, IMemberInitialValue<float[]>, IMemberRange<float>, IMemberStep<float>
    {
        #region Properties
        /// <summary>
        /// Number of components.
        /// </summary>
        [Browsable(false)]
        public int Size { get; private set; }

        /// <summary>
        /// Reset allocates Size zeros here, so an element without an initial value keeps an
        /// all-zero vector of the right length.
        /// </summary>
        [Category("Vector")]
        [Description("Initial value.")]
        public float[] Init { get; set; }

        /// <summary>
        /// One bound shared by every component, not one bound per component.
        /// </summary>
        [Category("Vector")]
        [Description("Minimum component value.")]
        public float Minimum { get; set; }

        [Category("Vector")]
        [Description("Maximum component value.")]
        public float Maximum { get; set; }

        [Category("Vector")]
        [Description("UI widget increment/decrement value.")]
        public float Step { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        protected VectorMemberBase(Structure parentStructure, XmlTextReader reader, int size)
            : base(parentStructure, reader)
        {
            // Size must be set before Reset, because Reset sizes Init from it. In the other order
            // Init would be allocated with zero components.
            this.Size = size;
            Reset();
            // Parsing comes after Reset so values read from the element replace the defaults. The
            // three generic steps are typed to match the interfaces this class implements.
            ParseMemberData(reader);
            this.ParseMemberInitialValueData<float[]>(reader);
            this.ParseMemberRangeData<float>(reader);
            this.ParseMemberStepData<float>(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }
        #endregion // Constructor(s)

        #region Public Methods
        public override void Reset()
        {
            base.Reset();
            this.Init = new float[this.Size];
            // The default range is symmetric, from -3.4028234e+35 to 3.4028234e+35. ParseMin and
            // ParseMax below pass the same values as their last argument.
            this.Minimum = -3.4028234e+35f;
            this.Maximum = 3.4028234e+35f;
            this.Step = 0.1f;
        }

        /// <summary>
        /// The parse methods are explicit interface implementations, so they can only be reached
        /// through the interface types. Each passes the value Reset uses for its property as the
        /// last argument, e.g. 0.0f here, which is what every Init component holds after Reset.
        /// </summary>
        bool IMemberInitialValue<float[]>.Parse(String s, ref float[] parseResult)
        {
            // Asks for Size components, so for a Vector3 member the one string is parsed as three
            // floats.
            return Util.Parser.GetMulitpleFloatValuesFromString(s, this, out parseResult, this.Size, 0.0f);
        }

        bool IMemberRange<float>.ParseMin(String s, ref float parseResult)
        {
            return Util.Parser.GetFloatValue(s, this, out parseResult, -3.4028234e+35f);
        }

        bool IMemberRange<float>.ParseMax(String s, ref float parseResult)
        {
            return Util.Parser.GetFloatValue(s, this, out parseResult, 3.4028234e+35f);
        }

        bool IMemberStep<float>.Parse(String s, ref float parseResult)
        {
            return Util.Parser.GetFloatValue(s, this, out parseResult, 0.1f);
        }
        #endregion // Public Methods
    } // VectorMemberBase

    /// <summary>
    /// Vector2 Structure Member.
    /// </summary>
    public class Vector2Member : VectorMemberBase
    {
        public Vector2Member(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader, 2)
        {
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "Vector2"; }
        }
    } // Vector2Member

    /// <summary>
    /// Vector3 Structure Member.
    /// </summary>
    public class Vector3Member : VectorMemberBase
    {
        public Vector3Member(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader, 3)
        {
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "Vector3"; }
        }
    } // Vector3Member

    /// <summary>
    /// Vector4 Structure Member.
    /// </summary>
    public class Vector4Member : VectorMemberBase
    {
        public Vector4Member(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader, 4)
        {
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "Vector4"; }
        }
    } // Vector4Member

    /// <summary>
    /// Vec2V (aligned vector) Structure Member.
    /// </summary>
    public class Vec2VMember : Vector2Member
    {
        /// <summary>
        /// Same size, defaults and parsing as Vector2Member; only the reported type name differs.
        /// </summary>
        public Vec2VMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "Vec2V"; }
        }
    } // Vec2VMember

    /// <summary>
    /// Vec3V (aligned vector) Structure Member.
    /// </summary>
    public class Vec3VMember : Vector3Member
    {
        /// <summary>
        /// Inherits the three-component parsing of Vector3Member unchanged.
        /// </summary>
        public Vec3VMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "Vec3V"; }
        }
    } // Vec3VMember

    /// <summary>
    /// Vec4V (aligned vector) Structure Member.
    /// </summary>
    public class Vec4VMember : Vector4Member
    {
        /// <summary>
        /// Inherits the four-component parsing of Vector4Member unchanged.
        /// </summary>
        public Vec4VMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "Vec4V"; }
        }
    } // Vec4VMember

    /// <summary>
    /// VecBoolV (four bools) Structure Member.
    /// </summary>
    public class VecBoolVMember : MemberBase
    {
        /// <summary>
        /// Unlike the float vectors, parses no initial value, range or step. Reset and
        /// ParseMemberData alone set its state before the reader skips to the end of the element.
        /// </summary>
        public VecBoolVMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
            Reset();
            ParseMemberData(reader);
            MemberFactory.ReadToEndOfElement(reader);
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return "VecBoolV"; }
        }
    } // VecBoolVMember

} // LORVIVIO.Metadata.Parser namespace
