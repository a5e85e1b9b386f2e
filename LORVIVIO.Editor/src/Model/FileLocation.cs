/*
 * Holds a position in a file, made of a line, a column and a full path, for validation results.
 * All three values stay writable after construction.
 */
using System;

namespace LORVIVIO.Editor.Model
{

    public class FileLocation : ValidationLocation
    {
        /// <summary>
        /// This shared marker has line and column -1 and an empty path. Its setters are public, so
        /// a write to it changes it for every caller.
        /// </summary>
        private static readonly FileLocation _notApplicable = new FileLocation(-1, -1, String.Empty);
        private int _column;
        private string _fullPath;
        private int _line;

        public FileLocation(int line, int column, string fullPath)
        {
            _line = line;
            _column = column;
            _fullPath = fullPath;
        }

        /// <summary>
        /// A static readonly instance of the <see cref="FileLocation"/> class that represents an invalid instance.
        /// </summary>
        public static FileLocation NotApplicable
        {
            get { return _notApplicable; }
        }

        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }

        public string FullPath
        {
            get { return _fullPath; }
            set { _fullPath = value; }
        }

        public int Line
        {
            get { return _line; }
            set { _line = value; }
        }
    }

} // LORVIVIO.Editor.Model namespace
