using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace LORVIVIO.Base
{
    /// <summary>
    /// Handler for the MRUMenuItemClick event
    /// </summary>
    public class cMRUMenuItemClickEventArgs : EventArgs
    {

        #region Member Data
        /// <summary>
        /// The filename associated with this event
        /// </summary>
        private String m_sFilename = null;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The filename associated with this event
        /// </summary>
        public String Filename
        {
            get { return m_sFilename; }
            internal set { m_sFilename = value; }
        }

        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="sFilename"></param>
        public cMRUMenuItemClickEventArgs(String sFilename)
        {
            Filename = sFilename;
        }
        #endregion // Contructor

    }


    /// <summary>
    /// Manage a most recently used menu handler
    /// </summary>
    /// <remarks>
    /// Create an instance of this class to handle a most recently used menu drop down in your application.
    /// </remarks>
    public class cMRUMenu
    {
        #region Member Data
        /// <summary>
        /// The default number of entries of the MRU Menu
        /// </summary>
        readonly int sC_s_cnt_DefaultMaxEntries = 4;

        /// <summary>
        /// The event which will be fired whenever a MRU menu item is selected
        /// </summary>
        public event EventHandler<cMRUMenuItemClickEventArgs> MRUItemClick;
        private ToolStripMenuItem m_MenuItem = null;
        private List<String> m_RecentlyUsedFiles = null;
        private int m_nNumEntries;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The menu item this object is attached to
        /// </summary>
        public ToolStripMenuItem MenuItem
        {
            get { return m_MenuItem; }
            internal set { m_MenuItem = value; }
        }

        /// <summary>
        /// The recently used files
        /// </summary>
        public List<String> RecentlyUsedFiles
        {
            get { return m_RecentlyUsedFiles; }
            internal set { m_RecentlyUsedFiles = value; }
        }

        /// <summary>
        /// The maximum number of entries to go in the recently used files menu
        /// </summary>
        public int NumberOfEntries
        {
            get { return m_nNumEntries; }
            internal set { m_nNumEntries = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="menuitem">Menuitem to use</param>
        public cMRUMenu(ToolStripMenuItem menuitem)
        {
            Initialise(menuitem, sC_s_cnt_DefaultMaxEntries);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="menuitem">Menuitem to use</param>
        /// <param name="cnt_MaxEntries">Maximumm number of entries for the MRU item</param>
        public cMRUMenu(ToolStripMenuItem menuitem, int cnt_MaxEntries)
        {
            Initialise(menuitem, cnt_MaxEntries);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Add a filename to the MRU list 
        /// </summary>
        /// <param name="sFilename"></param>
        public void AddFile(String sFilename)
        {
            // A file already in the list is removed first, so re-adding it moves it to the newest
            // position instead of duplicating it. The match is by exact string, so paths that
            // differ only in case or form count as different files.
            int nIndex = RecentlyUsedFiles.IndexOf(sFilename);
            if (-1 != nIndex)
                RecentlyUsedFiles.RemoveAt(nIndex);

            // The oldest entry sits at index 0 and is dropped once the list is full. If
            // NumberOfEntries is zero or negative, this check never matches and the list grows
            // without limit.
            if (RecentlyUsedFiles.Count == NumberOfEntries && RecentlyUsedFiles.Count > 0)
            {
                RecentlyUsedFiles.RemoveAt(0);
            }

            // New files are appended at the end, so the list runs from oldest to newest.
            RecentlyUsedFiles.Add(sFilename);
            Update();
        }

        /// <summary>
        /// Load the recently used file list from a string
        /// </summary>
        /// <param name="sFiles"></param>
        public void Load(String sFiles)
        {
            // The saved text ends with a trailing ';', which gives an empty last piece that is
            // skipped below. A null argument throws here.
            String[] sFilenames = (sFiles).Split(';');

            foreach (String sFilename in sFilenames)
            {
                // Files that no longer exist are left out. Entries are appended without checking
                // for duplicates or the NumberOfEntries limit, so a long saved string can load
                // more entries than the maximum.
                if (String.Empty != sFilename && File.Exists(sFilename))
                {
                    RecentlyUsedFiles.Add(sFilename);
                }
            }

            Update();
        }

        /// <summary>
        /// Save the recently used files as a string
        /// </summary>
        public String Save()
        {
            // Every entry, including the last, is followed by ';', so three files give "a;b;c;"
            // and an empty list gives an empty string.
            String str = String.Empty;
            foreach (String sFilename in RecentlyUsedFiles)
            {
                str += sFilename + ";";
            }

            return str;
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Initialise the MRU control
        /// </summary>
        /// <param name="menuitem"></param>
        /// <param name="nMaxEntries"></param>
        private void Initialise(ToolStripMenuItem menuitem, int nMaxEntries)
        {
            // The menu item must be set before the Update call below, which reads from it.
            if (menuitem == null)
                throw new ArgumentNullException("menuitem");

            MenuItem = menuitem;
            RecentlyUsedFiles = new List<String>();
            NumberOfEntries = nMaxEntries;
            // This runs with an empty list, so the menu starts out disabled.
            Update();
        }

        /// <summary>
        /// Update the drop down menu
        /// </summary>
        private void Update()
        {
            // The drop-down is rebuilt from scratch every time, so no stale items remain.
            MenuItem.DropDownItems.Clear();
            // The list is walked backwards so the newest file is shown first in the menu.
            for (int nIndex = RecentlyUsedFiles.Count - 1; nIndex >= 0; --nIndex)
            {
                String sFilename = RecentlyUsedFiles[nIndex];

                cMRUMenuItem mnuitem = new cMRUMenuItem(sFilename, null, OnMenuItemClick);

                MenuItem.DropDownItems.Add(mnuitem);
            }

            // The parent menu is only enabled when there is at least one file to pick.
            if (RecentlyUsedFiles.Count > 0)
            {
                MenuItem.Enabled = true;
            }
            else
            {
                MenuItem.Enabled = false;
            }
        }
        #endregion // Private Methods

        #region Event Handlers
        /// <summary>
        /// function called on menu item selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuItemClick(object sender, EventArgs e)
        {
            // Clicks from anything other than a cMRUMenuItem, or clicks with no subscribers, are
            // ignored.
            if (sender is cMRUMenuItem && MRUItemClick != null)
            {
                cMRUMenuItem item = sender as cMRUMenuItem;

                if (MRUItemClick != null)
                        MRUItemClick(sender, new cMRUMenuItemClickEventArgs(item.Filename));
                
            }
        }
        #endregion // Event Callbacks
    }

} // End of namespace LORVIVIO.Base
