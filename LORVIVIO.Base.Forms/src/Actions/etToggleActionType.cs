namespace LORVIVIO.Base.Actions
{
    /// <summary>
    /// Kind of toggle action: primary (mutually exclusive) or secondary.
    /// </summary>
    public enum etToggleActionType : int
    {
        /// <summary>
        /// Primary actions are mutually exclusive under uiActionManager; secondary ones all receive
        /// input together.
        /// </summary>
        Primary,
        Secondary
    }
}
