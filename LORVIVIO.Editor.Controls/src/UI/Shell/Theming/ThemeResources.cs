/*
 * Turns a ColourResources into an array of ThemeResource indexed by resource id. Non-null entries
 * are resolved to a colour and brush through a ColourResourceLookup over the same colours. Null
 * entries get a ThemeResource that still has both keys but a default value.
 */
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public class ThemeResources
    {
        private readonly ThemeResource[] _resources;

        public ThemeResources(ColourResources colours)
        {
            int count = colours.Count;
            _resources = new ThemeResource[count];

            var lookup = new ColourResourceLookup(colours);
            
            for (int i = 0; i < count; i++)
            {
                // Slot i always holds id i, which is what Theme.GetBrush and GetColour rely on
                // when they index by id.
                var id = (ThemeResourceId)i;
                ColourResource resource = colours[i];
                if (resource == null)
                {
                    // A missing colour still gets its brush and colour keys, but its Value, Brush
                    // and Colour are defaults.
                    _resources[i] = new ThemeResource(id, default);
                }
                else
                {
                    ColourAndBrush colour = lookup.EnsureCreatedAndCached(id, resource);
                    _resources[i] = new ThemeResource(id, in colour);
                }
            }
        }

        public int Count => _resources.Length;

        /// <summary>
        /// Gets the resource at the specified index, which is its <see cref="ThemeResourceId"/>.
        /// </summary>
        /// <param name="index">The index of the resource.</param>
        public ThemeResource this[int index] => _resources[index];
    }
}
