using System;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a collection of user layouts.
    /// </summary>
    public class UserLayoutCollection :
        LayoutCollection<UserLayout>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="UserLayoutCollection"/> class.
        /// </summary>
        internal UserLayoutCollection()
        {
        }
        #endregion Constructors

        #region Indexers
        /// <summary>
        /// Gets the layout with the specified name.
        /// </summary>
        public UserLayout this[string name]
        {
            get { return this.GetLayout(name); }
        }
        #endregion Indexers

        #region Methods
        /// <summary>
        /// Determines whether a layout with the specified name is contained
        /// within this collection.
        /// </summary>
        public bool Contains(string name)
        {
            // The lookup ignores case, so "Main" and "main" refer to the same layout.
            return this.IndexOf(name) != -1;
        }

        /// <summary>
        /// Returns the index of the specified name.
        /// </summary>
        public int IndexOf(string name)
        {
            // A linear scan that returns the first match, so when names are duplicated
            // (case-insensitively) the later entries cannot be reached by name.
            for (int i = 0; i < this.Count; i++)
            {
                if (string.Equals(this[i].Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing, which the indexer passes on.
        /// </summary>
        private UserLayout GetLayout(string name)
        {
            int index = this.IndexOf(name);
            if (index == -1)
            {
                return null;
            }

            return this[index];
        }
        #endregion Methods
    }
}
