namespace LORVIVIO.Interop.Bugstar.Hierarchy
{

    /// <summary>
    /// Allowable actions that can be applied to bugs and bug reports.
    /// </summary>
    public enum ParentChildUpdateAction
    {
        AddChildren,
        RemoveChildren,
        AddParent,
        RemoveParent
    }
} // LORVIVIO.Interop.Bugstar.Hierarchy namespace
