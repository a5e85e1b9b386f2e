namespace LORVIVIO.Base.Forms.Actions
{
    /// <summary>
    /// Toggle action types.
    /// </summary>
    public enum etToggleActionType
    {
        /// <summary>
        /// Primary is the first member, so it is the default value of the enum.
        /// </summary>
        Primary,
        Secondary
    }
}
