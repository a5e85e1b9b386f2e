namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// How many copies of an application may run at the same time.
    /// </summary>
    public enum ApplicationExecutionMode
    {
        /// <summary>
        /// One copy per machine.
        /// </summary>
        SingleInstance,

        /// <summary>
        /// One copy per project.
        /// </summary>
        SingleInstancePerProject,

        /// <summary>
        /// One copy per project and tools branch.
        /// </summary>
        SingleInstancePerProjectToolsBranch,

        /// <summary>
        /// Any number of copies, each with its own windows.
        /// </summary>
        GUIMultiWindow,
    }
}
