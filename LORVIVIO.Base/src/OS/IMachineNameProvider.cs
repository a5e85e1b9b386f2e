namespace LORVIVIO.Base.OS
{
    using System;

    /// <summary>
    /// Interface declaring a property for supplying a machine name.
    /// </summary>
    public interface IMachineNameProvider
    {
        #region Properties
        /// <summary>
        /// Machine name.
        /// </summary>
        String MachineName { get; }
        #endregion // Properties
    }

} // LORVIVIO.Base.OS namespace
