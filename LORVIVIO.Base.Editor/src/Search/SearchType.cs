namespace LORVIVIO.Base.Editor.Search
{
    /// <summary>
    /// The search types available for the search exercise
    /// </summary>
    public enum SearchType
    {
        /// <summary>
        /// Picks how the search text is read for the chosen field.
        /// </summary>
        Search_None_Type,

        Search_Boolean_Type,

        Search_String_Type,

        Search_Enum_Type,

        Search_Numeric_Type
    }
}
