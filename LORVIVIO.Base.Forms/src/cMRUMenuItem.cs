using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using LORVIVIO.Base.IO;

namespace LORVIVIO.Base
{
    /// <summary>
    /// This class represents a ToolStripMenuItem but containing the filename for MRU purposes
    /// </summary>
    class cMRUMenuItem : ToolStripMenuItem
    {
        #region Member Data
        /// <summary>
        /// Member defining the maximum path length before shortening
        /// </summary>
        private int m_nMaxShortenPathLength = 0;

        /// <summary>
        /// Member defining the filename that is contained within this item
        /// </summary>
        private String m_sFilename;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Property indicating the filename contained within this item
        /// </summary>
        public String Filename
        {
            get { return m_sFilename; }
            internal set { m_sFilename = value; }
        }

        /// <summary>
        /// Property indiciating the shortened display name for the filename
        /// </summary>
        public String DisplayFilename
        {
            // The shortened text is worked out again on each read, using the current
            // MaxShortenPathLength.
            get { return cFileUtil.ShortenPathname(Filename, MaxShortenPathLength); }
        }

        /// <summary>
        /// Property indicating the maximum path length before shortening
        /// </summary>
        public int MaxShortenPathLength
        {
            get { return m_nMaxShortenPathLength; }
            // Values below 40 are raised to 40, so setting 10 gives 40.
            set { m_nMaxShortenPathLength = (value < 40) ? 40 : value; } // Safety min
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor without image and event callback
        /// </summary>
        /// <param name="sFilename"></param>
        public cMRUMenuItem(String sFilename) : base(Path.GetFileName(sFilename))
        {
            // The setter must run before DisplayFilename is read below, because the shortened text
            // depends on this length.
            MaxShortenPathLength = 48;
            Filename = sFilename;
            // This replaces the bare file name passed to the base constructor with the shortened
            // full path.
            this.Text = DisplayFilename;
        }

        /// <summary>
        /// Constructor with image
        /// </summary>
        /// <param name="sFilename"></param>
        /// <param name="image"></param>
        public cMRUMenuItem(String sFilename, Image image)
            : base(Path.GetFileName(sFilename), image)
        {
            // The length is set before the text, as in the first constructor.
            MaxShortenPathLength = 48;
            Filename = sFilename;
            this.Text = DisplayFilename;
        }

        /// <summary>
        /// Constructor with image and event handler
        /// </summary>
        /// <param name="sFilename"></param>
        /// <param name="image"></param>
        /// <param name="evHandler"></param>
        public cMRUMenuItem(String sFilename, Image image, EventHandler evHandler)
            : base(Path.GetFileName(sFilename), image, evHandler)
        {
            // The length is set before the text, as in the first constructor.
            MaxShortenPathLength = 48;
            Filename = sFilename;
            this.Text = DisplayFilename;
        }

        /// <summary>
        /// Constructor with image, event handler and keyboard shortcut
        /// </summary>
        /// <param name="sFilename"></param>
        /// <param name="image"></param>
        /// <param name="evHandler"></param>
        /// <param name="shortcut"></param>
        public cMRUMenuItem(String sFilename, Image image, EventHandler evHandler, Keys shortcut)
            : base(Path.GetFileName(sFilename), image, evHandler, shortcut)
        {
            // The length is set before the text, as in the first constructor.
            MaxShortenPathLength = 48;
            Filename = sFilename;
            this.Text = DisplayFilename;

        }
        #endregion // Constructors
    }

} // End of namespace LORVIVIO.Base
