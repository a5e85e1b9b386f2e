/*
 * Wraps a native config core view and frees it on Dispose only when this object allocated it. One
 * constructor adopts a caller's pointer without taking ownership. The other allocates a fixed-size
 * native block, builds the view in it, and owns the result.
 */
using System;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ConfigCoreView : IDisposable
    {
        /// <summary>
        /// The settings level to retrieve.
        /// </summary>
        public enum SettingsLocation
        {
            NETWORK = 1,
            PROJECT = 3,
            GLOBAL = 2,
            INDETERMINATE = 0,
        }

        /// <summary>
        /// Null after an owned view is disposed, or when allocation returned null.
        /// </summary>
        protected unsafe configParser.ConfigCoreView* m_pView;

        /// <summary>
        /// True only for the parameterless constructor, so Dispose never frees a pointer that a
        /// caller passed in.
        /// </summary>
        protected bool m_ownedPtr;

        public unsafe ConfigCoreView(configParser.ConfigCoreView* pView)
        {
            m_pView = pView;
            m_ownedPtr = false;
        }


        public unsafe ConfigCoreView()
        {
            m_pView = null;
            m_ownedPtr = true;

            configParser.ConfigCoreView* configCoreViewPointer = (configParser.ConfigCoreView*)Module1.AllocateMemory(5960ul);
            bool constructed = false;
            configParser.ConfigCoreView* view;
            // If CreateConfigCoreView throws, constructed stays false and the finally block frees
            // the block before the exception leaves the constructor.
            try
            {
                if (configCoreViewPointer != null)
                {
                    view = Module1.CreateConfigCoreView(configCoreViewPointer);
                }
                else
                {
                    view = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.FreeMemory(configCoreViewPointer);
                }
            }
            m_pView = view;
        }


        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                // An adopted pointer is left alone here, so whoever created it must release it.
                if (m_ownedPtr)
                {
                    configParser.ConfigCoreView* ptr = m_pView;
                    if (ptr != null)
                    {
                        // Native teardown must run before the memory is freed. The pointer is
                        // nulled afterwards.
                        Module1.DisposeConfigCoreView(ptr);
                        Module1.FreeMemory(ptr);
                        m_pView = null;
                    }
                }
            }
        }


        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
