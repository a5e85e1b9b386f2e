using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using LORVIVIO.Base.IO;

namespace LORVIVIO.Base.Forms
{
    /// <summary>
    /// Class that manages an Most Recently Used (MRU) entries submenu item.
    /// </summary>
    public class cMRUMenu
    {
        #region EventHandlers
        /// <summary>
        /// MenuItem Click event handler delegate.
        /// </summary>
        public event EventHandler<cMRUMenuItemClickEventArgs> MRUItemClick;
        #endregion

        #region Class Members
        private ToolStripMenuItem m_MenuItem;
        private List<String> m_RecentlyUsedFiles;
        private int m_nNumEntries;
        #endregion // Class Members
        
        #region Properties
        /// <summary>
        /// Submenu item.
        /// </summary>
        public ToolStripMenuItem MenuItem 
        {
            get { return (m_MenuItem); }
            internal set { m_MenuItem = value; }
        }

        /// <summary>
        /// Collection of recently used file filenames.
        /// </summary>
        public List<String> RecentlyUsedFiles
        {
            get { return (m_RecentlyUsedFiles); }
            internal set { m_RecentlyUsedFiles = value; }
        }

        /// <summary>
        /// The maximum number of file entries permissible in the Most Recently 
        /// Used (MRU) control.
        /// </summary>
        public int NumberOfEntries
        {
            get { return (m_nNumEntries); }
            internal set { m_nNumEntries = value; }
        }
        #endregion // Properties

        #region Class Constants
        /// <summary>
        /// Capacity used when the caller does not give one.
        /// </summary>
        private readonly int sC_s_cnt_DefaultMaxEntries = 4;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public cMRUMenu(ToolStripMenuItem menuitem)
        {
            Initialise( menuitem, sC_s_cnt_DefaultMaxEntries );
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public cMRUMenu(ToolStripMenuItem menuitem, int cnt_MaxEntries)
        {
            Initialise( menuitem, cnt_MaxEntries );
        }
        #endregion // Constructor(s)

        #region Controller Functions
        public void AddFile(String sFilename)
        {
            // Remove from list always if its a duplicate (cheeky)
            if (RecentlyUsedFiles.Count == NumberOfEntries)
                RecentlyUsedFiles.RemoveAt(0);
            // A path already present is removed and then re-added at the end, moving it to the
            // newest position instead of appearing twice.
            int nIndex = RecentlyUsedFiles.IndexOf(sFilename, 0);
            if (-1 != nIndex)
                RecentlyUsedFiles.RemoveAt(nIndex);

            // Add file and update menu items.
            RecentlyUsedFiles.Add(sFilename);
            Update();
        }

        /// <summary>
        /// Load list of files from string.
        /// </summary>
        /// <param name="sFiles">Semi-colon delimited items.</param>
        /// Files that don't exist will be discarded.
        public void Load(String sFiles)
        {
            // Saved text ends with a trailing semicolon, so splitting "a;b;" yields "a", "b" and
            // an empty piece, which the empty-string check skips.
            String[] saFiles = sFiles.Split(new char[] { ';' });
            foreach (String sFilename in saFiles)
            {
                if ((String.Empty != sFilename) &&
                    File.Exists(sFilename) )
                {
                    // Entries are appended in the order they appear, so text produced by Save
                    // comes back oldest first, as before. Existing entries are kept and new ones
                    // are added after them.
                    RecentlyUsedFiles.Add(sFilename);
                }
            }
            Update();
        }

        /// <summary>
        /// Save list of files as string.
        /// </summary>
        /// <returns>Semi-colon delimited items.</returns>
        public String Save()
        {
            String sFiles = String.Empty;
            foreach (String sFilename in RecentlyUsedFiles)
            {
                // Each path is followed by a semicolon, so ["a", "b"] gives "a;b;" and an empty
                // list gives an empty string.
                sFiles += sFilename + ";";
            }
            return (sFiles);
        }
        #endregion // Controller Functions

        #region Private Functions
        /// <summary>
        /// Initialise; non-public constructor-helper function.
        /// </summary>
        private void Initialise(ToolStripMenuItem menuitem, int nMaxEntries)
        {
            // Checked before anything else so that Update, which reads MenuItem, never runs
            // without a menu item.
            if (null == menuitem)
                throw (new ArgumentNullException("menuitem"));

            MenuItem = menuitem;
            RecentlyUsedFiles = new List<String>();
            NumberOfEntries = nMaxEntries;
            // Run at construction so the submenu starts cleared and disabled until files are added
            // or loaded.
            Update();
        }

        private void Update()
        {
            MenuItem.DropDownItems.Clear();
            // Walks the list backwards because the newest file sits at the end, so the most recent
            // entry appears at the top of the submenu. The submenu is rebuilt from scratch on
            // every change, so its items always mirror the list.
            for (int i = RecentlyUsedFiles.Count - 1; i >= 0; --i)
            {
                String sFilename = RecentlyUsedFiles[i];
                cMRUMenuItem mi = 
                    new cMRUMenuItem(sFilename, null, 
                    new EventHandler( this.OnMenuItemClick ));
                MenuItem.DropDownItems.Add(mi);
            }
            // An empty list leaves the submenu disabled, so an empty dropdown is never shown.
            MenuItem.Enabled = ( RecentlyUsedFiles.Count > 0 );
        }

        private void OnMenuItemClick(object sender, EventArgs e)
        {
            if (sender is cMRUMenuItem)
            {
                // The sender passed on to subscribers is the clicked entry, not this manager; the
                // file path travels in the event arguments.
                cMRUMenuItem menuitem = (cMRUMenuItem) sender;

                if (MRUItemClick != null)
                    MRUItemClick(sender, new cMRUMenuItemClickEventArgs(menuitem.Filename));
            }
        }
        #endregion // Private Functions
    } // cMRUMenu

