using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Common.Extensions
{
    /// <summary>
    /// Extension methods for IMapSection object type.
    /// </summary>
    static public class IMapSectionExtensions
    {
        #region Configuration Extension Methods
        /// <summary>
        /// Returns the specific configuration node for the 
        /// object from with a specific game view configuration.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="gv"></param>
        /// <returns></returns>
        static public ContentNodeMap GetConfigMapNode(this IMapSection section, ConfigGameView gv)
        {
            // Unlike the level lookup, "as" returns null rather than throwing when the matched
            // node is not a ContentNodeMap.
            return (gv.Content.Root.FindAll(section.Name, "map").FirstOrDefault() as ContentNodeMap);
        }
        #endregion // Configuration Extension Methods
    }
}
