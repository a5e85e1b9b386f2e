using System.Collections.Generic;

namespace LORVIVIO.Editor.Controls.Settings.ViewModel
{
    /// <summary>
    /// When implemented, represents an object that can contains categories.
    /// </summary>
    public interface ICategoryOwner
    {
        #region Properties

        /// <summary>
        /// Gets a list of the categories to display on a settings editor.
        /// </summary>
        List<SettingsCategoryViewModel> Categories { get; }

        #endregion Properties
    } // LORVIVIO.Editor.Controls.Settings.ViewModel.ICategoryOwner {Interface}
} // LORVIVIO.Editor.Controls.Settings.ViewModel
