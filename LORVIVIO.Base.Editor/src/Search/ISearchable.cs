using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.Editor.Search
{
    /// <summary>
    /// The Comparison options that can be chosen for a search
    /// </summary>
    public enum ComparisonOptions
    {
        /// <summary>
        /// No comparison chosen.
        /// </summary>
        None,

        /// <summary>
        /// EqualTo and NotEqualTo test whole values.
        /// </summary>
        EqualTo,

        NotEqualTo,

        /// <summary>
        /// StartsWith, EndsWith and Contains match parts of text and apply to string searches.
        /// </summary>
        StartsWith,

        EndsWith,

        Contains,

        /// <summary>
        /// LessThan and GreaterThen apply to ordered values such as numbers. The GreaterThen
        /// spelling is part of the public name.
        /// </summary>
        LessThan,

        GreaterThen
    }

    /// <summary>
    /// Defines an object that can be searched
    /// </summary>
    public interface ISearchable
    {
        #region Members

        /// <summary>
        /// Finds all the results that match the conditions specified in the
        /// parameters for a given object
        /// </summary>
        /// <param name="searchField">The field to search for</param>
        /// <param name="searchType">The type of search to perform</param>
        /// <param name="comparisonOptions">The comparison option to use in the search</param>
        /// <param name="searchOptions">The search options to use for the search</param>
        /// <param name="searchText">The search text</param>
        List<SearchResult> FindAll(string searchField, SearchType searchType, ComparisonOptions comparisonOptions, SearchOptions searchOptions, string searchText);

        #endregion
    }
}
