using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Defines the UI control (e.g. string, Vec3/4, Quaternion, Matrix) to use on the generated
    /// model property specified by the BitsetAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ClassGenTypeAttribute : Attribute
    {
        /// <summary>
        /// The value is stored as given, with no validation of the type name.
        /// </summary>
        public ClassGenTypeAttribute(string classGenType)
        {
            ClassGenType = classGenType;
        }

        /// <summary>
        /// Gets the class gen type name.
        /// </summary>
        public string ClassGenType { get; private set; }
    } // LORVIVIO.Editor.Attributes.ClassGenTypeAttribute
} // LORVIVIO.Editor.Attributes
