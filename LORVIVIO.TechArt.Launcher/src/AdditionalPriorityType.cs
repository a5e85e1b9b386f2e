namespace LORVIVIO.TechArt.Launcher
{
    /// <summary>
    /// The priority class AutoCpuAffinity gives the target process besides its cores.
    /// </summary>
    public enum AdditionalPriorityType
    {
        /// <summary>
        /// The priority class is left as it is.
        /// </summary>
        None,

        AboveNormal,

        High
    }
}
