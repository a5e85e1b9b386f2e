using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.View;

namespace LORVIVIO.Editor.Controls.Settings.ViewModel
{
    /// <summary>
    /// One category in the settings tree: a name, its sub-categories and, for a category that
    /// a page was registered under, that page.
    /// </summary>
    public class SettingsCategoryViewModel : NotifyPropertyChangedBase, ICategoryWithPage, IHieraricalDisplayItem
    {
        #region Fields
        /// <summary>
        /// The page shown for this category; null for a category that only groups others.
        /// </summary>
        private ISettingsPage _page;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SettingsCategoryViewModel"/> class.
        /// </summary>
        /// <param name="text">
        /// The name of the category.
        /// </param>
        /// <param name="parent">
        /// The category this one sits under; null for a top level category.
        /// </param>
        public SettingsCategoryViewModel(string text, SettingsCategoryViewModel parent)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            this.Text = text;
            this.Parent = parent;
            this.Categories = new List<SettingsCategoryViewModel>();
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the sub-categories of this category.
        /// </summary>
        public List<SettingsCategoryViewModel> Categories { get; }

        /// <summary>
        /// Gets the sub-categories, under the name the tree view reads children by.
        /// </summary>
        public IEnumerable<SettingsCategoryViewModel> Children
        {
            get { return this.Categories; }
        }

        /// <summary>
        /// Gets the control of this category's page; null when it has no page.
        /// </summary>
        public UserControl Control
        {
            get { return this._page?.Control; }
        }

        /// <summary>
        /// Gets the icon shown when the category is expanded; categories have none.
        /// </summary>
        public BitmapSource ExpandedIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the icon of the category; categories have none.
        /// </summary>
        public BitmapSource Icon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a value indicating whether the category has sub-categories.
        /// </summary>
        public bool IsExpandable
        {
            get { return this.Categories.Count > 0; }
        }

        /// <summary>
        /// Gets the page shown for this category; null for a category that only groups others.
        /// </summary>
        public ISettingsPage Page
        {
            get { return this._page; }
        }

        /// <summary>
        /// Gets the category this one sits under; null for a top level category.
        /// </summary>
        public SettingsCategoryViewModel Parent { get; }

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        public string Text { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Sets the page shown for this category.
        /// </summary>
        /// <param name="page">
        /// The page to show.
        /// </param>
        public void SetPage(ISettingsPage page)
        {
            this.SetProperty(ref this._page, page, "Page", "Control");
        }

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        public override string ToString()
        {
            return this.Text;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Settings.ViewModel.SettingsCategoryViewModel {Class}
} // LORVIVIO.Editor.Controls.Settings.ViewModel
