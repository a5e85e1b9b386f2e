/*
 * Wraps a native PSO file handle together with its root structure, schema catalog and structure
 * map, and lets the file be saved to disk. Only the structure map is created up front; the native
 * pointer and the root are held in internal fields. Save passes the native pointer to the native
 * save routine, and disposal releases the schema catalog and then the native object.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace LORVIVIO.ManagedRage
{
    public unsafe class MPsoFile : IDisposable
    {
        public MPsoFile()
        {
            m_UnmanagedFile = null;
            m_SchemaCatalog = null;
            m_StructureMap = new MPsoStructureMap();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is true, the schema catalog is also disposed if it is disposable;
        /// otherwise only the native file is released.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                DisposeUnmanaged();
            }
        }

        public MPsoStruct RootInstance
        {
            get { return m_Root; }
        }

        public MPsoSchemaCatalog SchemaCatalog
        {
            get { return m_SchemaCatalog; }
        }

        public MPsoStructureMap StructureMap
        {
            get { return m_StructureMap; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Save(string filename)
        {
            // The filename is copied into unmanaged ANSI memory for the native call, and the
            // finally block frees it even if the save throws.
            IntPtr filenamePtr = Marshal.StringToHGlobalAnsi(filename);
            try
            {
                sbyte* psbyFilename = (sbyte*)filenamePtr.ToPointer();
                return RageInternal.mPsoFileSave(m_UnmanagedFile, psbyFilename);
            }
            finally
            {
                Marshal.FreeHGlobal(filenamePtr);
            }
        }

        private void DisposeManaged()
        {
            IDisposable schemaDisposable = m_SchemaCatalog as IDisposable;
            if (schemaDisposable != null)
            {
                schemaDisposable.Dispose();
            }

            DisposeUnmanaged();
        }

        private void DisposeUnmanaged()
        {
            // Shutdown runs before destroy, and the pointer is then cleared so a second dispose
            // skips the native release.
            rage.psoFile* unmanagedFile = m_UnmanagedFile;
            if (unmanagedFile != null)
            {
                RageInternal.mPsoFileShutdown(unmanagedFile);
                RageInternal.mPsoFileDestroy(unmanagedFile);
                m_UnmanagedFile = null;
            }
        }

        internal unsafe rage.psoFile* m_UnmanagedFile;
        internal MPsoStruct m_Root;
        internal MPsoSchemaCatalog m_SchemaCatalog;
        internal readonly MPsoStructureMap m_StructureMap;
    }
}
