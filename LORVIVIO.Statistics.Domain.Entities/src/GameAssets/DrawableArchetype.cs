namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    #region Namespace Imports
    #endregion // Namespace Imports
    
    /// <summary>
    /// 
    /// </summary>
    public class DrawableArchetype : Archetype
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public DrawableArchetype() : base()
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
