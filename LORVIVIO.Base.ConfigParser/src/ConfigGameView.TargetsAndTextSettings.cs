/*
 * Exposes the native game configuration view to managed code: Targets copies one branch's target
 * list out of native memory, and each property reads one native string setting through
 * NativeString. The branch name goes in as an ANSI string in unmanaged memory that is freed before
 * Targets returns. Every result is a managed copy, so callers hold no native pointers. The
 * Category and Description attributes group and label the properties for property-grid style
 * display.
 */
#pragma warning disable 1591            // warning CS1591: method comment missing in XML

using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ConfigGameView
    {
        #region Functions

        /// <summary>
        /// The build targets (platforms) of a branch.
        /// </summary>
        public unsafe IList<ConfigTargetInfo> Targets(String branch)
        {
            List<ConfigTargetInfo> targets = new List<ConfigTargetInfo>();
            // The native calls take an ANSI char pointer, so the branch is copied into unmanaged
            // memory; it must stay alive for every call in the loop and is freed only in the
            // finally block.
            IntPtr branchPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(branch);
            try
            {
                sbyte* pBranch = (sbyte*)branchPtr.ToPointer();
                // Count and indices refer to the same branch, and only indices 0 to count-1 are
                // asked for; a count of zero or less returns an empty list.
                int count = m_pView->GetTargetCount(pBranch);
                for (int i = 0; i < count; ++i)
                {
                    sbyte* name;
                    sbyte* directory;
                    bool enabled;
                    // Three out-parameters are filled per target; name and directory are copied
                    // into managed strings at once, so the list keeps no native pointers.
                    m_pView->GetTarget(pBranch, i, &name, &directory, &enabled);
                    ConfigTargetInfo info = new ConfigTargetInfo();
                    info.Name = new String(name);
                    info.Directory = new String(directory);
                    info.Enabled = enabled;
                    targets.Add(info);
                }
            }
            finally
            {
                // Runs even when a native call throws, so the buffer is always released; pBranch
                // must not be used after this.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(branchPtr);
            }
            return (targets);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Each getter below makes a fresh managed copy on every read, and an unset setting (null
        /// native pointer) comes back as null.
        /// </summary>
        [Category("Project"), Description("Current branch name.")]
        public unsafe String Branch
        {
            get { return ( NativeString( m_pView->GetBranch( ) ) ); }
        }

        [Category("Bugstar"), Description("Bugstar server.")]
        public unsafe String BugstarServer
        {
            get { return ( NativeString( m_pView->GetBugstarServer( ) ) ); }
        }

        [Category("Bugstar"), Description("Bugstar REST service path.")]
        public unsafe String BugstarRestService
        {
            get { return ( NativeString( m_pView->GetBugstarRestService( ) ) ); }
        }

        [Category("Bugstar"), Description("Bugstar attachment service path.")]
        public unsafe String BugstarAttachmentService
        {
            get { return ( NativeString( m_pView->GetBugstarAttachmentService( ) ) ); }
        }

        [Category("User"), Description("User's email address.")]
        public unsafe String UserEmailAddress
        {
            get { return ( NativeString( m_pView->GetUserEmailAddress( ) ) ); }
        }

        [Category("Logging"), Description("Mail logging email server host.")]
        public unsafe String LogMailServerHost
        {
            get { return ( NativeString( m_pView->GetLogMailServerHost( ) ) ); }
        }

        [Category("Directories"), Description("Art assets directory.")]
        public unsafe String AssetsDir
        {
            get { return ( NativeString( m_pView->GetAssetsDir( ) ) ); }
        }

        [Category("Directories"), Description("Export data directory.")]
        public unsafe String ExportDir
        {
            get { return ( NativeString( m_pView->GetExportDir( ) ) ); }
        }

        [Category("Directories"), Description("Processed data directory.")]
        public unsafe String ProcessedDir
        {
            get { return ( NativeString( m_pView->GetProcessedDir( ) ) ); }
        }

        [Category("Directories"), Description("Build data directory.")]
        public unsafe String BuildDir
        {
            get { return ( NativeString( m_pView->GetBuildDir( ) ) ); }
        }

        [Category("Directories"), Description("Common build data directory.")]
        public unsafe String CommonDir
        {
            get { return ( NativeString( m_pView->GetCommonDir( ) ) ); }
        }

        [Category("Directories"), Description("Tools binary directory.")]
        public unsafe String ToolsBinDir
        {
            get { return ( NativeString( m_pView->GetToolsBinDir( ) ) ); }
        }

        [Category("Directories"), Description("Tools temporary directory.")]
        public unsafe String ToolsTempDir
        {
            get { return ( NativeString( m_pView->GetToolsTempDir( ) ) ); }
        }
        #endregion

        /// <summary>
        /// Managed copy of a native string; null for a null pointer (setting not set).
        /// </summary>
        private static unsafe String NativeString(sbyte* value)
        {
            // Checks for null first so an unset setting stays distinct from set text; non-null
            // text is read up to its terminating zero and copied.
            return ( (value == null) ? null : new String(value) );
        }
    }
}
