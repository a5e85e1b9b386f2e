using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.Controls.Settings.ViewModel
{
    /// <summary>
    /// The view model of the settings control: the tree of categories built from the pages
    /// registered with a settings store, and the category being shown.
    /// </summary>
    public class SettingsViewModel : NotifyPropertyChangedBase, ICategoryOwner
    {
        #region Fields
        /// <summary>
        /// The characters that separate the category names in a page's category path.
        /// </summary>
        private static readonly char[] PathSeparators = { '/', '\\' };

        /// <summary>
        /// The category being shown.
        /// </summary>
        private SettingsCategoryViewModel _selectedCategory;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SettingsViewModel"/> class. Pages are
        /// placed by their category path, for example "Environment/General" gives a category
        /// General under Environment; prioritised pages come first, lowest priority first.
        /// </summary>
        /// <param name="store">
        /// The settings store whose pages are shown.
        /// </param>
        public SettingsViewModel(ISettingsStore store)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            this.Store = store;
            this.Categories = new List<SettingsCategoryViewModel>();
            this.ShownPages = new HashSet<ISettingsPage>();

            IEnumerable<ISettingsPage> pages = store.SettingPages
                .OrderBy(p => (p as IPrioritisedSettingsPage)?.Priority ?? Int32.MaxValue);
            foreach (ISettingsPage page in pages)
            {
                this.AddPage(page);
            }
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets every category in the tree, parents before their children.
        /// </summary>
        public IEnumerable<SettingsCategoryViewModel> AllCategories
        {
            get { return Flatten(this.Categories); }
        }

        /// <summary>
        /// Gets the top level categories, under the name the tree view reads children by.
        /// </summary>
        public IEnumerable<SettingsCategoryViewModel> Children
        {
            get { return this.Categories; }
        }

        /// <summary>
        /// Gets the top level categories.
        /// </summary>
        public List<SettingsCategoryViewModel> Categories { get; }

        /// <summary>
        /// Gets or sets the category being shown.
        /// </summary>
        public SettingsCategoryViewModel SelectedCategory
        {
            get { return this._selectedCategory; }
            set { this.SetProperty(ref this._selectedCategory, value); }
        }

        /// <summary>
        /// Gets the pages that have been shown, and so bound to the store, already.
        /// </summary>
        public ICollection<ISettingsPage> ShownPages { get; }

        /// <summary>
        /// Gets the settings store whose pages are shown.
        /// </summary>
        public ISettingsStore Store { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Gives the categories and all their descendants, parents first.
        /// </summary>
        private static IEnumerable<SettingsCategoryViewModel> Flatten(IEnumerable<SettingsCategoryViewModel> categories)
        {
            foreach (SettingsCategoryViewModel category in categories)
            {
                yield return category;
                foreach (SettingsCategoryViewModel child in Flatten(category.Categories))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Places a page at the category its path names, creating the categories on the way.
        /// </summary>
        private void AddPage(ISettingsPage page)
        {
            string[] names = (page.CategoryPath ?? String.Empty)
                .Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0)
            {
                return;
            }

            List<SettingsCategoryViewModel> level = this.Categories;
            SettingsCategoryViewModel category = null;
            foreach (string name in names)
            {
                string trimmed = name.Trim();
                SettingsCategoryViewModel existing = level.FirstOrDefault(
                    c => String.Equals(c.Text, trimmed, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                {
                    existing = new SettingsCategoryViewModel(trimmed, category);
                    level.Add(existing);
                }

                category = existing;
                level = existing.Categories;
            }

            category.SetPage(page);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Settings.ViewModel.SettingsViewModel {Class}
} // LORVIVIO.Editor.Controls.Settings.ViewModel
