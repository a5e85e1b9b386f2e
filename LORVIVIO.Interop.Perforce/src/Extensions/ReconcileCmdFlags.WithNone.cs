using System;

namespace LORVIVIO.Interop.Perforce.Extensions
{
    /// <summary>
    /// Additional flags for passing to the <see cref="FileCommands.Reconcile"/>
    /// method.
    /// </summary>
    [Flags]
    public enum ReconcileCmdFlags
    {
        /// <summary>
        /// None (default)
        /// </summary>
        None = 0,

        /// <summary>
        /// Preview only.
        /// </summary>
        Preview = (1 << 0),
        
        /// <summary>
        /// Mark missing files deleted and changed files for edit.
        /// </summary>
        Edit = (1 << 1),

        /// <summary>
        /// Allow new files to be marked for add.
        /// </summary>
        Add = (1 << 2),
        
        /// <summary>
        /// Allow missing files to be marked for delete.
        /// </summary>
        Delete = (1 << 3),
        
        /// <summary>
        /// Reconcile all files in the client file view.  This can be dangerous.  
        /// Use with extreme care.
        /// </summary>
        Force = (1 << 4),
        
        /// <summary>
        ///  Do not use the <see cref="Perforce.P4.IgnoreFilter"/> so that all files 
        ///  are considered for Add mode as the following.
        /// </summary>
        Ignore = (1 << 5),
   
        /// <summary>
        /// Allow a file to be opened for Edit when the file has the same size as 
        /// the haveRevision, but has a newer timestamp.
        /// </summary>
        ModTime = (1 << 6),
    } // ReconcileCmdFlags
} // LORVIVIO.Interop.Perforce.Extensions namespace
