using System;
using System.IO;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// File name helpers for display.
    /// </summary>
    public static class cFileUtil
    {
        private const String Ellipsis = "...";

        /// <summary>
        /// Shortens a path to at most maxLength characters for display by putting "..." in place
        /// of the directories after the root, dropping the outermost first, so that the root and
        /// the file name stay ("C:\...\tools\bin\file.txt"). A file name that does not fit even
        /// then keeps its last characters after "...".
        /// </summary>
        public static String ShortenPathname(String pathname, int maxLength)
        {
            if (pathname == null || pathname.Length <= maxLength)
                return (pathname);

            char separator = (pathname.IndexOf('\\') >= 0) ? '\\' : '/';
            String root = Path.GetPathRoot(pathname) ?? String.Empty;
            String[] parts = pathname.Substring(root.Length).Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int skip = 1; skip < parts.Length; ++skip)
            {
                String candidate = root + Ellipsis + separator + String.Join(separator.ToString(), parts, skip, parts.Length - skip);
                if (candidate.Length <= maxLength)
                    return (candidate);
            }

            String filename = (parts.Length > 0) ? parts[parts.Length - 1] : pathname;
            int keep = System.Math.Max(0, maxLength - Ellipsis.Length);
            return (Ellipsis + filename.Substring(System.Math.Max(0, filename.Length - keep)));
        }
    } // cFileUtil
} // LORVIVIO.Base.IO namespace
