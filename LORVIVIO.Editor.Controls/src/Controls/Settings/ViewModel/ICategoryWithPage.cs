namespace LORVIVIO.Editor.Controls.Settings.ViewModel
{
    /// <summary>
    /// When implemented, represents a <see cref="ICategoryOwner" /> that can provide the page
    /// it was constructed from.
    /// </summary>
    public interface ICategoryWithPage : ICategoryOwner
    {
        #region Methods

        /// <summary>
        /// Associates the categories that this instance contains with the specified settings page.
        /// </summary>
        /// <param name="page">
        /// The setting page to associate this instance with.
        /// </param>
        void SetPage(ISettingsPage page);

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Settings.ViewModel.ICategoryWithPage {Interface}
} // LORVIVIO.Editor.Controls.Settings.ViewModel
