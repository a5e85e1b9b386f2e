using LORVIVIO.SourceControl.Perforce.Attributes;

namespace LORVIVIO.SourceControl.Perforce
{

    /// <summary>
    /// Action of a file revision or of an opened file, as the server names it.
    /// </summary>
    public enum FileAction
    {
        Unknown,
        [PerforceConstant("add")]
        Add,
        [PerforceConstant("edit")]
        Edit,
        [PerforceConstant("delete")]
        Delete,
        [PerforceConstant("branch")]
        Branch,
        [PerforceConstant("integrate")]
        Integrate,
        [PerforceConstant("import")]
        Import,
        [PerforceConstant("move/add")]
        MoveAdd,
        [PerforceConstant("move/delete")]
        MoveDelete,
        [PerforceConstant("purge")]
        Purge,
        [PerforceConstant("archive")]
        Archive,
    }

} // LORVIVIO.SourceControl.Perforce namespace
