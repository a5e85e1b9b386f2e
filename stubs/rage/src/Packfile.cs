// Stand-in for the native rage pack file (fiPackfile). The engine's own archive format is not rebuilt: the
// stand-in reads a pack file as a zip archive. Each file in it is an entry (a plain file, not a compiled
// resource) whose physical size is its stored size and whose virtual size is its full size.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

// Each native struct's slot (m_Object) is written through pointers by NativeHandle, never by assignment.
#pragma warning disable 0649

namespace rage
{
    public struct fiPackfile { internal IntPtr m_Object; }

    public static unsafe partial class Globals
    {
        /// <summary>Opens the pack file; null when it cannot be read.</summary>
        public static fiPackfile* packfile_load(sbyte* filename)
        {
            try
            {
                return (fiPackfile*)NativeHandle.New(ZipFile.OpenRead(Str(filename)));
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return null;
            }
        }

        public static void packfile_close(fiPackfile* packfile)
        {
            NativeHandle.Get<ZipArchive>(packfile).Dispose();
            NativeHandle.Delete(packfile);
        }

        public static int packfile_get_entry_count(fiPackfile* packfile)
        {
            return NativeHandle.Get<ZipArchive>(packfile).Entries.Count;
        }

        /// <summary>The entry at index: its folder inside the pack file, its name, sizes and kind.</summary>
        public static void packfile_get_entry(fiPackfile* packfile, int index, sbyte** path, sbyte** name,
            ulong* physicalSize, ulong* virtualSize, bool* isResource, bool* isFile)
        {
            ZipArchiveEntry entry = NativeHandle.Get<ZipArchive>(packfile).Entries[index];
            string fullName = entry.FullName.Replace('\\', '/');
            bool directory = fullName.EndsWith("/");
            fullName = fullName.TrimEnd('/');
            int slash = fullName.LastIndexOf('/');
            *path = NativeHandle.Str(slash < 0 ? String.Empty : fullName.Substring(0, slash));
            *name = NativeHandle.Str(fullName.Substring(slash + 1));
            *physicalSize = (ulong)entry.CompressedLength;
            *virtualSize = (ulong)entry.Length;
            *isResource = false;
            *isFile = !directory;
        }

        /// <summary>
        /// The size of the named entry (path inside the pack file), copying up to size bytes of it into buffer;
        /// -1 when there is no such entry.
        /// </summary>
        public static long packfile_extract(fiPackfile* packfile, sbyte* entryName, byte* buffer, long size)
        {
            string wanted = Str(entryName).Replace('\\', '/');
            ZipArchiveEntry entry = NativeHandle.Get<ZipArchive>(packfile).Entries
                .FirstOrDefault(e => String.Equals(e.FullName.Replace('\\', '/'), wanted, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                return -1;
            using (Stream stream = entry.Open())
            {
                long copied = 0;
                int read;
                byte[] chunk = new byte[81920];
                while (copied < size && (read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, size - copied))) > 0)
                {
                    for (int i = 0; i < read; ++i)
                        buffer[copied + i] = chunk[i];
                    copied += read;
                }
            }
            return entry.Length;
        }
    }
}
