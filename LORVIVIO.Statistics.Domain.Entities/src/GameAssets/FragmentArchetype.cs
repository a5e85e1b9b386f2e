namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    #region Namespace Import(s)
    #endregion // Namespace Import(s)

    /// <summary>
    /// Domain Entity FragmentArchetype defined 11/04/2013
    /// </summary>
    public class FragmentArchetype : Archetype
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FragmentArchetype()
            : base()
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
