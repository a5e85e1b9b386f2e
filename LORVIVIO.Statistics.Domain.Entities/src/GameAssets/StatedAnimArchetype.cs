namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    #region Namespace Imports
    #endregion // Namespace Imports
    
    /// <summary>
    /// 
    /// </summary>
    public class StatedAnimArchetype : Archetype
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public StatedAnimArchetype() : base()
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
