using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a collection of <see cref="PredefinedLayout"/> objects.
    /// </summary>
    public class PredefinedLayoutCollection : LayoutCollection<PredefinedLayout>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PredefinedLayoutCollection" />
        /// class.
        /// </summary>
        internal PredefinedLayoutCollection()
        {
        }

        /// <summary>
        /// Gets the default predefined layout for this collection or the first if there
        /// is no default.
        /// </summary>
        /// <returns>
        /// The default predefined layout for this collection or the first if there is no
        /// default.
        /// </returns>
        public PredefinedLayout GetDefaultOrFirst()
        {
            // An empty collection gives null.
            if (Count == 0)
            {
                return null;
            }

            // Scans from the end, so when several layouts are marked default the last one wins.
            // Index 0 is not tested because it is returned below as the fallback anyway.
            for (int i = Count - 1; i > 0; i--)
            {
                if (this[i].IsDefault)
                {
                    return this[i];
                }
            }

            return this[0];
        }

        /// <summary>
        /// Creates a sorted version of the collection.
        /// </summary>
        /// <returns>
        /// A sorted version of this collection.
        /// </returns>
        public IEnumerable<PredefinedLayout> Sorted()
        {
            // Names compare ordinally, ignoring case. OrderBy is stable, so equal names keep
            // collection order, and null names sort first.
            return this.OrderBy(p => p.Name,
                System.StringComparer.OrdinalIgnoreCase);
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.PredefinedLayoutCollection {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
