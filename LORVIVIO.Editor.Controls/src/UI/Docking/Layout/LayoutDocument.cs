using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a view model that is docked into a document group as part of the layout tree.
    /// </summary>
    public class LayoutDocument : LayoutViewProxyItem
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="LayoutDocument"/> class.
        /// </summary>
        public LayoutDocument() { }
        #endregion

        #region Methods
        /// <summary>
        /// Resolves this instance, returning the real layout item that represents this instance.
        /// </summary>
        /// <param name="parent">This items parent.</param>
        /// <param name="identifiers">
        /// A collection of unique identifiers obtained from the layout files.
        /// </param>
        /// <returns>A layout item that represents this instance in the document.</returns>
        internal override LayoutItem Resolve(
            LayoutItemParent parent,
            HashSet<string> identifiers
        )
        {
            // Identifiers already seen make this entry a duplicate, and it is dropped by returning
            // null.
            if (identifiers.Contains(Id))
            {
                return null;
            }

            // Recorded before wrapping, so a later entry with the same Id is rejected.
            identifiers.Add(Id);
            // A document may sit directly inside a tool window group or a document group.
            if (parent is LayoutToolWindowGroup || parent is LayoutDocumentGroup)
            {
                return this;
            }

            // In any other parent, a new document group is built to hold this document.
            return LayoutDocumentGroup.CreateAsParent(this);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutDocument {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
