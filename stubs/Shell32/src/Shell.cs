// Stands in for the Windows Shell COM library (Interop.Shell32: Shell, Folder, FolderItem). Only the
// 'Length' detail column (27) is known: it is read from the movie header of QuickTime/MP4 files.
using System;
using System.IO;
using System.Text;

namespace Shell32
{
    /// <summary>
    /// The shell: opens folders.
    /// </summary>
    public class Shell
    {
        /// <summary>
        /// The folder at the path; null when it does not exist.
        /// </summary>
        public Folder NameSpace(object vDir)
        {
            String path = Convert.ToString(vDir);
            return Directory.Exists(path) ? new Folder(path) : null;
        }
    }

    /// <summary>
    /// A file in a folder.
    /// </summary>
    public class FolderItem
    {
        internal FolderItem(String path)
        {
            Path = path;
        }

        public String Path { get; private set; }

        public String Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }
    }

    /// <summary>
    /// A folder and the detail columns of its items.
    /// </summary>
    public class Folder
    {
        /// <summary>
        /// Column of the play length ("hh:mm:ss") of audio and video files.
        /// </summary>
        public const int LengthColumn = 27;

        private readonly String m_path;

        internal Folder(String path)
        {
            m_path = path;
        }

        /// <summary>
        /// The item with that name; null when there is none.
        /// </summary>
        public FolderItem ParseName(String bName)
        {
            String path = Path.Combine(m_path, bName);
            return File.Exists(path) ? new FolderItem(path) : null;
        }

        /// <summary>
        /// The text of a detail column for an item; empty when the column is unknown or the file
        /// does not have it.
        /// </summary>
        public String GetDetailsOf(object vItem, int iColumn)
        {
            FolderItem item = vItem as FolderItem;
            if (null == item || LengthColumn != iColumn)
                return String.Empty;

            TimeSpan? length = ReadMovieLength(item.Path);
            return length.HasValue ? length.Value.ToString(@"hh\:mm\:ss") : String.Empty;
        }

        /// <summary>
        /// Duration from the 'mvhd' atom inside 'moov' of a QuickTime/MP4 file.
        /// </summary>
        private static TimeSpan? ReadMovieLength(String path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                long end = reader.BaseStream.Length;
                while (reader.BaseStream.Position + 8 <= end)
                {
                    long start = reader.BaseStream.Position;
                    long size = ReadUInt(reader, 4);
                    String type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    if (1 == size)
                        size = ReadUInt(reader, 8);
                    else if (0 == size)
                        size = end - start;
                    if (size < 8)
                        return null;

                    if ("moov" == type)
                    {
                        // Descend into the movie atom.
                        end = start + size;
                        continue;
                    }
                    if ("mvhd" == type)
                    {
                        int version = reader.ReadByte();
                        reader.ReadBytes(3);
                        int dateSize = (0 == version) ? 4 : 8;
                        reader.ReadBytes(dateSize * 2);
                        long timeScale = ReadUInt(reader, 4);
                        long duration = ReadUInt(reader, dateSize);
                        if (0 == timeScale)
                            return null;
                        return TimeSpan.FromSeconds(duration / timeScale);
                    }
                    reader.BaseStream.Position = start + size;
                }
            }
            return null;
        }

        /// <summary>
        /// Big-endian unsigned integer of 4 or 8 bytes.
        /// </summary>
        private static long ReadUInt(BinaryReader reader, int byteCount)
        {
            long value = 0;
            foreach (byte b in reader.ReadBytes(byteCount))
                value = (value << 8) | b;
            return value;
        }
    }
}
