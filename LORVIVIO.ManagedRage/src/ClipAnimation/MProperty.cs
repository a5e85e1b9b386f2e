/*
 * Holds a named list of attributes and turns them into native properties on demand, in either the
 * binary-clip form or the XML-clip form. MClip calls these generators while saving. Each call
 * allocates a new native object, names it and attaches the native form of the attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.ClipAnimation;

namespace LORVIVIO.ManagedRage.ClipAnimation
{
    public partial class MProperty : System.IDisposable
    {
        /// <summary>
        /// Stored by reference, so the list passed to the constructor is shared and later changes
        /// to it appear in generated output.
        /// </summary>
        private List<MPropertyAttribute> m_Attributes;
        private String m_Name;
        #region Constructors
        public MProperty(String name, List<MPropertyAttribute> attributes)
        {
            m_Attributes = attributes;
            m_Name = name;
        }
        #endregion

        /// <summary>
        /// Allocates a native block through cnew_size_t and casts it with dcast_crProperty. The
        /// name is copied to a temporary ANSI buffer that is freed right after set_name. Attributes
        /// whose generator returns null are skipped, so three attributes where one yields null give
        /// a native property with two.
        /// </summary>
        unsafe public rage.crProperty* GenerateUnmanagedProperty()
        {
            rage.crProperty* crProperty = dcast_crProperty((rage.crProperty*)
                    cnew_size_t(64U));
            sbyte* ansiName = (sbyte*)
                    Marshal.StringToHGlobalAnsi(m_Name);

            set_name(crProperty, ansiName);
            Marshal.FreeHGlobal((IntPtr)ansiName);

            for (int i = 0; i < m_Attributes.Count; i++)
            {
                rage.crPropertyAttribute* newattr;
                if ((newattr = m_Attributes[i].GenerateUnmanagedAttribute()) != null)
                {
                    add_attributes_crProperty(crProperty, newattr);
                }
            }

            return crProperty;
        }

        /// <summary>
        /// Follows the same steps as GenerateUnmanagedProperty, but builds the XML property type
        /// and uses the XML attribute generators.
        /// </summary>
        unsafe public rage.PropertyXML* GenerateUnmanagedPropertyXml()
        {
            rage.PropertyXML* property = dcast_prop_xml((rage.PropertyXML*)
                    cnew_size_t(40U));
            sbyte* ansiName = (sbyte*)
                    Marshal.StringToHGlobalAnsi(m_Name);

            set_name_prop_xml(property, ansiName);
            Marshal.FreeHGlobal((IntPtr)ansiName);

            for (int i = 0; i < m_Attributes.Count; i++)
            {
                rage.PropertyAttributeXML* newattr;
                if ((newattr = m_Attributes[i].GenerateUnmanagedAttributeXml()) != null)
                {
                    add_attributes_prop_xml(property, newattr);
                }
            }

            return property;
        }

        public List<MPropertyAttribute> GetPropertyAttributes()
        {
            return m_Attributes;
        }

        public String GetName()
        {
            return m_Name;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
