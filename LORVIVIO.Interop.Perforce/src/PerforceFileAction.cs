using FileAction = Perforce.P4.FileAction;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Action on a file, as reported for an open or submitted revision. Each value equals the
    /// Perforce.P4.FileAction of the same name, so the two cast into each other.
    /// </summary>
    public enum PerforceFileAction
    {
        None = (int)FileAction.None,
        Add = (int)FileAction.Add,
        Edit = (int)FileAction.Edit,
        Delete = (int)FileAction.Delete,
        Branch = (int)FileAction.Branch,
        Integrate = (int)FileAction.Integrate,
        MoveAdd = (int)FileAction.MoveAdd,
        MoveDelete = (int)FileAction.MoveDelete,
        Import = (int)FileAction.Import,
        Purge = (int)FileAction.Purge,
        Archive = (int)FileAction.Archive,
        Unknown = (int)FileAction.Unknown,
    }

} // LORVIVIO.Interop.Perforce namespace
