namespace LORVIVIO.Base.Media
{

    /// <summary>
    /// A colour with red, green, blue and alpha channels, each from 0 to 1.
    /// </summary>
    public class Color
    {
        #region Properties
        /// <summary>
        /// Red channel.
        /// </summary>
        public float R { get; private set; }

        /// <summary>
        /// Green channel.
        /// </summary>
        public float G { get; private set; }

        /// <summary>
        /// Blue channel.
        /// </summary>
        public float B { get; private set; }

        /// <summary>
        /// Alpha channel (0 is fully transparent).
        /// </summary>
        public float A { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructs a colour from its channels.
        /// </summary>
        /// <param name="r">Red, 0 to 1</param>
        /// <param name="g">Green, 0 to 1</param>
        /// <param name="b">Blue, 0 to 1</param>
        /// <param name="a">Alpha, 0 to 1</param>
        public Color(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Media namespace
