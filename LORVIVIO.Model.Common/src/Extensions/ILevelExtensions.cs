using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Common.Extensions
{
    /// <summary>
    /// Extension methods for ILevel object type.
    /// </summary>
    static public class ILevelExtensions
    {
        #region Configuration Extension Methods
        /// <summary>
        /// Returns the specific configuration node for the 
        /// object from with a specific game view configuration.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="gv"></param>
        /// <returns></returns>
        static public ContentNodeLevel GetConfigLevelNode(this ILevel level, ConfigGameView gv)
        {
            // Takes the first node with the level's name and type "level". This returns null when
            // none is found, but the hard cast throws if a matching node has another type.
            ContentNodeLevel levelNode = (ContentNodeLevel)gv.Content.Root.FindAll(level.Name, "level").FirstOrDefault();

            return (levelNode);
        }
        #endregion // Configuration Extension Methods

        #region Map Hierarchy Methods
        static public IMapHierarchy GetMapHierarchy(this ILevel level)
        {
            return level.MapHierarchy;
        }
        #endregion // Map Hierarchy Methods
    }
}
