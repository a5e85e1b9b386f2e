using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LORVIVIO.ManagedRage
{
    /// <summary>
    /// One entry of a pack file.
    /// </summary>
    public class PackEntry
    {
        public PackEntry(String path, String name, Int64 physicalSize, Int64 virtualSize, bool isResource, bool isFile)
        {
            Path = path;
            Name = name;
            PhysicalSize = physicalSize;
            VirtualSize = virtualSize;
            IsResource = isResource;
            IsFile = isFile;
        }

        /// <summary>Folder of the entry inside the pack file ("" at its root).</summary>
        public String Path { get; private set; }

        /// <summary>File name of the entry.</summary>
        public String Name { get; private set; }

        /// <summary>Size of the entry as stored in the pack file.</summary>
        public Int64 PhysicalSize { get; private set; }

        /// <summary>Size of the entry once loaded.</summary>
        public Int64 VirtualSize { get; private set; }

        /// <summary>True for a compiled resource.</summary>
        public bool IsResource { get; private set; }

        /// <summary>True for a plain file.</summary>
        public bool IsFile { get; private set; }
    }

    /// <summary>
    /// A pack file (archive) opened for reading: its entries and their data.
    /// </summary>
    public class Packfile : IDisposable
    {
        private unsafe rage.fiPackfile* m_UnmanagedPackfile;
        private List<PackEntry> m_Entries;

        /// <summary>
        /// The entries of the loaded pack file; null until a Load succeeds.
        /// </summary>
        public List<PackEntry> Entries
        {
            get { return m_Entries; }
        }

        /// <summary>
        /// Opens the pack file and reads its entry list, closing any pack file opened before. False when it
        /// cannot be read.
        /// </summary>
        public unsafe bool Load(String filename)
        {
            Close();
            sbyte* ansiFilename = (sbyte*)Marshal.StringToHGlobalAnsi(filename);
            m_UnmanagedPackfile = packfile_load(ansiFilename);
            Marshal.FreeHGlobal((IntPtr)ansiFilename);
            if (m_UnmanagedPackfile == null)
                return false;

            m_Entries = new List<PackEntry>();
            int count = packfile_get_entry_count(m_UnmanagedPackfile);
            for (int i = 0; i < count; i++)
            {
                sbyte* path;
                sbyte* name;
                ulong physicalSize, virtualSize;
                bool isResource, isFile;
                packfile_get_entry(m_UnmanagedPackfile, i, &path, &name, &physicalSize, &virtualSize, &isResource, &isFile);
                m_Entries.Add(new PackEntry(new String(path), new String(name), (long)physicalSize, (long)virtualSize, isResource, isFile));
            }
            return true;
        }

        /// <summary>
        /// The entry with the given file name at the pack file's root; null if there is none.
        /// </summary>
        public PackEntry FindEntry(String name)
        {
            return FindEntry(name, false);
        }

        /// <summary>
        /// The first entry with the given file name (case-insensitive), at the root only or, with recursive, in
        /// any folder; null if there is none.
        /// </summary>
        public PackEntry FindEntry(String name, bool recursive)
        {
            if (m_Entries == null)
                return null;
            return m_Entries.Find(entry => (recursive || entry.Path.Length == 0)
                && String.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The data of the entry at the given path inside the pack file; null if there is no such entry.
        /// </summary>
        public unsafe byte[] Extract(String entryPath)
        {
            if (m_UnmanagedPackfile == null)
                return null;
            sbyte* ansiEntryPath = (sbyte*)Marshal.StringToHGlobalAnsi(entryPath);
            try
            {
                long size = packfile_extract(m_UnmanagedPackfile, ansiEntryPath, null, 0);
                if (size < 0)
                    return null;
                byte[] data = new byte[size];
                fixed (byte* buffer = data)
                {
                    packfile_extract(m_UnmanagedPackfile, ansiEntryPath, buffer, size);
                }
                return data;
            }
            finally
            {
                Marshal.FreeHGlobal((IntPtr)ansiEntryPath);
            }
        }

        /// <summary>
        /// Closes the pack file; Entries is null afterwards.
        /// </summary>
        public unsafe void Close()
        {
            if (m_UnmanagedPackfile != null)
            {
                packfile_close(m_UnmanagedPackfile);
                m_UnmanagedPackfile = null;
            }
            m_Entries = null;
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }
    }
}
