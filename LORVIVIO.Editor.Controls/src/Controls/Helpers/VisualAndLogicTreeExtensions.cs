using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides access to iterators for the visual and logical tree.
    /// </summary>
    public static class VisualAndLogicTreeExtensions
    {
        #region Methods

        /// <summary>
        /// Retrieves the first (nearest) ancestor using visual and then logical tree.
        /// </summary>
        /// <typeparam name="T">
        /// The type of ancestor to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The dependency object this method was invoked on.
        /// </param>
        /// <returns>
        /// The first (nearest) ancestor using visual and then logical tree.
        /// </returns>
        public static T GetVisualOrLogicalAncestor<T>(this DependencyObject d)
            where T : DependencyObject
        {
            // Returns null for a null start or when no ancestor of type T exists. The start object
            // itself is never returned.
            return d.GetVisualOrLogicalAncestors<T>(false).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the first (nearest) ancestor using visual and then logical tree,
        /// starting at this object itself.
        /// </summary>
        /// <typeparam name="T">
        /// The type of ancestor to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The dependency object this method was invoked on.
        /// </param>
        /// <returns>
        /// The first (nearest) ancestor using visual and then logical tree.
        /// </returns>
        public static T GetVisualOrLogicalAncestorOrSelf<T>(this DependencyObject d)
            where T : DependencyObject
        {
            return d.GetVisualOrLogicalAncestors<T>(true).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the first (nearest) ancestor using visual and then logical tree,
        /// starting at this object itself.
        /// </summary>
        /// <param name="d">
        /// The dependency object this method was invoked on.
        /// </param>
        /// <returns>
        /// The first (nearest) ancestor using visual and then logical tree.
        /// </returns>
        public static DependencyObject GetVisualOrLogicalAncestorOrSelf(this DependencyObject d)
        {
            // Because self is yielded first, this returns d itself whenever d is not null.
            return d.GetVisualOrLogicalAncestors(true).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves a enumerable object used to iterate over this visual and logical node
        /// ancestors visual.
        /// </summary>
        /// <typeparam name="T">
        /// The type of visual ancestors to iterate over.
        /// </typeparam>
        /// <param name="d">
        /// The dependency object this method was invoked on.
        /// </param>
        /// <param name="self">
        /// A value representing whether the node should also be returned in the enumeration.
        /// </param>
        /// <returns>
        /// An enumerable object used to iterate over all ancestors of this visual and/or logical
        /// node.
        /// </returns>
        public static IEnumerable<T> GetVisualOrLogicalAncestors<T>(this DependencyObject d, bool self)
            where T : DependencyObject
        {
            // Walks every parent, using the visual parent where there is one and the logical
            // parent otherwise. Only nodes of type T are yielded, and the walk continues past
            // nodes of other types. The enumeration is lazy, so FirstOrDefault stops at the first
            // match.
            if (d == null)
            {
                yield break;
            }

            if ((self == true) && d is T)
            {
                yield return (T)d;
            }

            DependencyObject parent = d.GetVisualOrLogicalAncestor();
            if (parent != null)
            {
                if (parent is T)
                {
                    yield return (T)parent;
                }

                foreach (T node in parent.GetVisualOrLogicalAncestors<T>(false))
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Retrieves a enumerable object used to iterate over this visual and logical node
        /// ancestors visual.
        /// </summary>
        /// <param name="d">
        /// The dependency object this method was invoked on.
        /// </param>
        /// <param name="self">
        /// A value representing whether the node should also be returned in the enumeration.
        /// </param>
        /// <returns>
        /// An enumerable object used to iterate over all ancestors of this visual and/or logical
        /// node.
        /// </returns>
        public static IEnumerable<DependencyObject> GetVisualOrLogicalAncestors(this DependencyObject d, bool self)
        {
            // A null start yields nothing, whatever self is.
            if (d == null)
            {
                yield break;
            }

            if (self == true)
            {
                yield return d;
            }

            DependencyObject parent = d.GetVisualOrLogicalAncestor();
            if (parent != null)
            {
                yield return parent;
                foreach (var node in parent.GetVisualOrLogicalAncestors(false))
                {
                    yield return node;
                }
            }
        }

        public static DependencyObject GetVisualOrLogicalAncestor(this DependencyObject d)
        {
            if (d == null)
            {
                return null;
            }

            // Only Visual and Visual3D have visual parents. When the visual parent is null, as at
            // the root of a visual tree, the logical parent is used.
            if (d is Visual || d is Visual3D)
            {
                DependencyObject result = VisualTreeHelper.GetParent(d);
                if (result != null)
                {
                    return result;
                }
            }

            // This also covers non-visual objects such as FrameworkContentElement.
            return LogicalTreeHelper.GetParent(d);
        }

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Helpers.VisualAndLogicTreeExtensions {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
