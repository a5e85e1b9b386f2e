namespace CAT
{
    /// <summary>
    /// Which cutscenes the list shows.
    /// </summary>
    public enum filter
    {
        showAll,
        showApproved,
        showUnapproved
    }
}
