namespace LORVIVIO.Base.Editor.Search
{
    /// <summary>
    /// One match found by <see cref="ISearchable.FindAll"/>: the object that matched and the field
    /// whose value matched.
    /// </summary>
    public class SearchResult
    {
        #region Properties
        /// <summary>
        /// The object that matched the search.
        /// </summary>
        public object Match { get; private set; }

        /// <summary>
        /// The field that was searched.
        /// </summary>
        public string Field { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="SearchResult"/> class.
        /// </summary>
        /// <param name="match">The object that matched the search.</param>
        /// <param name="field">The field that was searched.</param>
        public SearchResult(object match, string field)
        {
            this.Match = match;
            this.Field = field;
        }
        #endregion // Constructor(s)
    } // SearchResult
} // LORVIVIO.Base.Editor.Search