    /// <summary>
    /// MenuItem Click event arguments class.
    /// </summary>
    public class cMRUMenuItemClickEventArgs : EventArgs
    {
        #region Class Members
        /// <summary>
        /// Filename associated with the FileMenuItem that was clicked.
        /// </summary>
        private String m_sFilename;
        #endregion // Class Members

        #region Properties
        /// <summary>
        /// Filename associated with the FileMenuItem that was clicked.
        /// </summary>
        public String Filename
        {
            get { return (m_sFilename); }
            internal set { m_sFilename = value; }
        }
        #endregion // Properties

        #region Controller Functions
        /// <summary>
        /// Constructor.
        /// </summary>
        public cMRUMenuItemClickEventArgs(String sFilename)
        {
            Filename = sFilename;
        }
        #endregion // Controller Functions
    } // cMRUMenuItemClickEventArgs

    /// <summary>
    /// MRU MenuItem-derived class.
    /// </summary>
    /// Overrides Filename and Text.
    internal class cMRUMenuItem : ToolStripMenuItem
    {
        #region Class Members
        private String m_sFilename;
        private int m_nMaxShortenPathLength;
        #endregion // Class Members

        #region Properties
        /// <summary>
        /// Explicit Filename value associated with this item.
        /// (Separate to the Text used to display the filename).
        /// </summary>
        public String Filename
        {
            get { return (m_sFilename); }
            internal set { m_sFilename = value; }
        }

        /// <summary>
        /// Shortened filename for display.
        /// </summary>
        public String DisplayFilename
        {
            get { return (cFileUtil.ShortenPathname(Filename, MaxShortenPathLength)); }
        }

        /// <summary>
        /// Path shortening limit.
        /// </summary>
        /// 40 character minimum.
        public int MaxShortenPathLength
        {
            get { return (m_nMaxShortenPathLength); }
            // Values below 40 are raised to 40, so setting 30 stores 40, while 48 is kept as is.
            set { m_nMaxShortenPathLength = ((value < 40) ? 40 : value); }
        }
        #endregion // Properties

        #region Controller Functions
        public cMRUMenuItem(String sFilename)
            : base(Path.GetFileName(sFilename))
        {
            MaxShortenPathLength = 48;
            // Filename must be set before Text, because DisplayFilename shortens Filename and
            // would otherwise read an unset value.
            Filename = sFilename;
            // Replaces the bare file name passed to the base constructor with the shortened full
            // path, limited by MaxShortenPathLength.
            Text = DisplayFilename;
        }

        public cMRUMenuItem(String sFilename, Image image)
            : base(Path.GetFileName(sFilename), image)
        {
            MaxShortenPathLength = 48;
            Filename = sFilename;
            Text = DisplayFilename;
        }

        public cMRUMenuItem(String sFilename, Image image, EventHandler evHandler)
            : base(Path.GetFileName(sFilename), image, evHandler)
        {
            MaxShortenPathLength = 48;
            Filename = sFilename;
            Text = DisplayFilename;
        }

        public cMRUMenuItem(String sFilename, Image image, EventHandler evHandler, Keys shortcut)
            : base(Path.GetFileName(sFilename), image, evHandler, shortcut)
        {
            MaxShortenPathLength = 48;
            Filename = sFilename;
            Text = DisplayFilename;
        }
        #endregion // Controller Functions
    }

} // LORVIVIO.Base.Forms namespace
