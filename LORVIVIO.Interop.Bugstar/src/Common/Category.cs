using System.Xml.Serialization;

namespace LORVIVIO.Interop.Bugstar.Common
{
    /// <summary>
    /// 
    /// </summary>
    public class Category : EnumObject
    {
        #region Constructor(s)
        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal Category()
        {
        }
        #endregion // Constructor. 
    }
}
