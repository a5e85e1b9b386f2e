using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Log class optimised for the reporting of tool output version 1.
    /// </summary>
    public class UniversalLog :
        Log,
        IUniversalLog
    {
        #region Constructor(s)
        
        /// <summary>
        /// CTor.
        /// </summary>
        public UniversalLog()
            : base()
        {
        }

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="name">Log name.</param>
        public UniversalLog(string name)
            : base(name)
        {
        }

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="name">Log name.</param>
        /// <param name="enabled">Enable log.</param>
        public UniversalLog(string name, bool enabled)
            : base(name, enabled)
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Logging namespace
