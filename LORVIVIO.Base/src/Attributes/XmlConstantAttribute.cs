using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// String that stands for an enum field in XML files.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class XmlConstantAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="constant">String written in XML for the field.</param>
        public XmlConstantAttribute(String constant)
        {
            this.Constant = constant;
        }

        /// <summary>
        /// String written in XML for the field.
        /// </summary>
        public String Constant { get; private set; }
    }

} // LORVIVIO.Base.Attributes namespace
