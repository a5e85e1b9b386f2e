namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A collection to hold all of the required grids for a scanner run.
    /// </summary>
    public class GridCollection : IEnumerable<Grid>
    {
        #region Member Data
        /// <summary>
        /// List of grids to be traced over.
        /// </summary>
        private List<Grid> _Items = new List<Grid>();
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor - Initializes an empty grid collection.
        /// </summary>
        public GridCollection()
        {
        }
        #endregion

        #region Implementation of IEnumerable
        /// <summary>
        /// GetEnumerator for the grid collection.
        /// </summary>
        public IEnumerator<Grid> GetEnumerator()
        {
            // Hands out the live list's enumerator, so changing the list while enumerating throws.
            return _Items.GetEnumerator();
        }

        /// <summary>
        /// GetEnumerator for the grid collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
