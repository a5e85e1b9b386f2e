using System;
using System.Windows.Media;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the property should be initialized to the specified value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InitValueAttribute : Attribute
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="InitValueAttribute"/> class.
        /// </summary>
        /// <param name="initValue">The initialization value for the associated property.</param>
        /// <remarks>
        /// It is the callers responsibility to ensure that this parameter is valid for the
        /// associated property as no checking will be performed.
        /// </remarks>
        public InitValueAttribute(object initValue)
        {
            // The value is stored unchecked; a mismatched type only surfaces where it is applied.
            this.InitializationValue = initValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InitValueAttribute"/> class.
        /// </summary>
        /// <param name="type">The type of parameter that is to be used for the constructor.</param>
        /// <param name="constructorParam">
        /// A value that is suitable for use as an initisalization value in the constructor.
        /// </param>
        /// <remarks>
        /// It is the callers responsibility to ensure that this parameter is valid for the
        /// associated property as no checking will be performed.
        /// </remarks>
        public InitValueAttribute(Type type, object constructorParam)
        {
            if (type == typeof(Color))
            {
                // Each byte is masked and shifted out of a packed 32-bit value, with alpha in the
                // top byte. For example, 0x80000000 gives alpha 0x80. The cast to uint throws
                // InvalidCastException unless the argument is boxed as a uint.
                byte alpha = (byte)(((uint)constructorParam & 0xFF000000) >> 24);
                byte red = (byte)(((uint)constructorParam & 0x00FF0000) >> 16);
                byte green = (byte)(((uint)constructorParam & 0x0000FF00) >> 8);
                byte blue = (byte)(((uint)constructorParam & 0x000000FF) >> 0);
                this.InitializationValue = Color.FromArgb(alpha, red, green, blue);
            }
            else
            {
                // Any other type is built by passing the argument to a matching constructor. A
                // missing constructor throws MissingMethodException.
                this.InitializationValue = Activator.CreateInstance(type, constructorParam);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the value that the property should be initialized to.
        /// </summary>
        public object InitializationValue { get; private set; }
        #endregion
    } // LORVIVIO.Editor.Attributes.InitValueAttribute
} // LORVIVIO.Editor.Attributes
