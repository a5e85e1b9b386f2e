using System.Xml.Serialization;

namespace LORVIVIO.Interop.Bugstar.Common
{
    /// <summary>
    /// 
    /// </summary>
    public class Priority : EnumObject
    {
        #region Constructor(s)
        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal Priority()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // Priority
} // LORVIVIO.Interop.Bugstar.Common
