using LORVIVIO.SourceControl.Perforce.Attributes;

namespace LORVIVIO.SourceControl.Perforce
{

    /// <summary>
    /// Changelist status, as the server names it in the 'status' field.
    /// </summary>
    public enum ChangelistState
    {
        Unknown,
        [PerforceConstant("pending")]
        Pending,
        [PerforceConstant("submitted")]
        Submitted,
        [PerforceConstant("shelved")]
        Shelved,
    }

    /// <summary>
    /// Changelist visibility, as the server names it in the 'changeType' field.
    /// </summary>
    public enum ChangelistVisibility
    {
        Unknown,
        [PerforceConstant("public")]
        Public,
        [PerforceConstant("restricted")]
        Restricted,
    }

} // LORVIVIO.SourceControl.Perforce namespace
