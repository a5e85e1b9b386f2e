/*
 * Gives each counted object kind a fixed number, with zero kept for an unknown kind.
 */
namespace LORVIVIO.SceneXml.Statistics
{

    #region Object Types
    /// <summary>
    /// Object type enumeration
    /// </summary>
    public enum ObjectTypes
    {
        Unknown = 0,
        Object = 1,
        Reference = 2,
        InteriorReference = 3,
        Collision = 4,
    };
    #endregion // Object Types

}
