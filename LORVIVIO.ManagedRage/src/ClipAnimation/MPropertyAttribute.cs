using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.ManagedRage.ClipAnimation
{
    /// <summary>
    /// A named attribute of a clip property. Attribute kinds that have no managed class of their own keep a copy
    /// of the native attribute they were read from, so a save writes them back unchanged.
    /// </summary>
    public class MPropertyAttribute : System.IDisposable
    {
        protected String m_Name;
        private unsafe rage.crPropertyAttribute* m_UnmanagedAttribute;

        #region Constructors
        protected MPropertyAttribute(String name)
        {
            m_Name = name;
        }

        /// <summary>
        /// Takes ownership of the native attribute.
        /// </summary>
        internal unsafe MPropertyAttribute(rage.crPropertyAttribute* attribute)
        {
            m_Name = new String(get_attribute_name(attribute));
            m_UnmanagedAttribute = attribute;
        }
        #endregion

        public String GetName()
        {
            return m_Name;
        }

        /// <summary>
        /// Allocates a new native attribute; null when there is nothing to write.
        /// </summary>
        unsafe public virtual rage.crPropertyAttribute* GenerateUnmanagedAttribute()
        {
            return (m_UnmanagedAttribute != null) ? clone_attribute(m_UnmanagedAttribute) : null;
        }

        unsafe public virtual rage.PropertyAttributeXML* GenerateUnmanagedAttributeXml()
        {
            rage.crPropertyAttribute* attribute = GenerateUnmanagedAttribute();
            return (attribute != null) ? to_attribute_xml(attribute) : null;
        }

        /// <summary>
        /// Builds the managed attribute for a native one, taking ownership of it.
        /// </summary>
        internal static unsafe MPropertyAttribute FromUnmanaged(rage.crPropertyAttribute* attribute)
        {
            if (!is_attribute_string(attribute))
                return new MPropertyAttribute(attribute);
            MPropertyAttributeString result = new MPropertyAttributeString(new String(get_attribute_name(attribute)),
                new String(get_attribute_string(attribute)));
            delete_attribute(attribute);
            return result;
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (m_UnmanagedAttribute != null)
            {
                delete_attribute(m_UnmanagedAttribute);
                m_UnmanagedAttribute = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A string attribute of a clip property.
    /// </summary>
    public class MPropertyAttributeString : MPropertyAttribute
    {
        private String m_String;

        public MPropertyAttributeString(String name, String value)
            : base(name)
        {
            m_String = value;
        }

        public String GetString()
        {
            return m_String;
        }

        unsafe public override rage.crPropertyAttribute* GenerateUnmanagedAttribute()
        {
            sbyte* name = (sbyte*)Marshal.StringToHGlobalAnsi(m_Name);
            sbyte* value = (sbyte*)Marshal.StringToHGlobalAnsi(m_String);
            rage.crPropertyAttribute* attribute = new_attribute_string(name, value);
            Marshal.FreeHGlobal((IntPtr)name);
            Marshal.FreeHGlobal((IntPtr)value);
            return attribute;
        }
    }
}
