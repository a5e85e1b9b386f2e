using System.Collections.Generic;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents an collection that can be used to lookup <see cref="SolidColorBrush"/> objects
    /// using a string id.
    /// </summary>
    public class ColourResourceLookup : IColourResourceLookup
    {
        #region Fields

        /// <summary>
        /// A private reference to all resources defined for the current loaded theme.
        /// </summary>
        private readonly ColourResources _resources;

        /// <summary>
        /// A private collection containing all currently looked up colours and brushes.
        /// </summary>
        private readonly Dictionary<ThemeResourceId, ColourAndBrush> _values;

        /// <summary>
        /// A private collection containing all currently colours and brushes that have been
        /// looked up in this instance.
        /// </summary>
        private readonly List<ThemeResourceId> _lookedup;
        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ColourResourceLookup"/> class.
        /// </summary>
        /// <param name="resources">
        /// The resources for the current theme.
        /// </param>
        public ColourResourceLookup(ColourResources resources)
        {
            _resources = resources;
            _values = new Dictionary<ThemeResourceId, ColourAndBrush>();
            _lookedup = new List<ThemeResourceId>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the solid colour brush for the specified id, if the colour and brush haven't been
        /// cached yet it will be constructed and added before being returned to the caller.
        /// </summary>
        /// <param name="id">
        /// The id of the colour and brush that is to be retrieved.
        /// </param>
        /// <returns>
        /// The solid colour and brush that has the specified id.
        /// </returns>
        public ColourAndBrush this[ThemeResourceId id]
        {
            get
            {
                return this.GetColourAndBrush(id);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the cached colour and brush for the specified resource id, constructing it first
        /// if it hasn't yet been cached.
        /// </summary>
        /// <param name="id">
        /// The id of the resource we want to create a colour and brush for.
        /// </param>
        /// <param name="colour">
        /// The colour resource we want that contains the information needed to create the colour and
        /// brush if it doesn't already exist.
        /// </param>
        /// <returns>
        /// The solid colour and brush associated with the specified resource.
        /// </returns>
        public ColourAndBrush EnsureCreatedAndCached(ThemeResourceId id, ColourResource colour)
        {
            if (!this.TryGetValue(id, out ColourAndBrush value))
            {
                // Resolving the resource may look up other ids through this lookup, and each one
                // is recorded in the looked-up list.
                value = colour.GetColourAndBrush(this);
                // Clearing the list afterwards lets the next top-level resolution start its cycle
                // check fresh.
                this.ClearLookedUpList();
                this.EnsureCached(id, value);
            }

            return value;
        }

        /// <summary>
        /// Clears the collection containing all resources that have been looked up.
        /// </summary>
        private void ClearLookedUpList()
        {
            _lookedup.Clear();
        }

        /// <summary>
        /// Makes sure that the specified solid colour brush is cached with the specified id.
        /// </summary>
        /// <param name="id">
        /// The id the solid colour brush will be associated with.
        /// </param>
        /// <param name="value">
        /// The solid colour brush that will be associated with the specified key.
        /// </param>
        private void EnsureCached(ThemeResourceId id, ColourAndBrush value)
        {
            // Assigning through the indexer replaces any earlier value for the same id.
            _values[id] = value;
        }

        /// <summary>
        /// Gets the solid colour brush for the specified id, if the colour and brush haven't been
        /// cached yet it will be constructed and added before being returned to the caller.
        /// </summary>
        /// <param name="id">
        /// The id of the colour brush that is to be retrieved.
        /// </param>
        /// <returns>
        /// The solid colour brush that has the specified id.
        /// </returns>
        private ColourAndBrush GetColourAndBrush(ThemeResourceId id)
        {
            if (!this.TryGetValue(id, out ColourAndBrush value))
            {
                // An id that is in the looked-up list but not yet cached is still being resolved,
                // so this lookup is a cycle. Pink is cached for it, and the outer call then
                // overwrites it with the colour computed from that pink.
                if (_lookedup.Contains(id))
                {
                    // Indicates that we have a resource that looks up itself.
                    value = new ColourAndBrush(Colors.Pink);
                }
                else
                {
                    _lookedup.Add(id);
                    ColourResource resource = _resources[(ushort)id];
                    // An id with no resource defined resolves to black.
                    value = resource != null ? resource.GetColourAndBrush(this) : new ColourAndBrush(Colors.Black);
                }

                this.EnsureCached(id, value);
            }

            return value;
        }

        /// <summary>
        /// Tries to get a cached solid colour brush that has the specified id.
        /// </summary>
        /// <param name="id">
        /// The id whose associated solid colour brush we are interested in retrieving.
        /// </param>
        /// <param name="value">
        /// When this method returns, contains the solid colour brush that is associated with
        /// specified id if one exists, otherwise null.
        /// </param>
        /// <returns>
        /// True if the dictionary contained an solid colour brush with the specified id; otherwise
        /// false.
        /// </returns>
        private bool TryGetValue(ThemeResourceId id, out ColourAndBrush value)
        {
            return _values.TryGetValue(id, out value);
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Media
