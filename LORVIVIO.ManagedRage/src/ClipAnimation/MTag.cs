/*
 * Describes a named tag over a start-to-end range with one attached property, and produces the
 * native tag that MClip adds to a Normal clip when saving.
 */
using System;

using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.ClipAnimation;

namespace LORVIVIO.ManagedRage.ClipAnimation
{
    public partial class MTag : System.IDisposable
    {
        private String m_Name;
        /// <summary>
        /// Boxed numbers; any type Convert.ToSingle accepts will work, so an int 5 becomes 5.0f
        /// when the native tag is built.
        /// </summary>
        private ValueType m_Start;
        private ValueType m_End;
        private MProperty m_Property;
        #region Constructors
        public MTag(String name, ValueType start, ValueType end, MProperty prop)
        {
            m_Name = name;
            m_Start = start;
            m_End = end;
            m_Property = prop;
        }
        #endregion

        /// <summary>
        /// Each call allocates a new native tag and a new native property for it, and only the
        /// range and the property reach the native tag. A start or end that cannot be converted
        /// throws during conversion.
        /// </summary>
        unsafe public rage.crTag* GenerateUnmanagedTag()
        {
            rage.crTag* crtag = dcast_crTag((rage.crTag*)cnew_size_t(80U)); 
            set_start_and_end(crtag, 
                System.Convert.ToSingle(m_Start), 
                System.Convert.ToSingle(m_End));
            set_property(crtag, m_Property.GenerateUnmanagedProperty());
            return crtag;
        }

        public String GetName()
        {
            return m_Name;
        }

        public ValueType GetStart()
        {
            return m_Start;
        }

        public ValueType GetEnd()
        {
            return m_End;
        }

        /// <summary>
        /// No check is made that start stays at or below end.
        /// </summary>
        public void SetStart(ValueType start)
        {
            m_Start = start;
        }

        public void SetEnd(ValueType end)
        {
            m_End = end;
        }

        public MProperty GetProperty()
        {
            return m_Property;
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
