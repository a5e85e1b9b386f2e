namespace LORVIVIO.TechArt.Launcher.IPC
{
    public class RpcCallDefinition
    {
        #region Properties
        public object[] Arguments { get; set; }

        public string MethodName { get; set; }

        /// <summary>
        /// Passed to CancelAfter; a value of -1 means no timeout.
        /// </summary>
        public int Timeout { get; set; } // Timeout is in milliseconds
        #endregion
    }

} // End of namespace
