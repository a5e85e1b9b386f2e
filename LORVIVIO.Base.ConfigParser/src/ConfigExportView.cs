/*
 * Allocates a fixed-size native block, builds an export view in it through Module1, and keeps the
 * returned pointer until Dispose tears it down and frees it. There is no adopting constructor, so
 * every instance owns its pointer.
 */
using System;
using configParser;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ConfigExportView : global::System.IDisposable
    {
        protected unsafe configParser.ConfigExportView* m_pView;

        public unsafe ConfigExportView()
        {
            m_pView = null;

            configParser.ConfigExportView* configExportViewPointer = (configParser.ConfigExportView*)Module1.AllocateMemory(7368ul);
            bool constructed = false;
            configParser.ConfigExportView* view;
            // A throw from CreateExportView skips setting constructed, so the finally block frees
            // the block and no half-built view is kept.
            try
            {
              if (configExportViewPointer != null)
              {
                view = Module1.CreateExportView(configExportViewPointer);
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
                Module1.FreeMemory(configExportViewPointer);
              }
            }
            // When allocation returned null, the pointer stays null and Dispose skips native
            // cleanup.
            m_pView = view;
        }


        /// <summary>
        /// Tears down and then frees the view. The pointer is nulled afterwards, so a second
        /// Dispose does nothing.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
          // Native memory is released only on the disposing path; Dispose(false) does nothing.
          if (disposing)
          {
            configParser.ConfigExportView* ptr = m_pView;
            if (ptr != null)
            {
              Module1.DisposeExportView(ptr);
              Module1.FreeMemory(ptr);
              m_pView = null;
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
