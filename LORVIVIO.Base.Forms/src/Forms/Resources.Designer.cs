using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace LORVIVIO.Base.Forms
{
    /// <summary>
    /// Strongly typed access to the assembly's images (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// Cached ResourceManager instance used by this class.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("LORVIVIO.Base.Forms.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Culture used for resource lookups; null for the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Undo button image.
        /// </summary>
        internal static Bitmap UNDO
        {
            get { return GetBitmap("UNDO"); }
        }

        /// <summary>
        /// Redo button image.
        /// </summary>
        internal static Bitmap REDO
        {
            get { return GetBitmap("REDO"); }
        }

        private static Bitmap GetBitmap(string name)
        {
            return new Bitmap(new MemoryStream((byte[])ResourceManager.GetObject(name, Culture)));
        }
    }
}
