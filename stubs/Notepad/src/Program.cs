// Stand-in for the Windows text editor (notepad.exe): instead of opening a window it writes the text file it is
// given to standard output, so that a program waiting for the editor to close carries on.
using System;
using System.IO;

namespace NotepadHost
{
    public static class Program
    {
        /// <summary>
        /// notepad [file]: shows the file's text; a missing file is reported as the editor would.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return (0);
            }

            string filename = String.Join(" ", args);
            if (!File.Exists(filename))
            {
                Console.Error.WriteLine("Cannot find the {0} file.", filename);
                return (1);
            }

            Console.Write(File.ReadAllText(filename));
            return (0);
        }
    }
}
