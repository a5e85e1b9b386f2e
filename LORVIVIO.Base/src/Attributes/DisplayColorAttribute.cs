using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// The colour an enum field is shown in, as alpha, red, green and blue bytes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayColorAttribute : Attribute
    {
        /// <summary>
        /// Constructor for an opaque colour.
        /// </summary>
        /// <param name="r">Red.</param>
        /// <param name="g">Green.</param>
        /// <param name="b">Blue.</param>
        public DisplayColorAttribute(byte r, byte g, byte b)
            : this(255, r, g, b)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a">Alpha.</param>
        /// <param name="r">Red.</param>
        /// <param name="g">Green.</param>
        /// <param name="b">Blue.</param>
        public DisplayColorAttribute(byte a, byte r, byte g, byte b)
        {
            this.A = a;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        /// <summary>
        /// Alpha.
        /// </summary>
        public byte A { get; private set; }

        /// <summary>
        /// Red.
        /// </summary>
        public byte R { get; private set; }

        /// <summary>
        /// Green.
        /// </summary>
        public byte G { get; private set; }

        /// <summary>
        /// Blue.
        /// </summary>
        public byte B { get; private set; }
    }

} // LORVIVIO.Base.Attributes namespace
