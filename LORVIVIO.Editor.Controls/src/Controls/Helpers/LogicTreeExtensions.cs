using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides access to iterators for the logic tree.
    /// </summary>
    public static class LogicTreeExtensions
    {
        #region Methods

        /// <summary>
        /// Retrieves the first (nearest) logical ancestor.
        /// </summary>
        /// <typeparam name="T">
        /// The type of ancestor to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The dependency object this method was invoked on.
        /// </param>
        /// <param name="self">
        /// A value indicating whether this method should also inspect this object.
        /// </param>
        /// <returns>
        /// The first (nearest) logical ancestor.
        /// </returns>
        public static T GetLogicalAncestor<T>(this DependencyObject d, bool self)
            where T : DependencyObject
        {
            // Uses logical parents only. Returns null when d is null or when no ancestor (or d
            // itself, with self) is of type T.
            return d.GetLogicalAncestors<T>(self).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves a enumerable object used to iterate over this logical node
        /// ancestors visual.
        /// </summary>
        /// <typeparam name="T">
        /// The type of logical ancestors to iterate over.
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
        public static IEnumerable<T> GetLogicalAncestors<T>(this DependencyObject d, bool self)
            where T : DependencyObject
        {
            // The enumeration is lazy. Nodes of other types are passed over rather than ending the
            // walk.
            if (d == null)
            {
                yield break;
            }

            if ((self == true) && d is T)
            {
                yield return (T)d;
            }

            DependencyObject parent = LogicalTreeHelper.GetParent(d);
            if (parent != null)
            {
                if (parent is T)
                {
                    yield return (T)parent;
                }

                foreach (T node in parent.GetLogicalAncestors<T>(false))
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Retrieves the first logical descendant of the specified type.
        /// </summary>
        /// <typeparam name="T">
        /// The type of logical descendant to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The dependency object this method was invoked on.
        /// </param>
        /// <returns>
        /// The first logical descendant of the specified type.
        /// </returns>
        public static T GetLogicalDescendent<T>(this DependencyObject d)
            where T : DependencyObject
        {
            // The search is depth-first, so this returns the first match in tree order, not the
            // shallowest one.
            return d.GetLogicalDescendents<T>().FirstOrDefault();
        }

        /// <summary>
        /// Retrieves a enumerable object used to iterate over this logical node
        /// descendants visual.
        /// </summary>
        /// <typeparam name="T">
        /// The type of logical descendants to iterate over.
        /// </typeparam>
        /// <param name="d">
        /// The dependency object this method was invoked on.
        /// </param>
        /// <returns>
        /// An enumerable object used to iterate over all descendants of this visual and/or logical
        /// node.
        /// </returns>
        public static IEnumerable<T> GetLogicalDescendents<T>(this DependencyObject d)
            where T : DependencyObject
        {
            if (d == null)
            {
                yield break;
            }

            IEnumerable children = LogicalTreeHelper.GetChildren(d);
            // A matching child is yielded before its own descendants. Children that aren't
            // DependencyObjects, such as plain content values, are not searched.
            foreach (object child in children)
            {
                if (child is T)
                {
                    yield return (T)child;
                }

                if (child is DependencyObject)
                {
                    foreach (T node in GetLogicalDescendents<T>(child as DependencyObject))
                    {
                        yield return node;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parent of this element in the tree. Uses the visual tree and falls back
        /// to the logical tree if the visual tree returns null.
        /// </summary>
        /// <returns>
        /// Parent of this element.
        /// </returns>
        public static DependencyObject GetLogicalOrVisualParent(this DependencyObject d)
        {
            if (d == null)
            {
                return null;
            }

            // Only 2D visuals try the visual parent first. A Visual3D goes straight to its logical
            // parent, unlike in GetVisualOrLogicalAncestor.
            if (d is Visual)
            {
                return VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d);
            }

            return LogicalTreeHelper.GetParent(d);
        }

        /// <summary>
        /// Determines whether this node is an ancestor of the specified node.
        /// </summary>
        /// <param name="other">
        /// The other dependency object this method was invoked on.
        /// </param>
        /// <returns>
        /// A value indicating whether the specified node is a logical descendant of this node.
        /// </returns>
        public static bool IsLogicalAncestorOf(this DependencyObject d, DependencyObject other)
        {
            // A null on either side gives false.
            if (d == null || other == null)
            {
                return false;
            }

            // The walk uses visual parents where present and logical ones otherwise. It starts at
            // other's parent, so a node is never its own ancestor.
            DependencyObject current = other.GetLogicalOrVisualParent();
            while (current != null)
            {
                if (current == d)
                {
                    return true;
                }

                current = current.GetLogicalOrVisualParent();
            }

            return false;
        }

        /// <summary>
        /// Determines whether this node is a descendant of the specified node.
        /// </summary>
        /// <param name="other">
        /// The other dependency object this method was invoked on.
        /// </param>
        /// <returns>
        /// A value indicating whether the specified node is a logical ancestor of this node.
        /// </returns>
        public static bool IsLogicalDescendant(this DependencyObject d, DependencyObject other)
        {
            if (d == null || other == null)
            {
                return false;
            }

            // True when other is an ancestor of d, the reverse of IsLogicalAncestorOf. Passing d
            // as other gives false.
            DependencyObject current = d.GetLogicalOrVisualParent();
            while (current != null)
            {
                if (current == other)
                {
                    return true;
                }

                current = current.GetLogicalOrVisualParent();
            }

            return false;
        }

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Helpers.LogicTreeExtensions {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
