namespace LORVIVIO.Interop.Bugstar.Dependencies
{

    /// <summary>
    /// Pipeline treats a blocker as cleared once it reaches any of the listed review states.
    /// </summary>
    public enum DependencyBlockageType
    {
        Default, 
        
        // workflowConfig.xml hard coded type.
        // This is equivalent to REVIEW_RESOLVED,
        // REVIEW_FIXED,
        // REVIEW_WAIVED,
        // REVIEW_NOT_SEEN,
        // REVIEW_DUPLICATE
        Pipeline
    };


    /// <summary>
    /// Default is first and so is 0, the value of an unset field.
    /// </summary>
    public enum DependencyClosedState
    {
        Default,
        TestToVerify,
        ClosedFixed
    };


    public enum DependencyType
    {
        FinishFinish,
        FinishStart
    };


    /// <summary>
    /// Each action adds or removes links on one side of a dependency: dependents or blockers.
    /// </summary>
    public enum UpdateDependencyAction
    {
        AddDependents,
        RemoveDependents,
        AddBlockers,
        RemoveBlockers
    };
} // LORVIVIO.Interop.Bugstar.Dependencies namespace
