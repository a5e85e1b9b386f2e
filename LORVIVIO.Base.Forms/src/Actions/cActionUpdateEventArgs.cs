using System;

namespace LORVIVIO.Base.Actions
{
    /// <summary>
    /// Update Event Object
    /// </summary>
    public class cActionUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="cActionUpdateEventArgs" /> class.
        /// </summary>
        public cActionUpdateEventArgs()
        {
        }

    }

} // End of namespace LORVIVIO.Base.Actions
