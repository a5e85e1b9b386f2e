using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using LORVIVIO.Editor.Controls.AttachedDependencyProperties;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides additional extension methods for the <see cref="DependencyObject"/> class that
    /// allow access to the visual tree.
    /// </summary>
    public static class VisualTreeExtensions
    {
        #region Methods
        /// <summary>
        /// Gets the <see cref="IInitialFocusStealer"/> that should assume focus when the specified
        /// element is dismissed.
        /// </summary>
        /// <param name="d">
        /// The object whose descendents will be searched.
        /// </param>
        /// <returns>
        /// The first <see cref="IInitialFocusStealer"/> in the visual tree hierarchy.
        /// </returns>
        public static IInitialFocusStealer GetFocusStealer(this DependencyObject d)
        {
            // The search is depth first in child order, so the first stealer found is the one
            // nearest the start of that walk, not necessarily the shallowest; the element itself
            // is never tested.
            foreach (DependencyObject child in d.GetVisualDescendents<DependencyObject>())
            {
                IInitialFocusStealer stealer = child as IInitialFocusStealer;
                if (stealer != null)
                {
                    return stealer;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the first focusable element in the logical hierarchy.
        /// </summary>
        /// <param name="d">
        /// The object whose descendents will be searched.
        /// </param>
        /// <returns>
        /// The first focusable <see cref="IInputElement"/> in the visual tree hierarchy.
        /// </returns>
        public static IInputElement GetFirstFocusableElement(this DependencyObject d)
        {
            // Passing true lets the element itself be returned when it is focusable, unlike
            // GetFocusStealer.
            return
                d.GetVisualDescendents<DependencyObject>(true).OfType<IInputElement>().FirstOrDefault(e => e.Focusable);
        }

        /// <summary>
        /// Gets the first focusable element that is in the focus path.
        /// </summary>
        /// <param name="d">
        /// The object whose descendents will be searched.
        /// </param>
        /// <returns>
        /// The first focusable <see cref="IInputElement"/> in the focus path.
        /// </returns>
        public static IInputElement GetFirstFocusableInFocusPath(this DependencyObject d)
        {
            // Entries are only ever added here and never read, so no node is skipped on a second
            // visit; the recursion ends only because the visual tree has no cycles.
            HashSet<DependencyObject> visited = new HashSet<DependencyObject>();
            // Tests each child in order: the child itself if focusable, then the element its focus
            // scope last focused, then the child's own subtree.
            IInputElement GetFirstFocusableInFocusPathRecursive(DependencyObject target)
            {
                int numChildren = VisualTreeHelper.GetChildrenCount(target);
                for (int childIndex = 0; childIndex < numChildren; childIndex++)
                {
                    DependencyObject childControl = VisualTreeHelper.GetChild(target, childIndex);
                    visited.Add(childControl);

                    IInputElement childAsElement = childControl as IInputElement;
                    if (childAsElement != null && childAsElement.Focusable)
                    {
                        return childAsElement;
                    }

                    // A child that is a focus scope can name a focused element elsewhere in the
                    // tree, so that element is followed before the child's own descendents are
                    // searched.
                    IInputElement focusedElement = FocusManager.GetFocusedElement(childControl);
                    if (focusedElement != null)
                    {
                        if (focusedElement.Focusable)
                        {
                            return focusedElement;
                        }
                        else
                        {
                            // The focused element is not focusable itself, so its descendents are
                            // tried instead; a non-dependency-object input element is skipped.
                            DependencyObject focusElementDependencyObject = focusedElement as DependencyObject;
                            if (focusElementDependencyObject != null)
                            {
                                IInputElement candidate =
                                    GetFirstFocusableInFocusPathRecursive(focusElementDependencyObject);
                                if (candidate != null)
                                {
                                    return candidate;
                                }
                            }
                        }
                    }

                    // Reached when neither the child nor its scope's focused element yields a
                    // candidate.
                    IInputElement recursiveCandidate = GetFirstFocusableInFocusPathRecursive(childControl);
                    if (recursiveCandidate != null)
                    {
                        return recursiveCandidate;
                    }
                }

                return null;
            }

            // The starting element itself is never returned, only its descendents or the elements
            // they point to.
            return GetFirstFocusableInFocusPathRecursive(d);
        }

        /// <summary>
        /// Attempts to focus the first focusable item that can be found in the logical tree.
        /// </summary>
        /// <param name="d">
        /// The object whose descendents will be searched.
        /// </param>
        /// <returns>
        /// A value indicating whether an element was focused in the users view.
        /// </returns>
        public static bool FocusFirstDescendent(this DependencyObject d)
        {
            IInputElement element = d.GetFirstFocusableElement();
            // The Focusable test repeats the filter in GetFirstFocusableElement; Focus can still
            // return false, for example when the element is not visible or enabled.
            if (element != null && element.Focusable)
            {
                return element.Focus();
            }

            return false;
        }

        /// <summary>
        /// Gets the direct visual descendents of this depedency object that can be serialised from
        /// a disk file.
        /// </summary>
        /// <param name="d">
        /// The object whose descendents should be serialised.
        /// </param>
        /// <returns>
        /// The direct descendent of this dependency object that can be serialised from a disk
        /// file.
        /// </returns>
        public static IEnumerable<DependencyObject> GetSerialisableDescendents(this DependencyObject d)
        {
            // A null root yields an empty sequence instead of throwing.
            if (d == null)
            {
                yield break;
            }

            int childCount = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, i);
                // A marked child is returned and its subtree is not searched, so marked elements
                // nested in it are not returned separately; unmarked children are searched
                // through.
                if (SerialisationProperties.GetSerialise(child))
                {
                    yield return child;
                }
                else
                {
                    foreach (DependencyObject item in GetSerialisableDescendents(child))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Tries to find the first visual ancestor of this object that is of type
        /// <typeparamref name="T"/> in the visual tree.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the ancestor to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The object whose ancestors will be searched.
        /// </param>
        /// <returns>
        /// A visual ancestor of type <typeparamref name="T"/> if such an ancestor is found in the
        /// visual tree;
        /// otherwise; <c>null</c>.
        /// </returns>
        public static T GetVisualAncestor<T>(this DependencyObject d) where T : DependencyObject
        {
            return d.GetVisualAncestors<T>(false).FirstOrDefault();
        }

        /// <summary>
        /// Searches for the given type in the ancestors and the given object if its of the given
        /// type.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the ancestor to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The object whose ancestors and itself will be searched.
        /// </param>
        /// <returns>
        /// The ancestor or itself that matches the given type if found; otherwise <c>null</c>.
        /// </returns>
        public static T GetVisualAncestorOrSelf<T>(this DependencyObject d) where T : DependencyObject
        {
            return d.GetVisualAncestors<T>(true).FirstOrDefault();
        }

        /// <summary>
        /// Returns a collection that contains all the ancestors of this object that is of type
        /// <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the ancestors to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The object whose ancestors will be returned.
        /// </param>
        /// <param name="self">
        /// A value indicating whether the current element should be considered.
        /// </param>
        /// <returns>
        /// A collection that contains all the ancestors object of this object that are of type
        /// <typeparamref name="T"/>;
        /// otherwise, an empty collection.
        /// </returns>
        public static IEnumerable<T> GetVisualAncestors<T>(this DependencyObject d, bool self)
            where T : DependencyObject
        {
            if (d == null)
            {
                yield break;
            }

            // Yields ancestors nearest first, which is what makes FirstOrDefault in
            // GetVisualAncestor return the closest match.
            if (self && d is T)
            {
                yield return (T)d;
            }

            // VisualTreeHelper.GetParent accepts only Visual and Visual3D, so other dependency
            // objects such as content elements end the walk with no ancestors.
            if (d is Visual || d is Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(d);
                if (parent != null)
                {
                    if (parent is T)
                    {
                        yield return (T)parent;
                    }

                    // The parent was tested just above, so the recursive call passes false to
                    // avoid yielding it twice.
                    foreach (T ancestor in parent.GetVisualAncestors<T>(false))
                    {
                        yield return ancestor;
                    }
                }
            }
        }

        /// <summary>
        /// Tries to find the first descendent of this object that is of type
        /// <typeparamref name="T"/> in the visual tree.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the descendent to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The object whose descendents will be searched.
        /// </param>
        /// <returns>
        /// A visual descendent of type <typeparamref name="T"/> if such an  descendent is found in
        /// the visual tree; otherwise, <c>null</c>.
        /// </returns>
        public static T GetVisualDescendent<T>(this DependencyObject d) where T : DependencyObject
        {
            return d.GetVisualDescendents<T>().FirstOrDefault();
        }

        /// <summary>
        /// Searches for the given type in the descendents and the given object if its of the
        /// given type.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the descendents to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The object whose descendents will be searched.
        /// </param>
        /// <returns>
        /// The descendent or itself that matches the given type if found; otherwise,
        /// <c>null</c>.
        /// </returns>
        public static T GetVisualDescendentOrSelf<T>(this DependencyObject d) where T : DependencyObject
        {
            return d.GetVisualDescendents<T>(true).FirstOrDefault();
        }

        /// <summary>
        /// Searches for the given type in the ancestors of the given frameworkelement.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the ancestors to retrieve.
        /// </typeparam>
        /// <param name="e">
        /// The frameworkelement whose ancestors will be searched.
        /// </param>
        /// <returns>
        /// The ancestor that matches the given type if found; otherwise <c>null</c>.
        /// </returns>
        public static T GetTemplatedAncestor<T>(this FrameworkElement e) where T : DependencyObject
        {
            return e.GetTemplatedAncestors<T>().FirstOrDefault();
        }

        /// <summary>
        /// Returns a collection that contains all the ancestors of this
        /// <see cref="FrameworkElement"/> that is of type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the ancestors to retrieve.
        /// </typeparam>
        /// <param name="e">
        /// The <see cref="FrameworkElement"/> whose ancestors will be returned.
        /// </param>
        /// <returns>
        /// A collection that contains all the ancestors object of this
        /// <see cref="FrameworkElement"/> that are of type <typeparamref name="T"/>;
        /// otherwise, an empty collection.
        /// </returns>
        public static IEnumerable<T> GetTemplatedAncestors<T>(this FrameworkElement e) where T : DependencyObject
        {
            if (e == null)
            {
                yield break;
            }

            // Walks the TemplatedParent chain, not the visual tree, so only the controls whose
            // templates created this element are visited; the element itself is excluded, and the
            // chain stops at the first templated parent that is not a FrameworkElement.
            FrameworkElement parent = e.TemplatedParent as FrameworkElement;
            while (parent != null)
            {
                T ancestor = parent as T;
                if (ancestor != null)
                {
                    yield return ancestor;
                }

                parent = parent.TemplatedParent as FrameworkElement;
            }
        }

        /// <summary>
        /// Provides a collection that contains all of the objects of a given type
        /// within the visual tree.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the descendent to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The object whose descendents will be searched.
        /// </param>
        /// <returns>
        /// An object that represents a collection that contains all of the objects of a
        /// given type within the visual tree.
        /// </returns>
        public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d) where T : DependencyObject
        {
            return GetVisualDescendents<T>(d, false);
        }

        /// <summary>
        /// Provides a collection that contains all of the objects of a given type
        /// within the visual tree.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the descendent to retrieve.
        /// </typeparam>
        /// <param name="d">
        /// The object whose descendents will be searched.
        /// </param>
        /// <param name="self">
        /// A value indicating whether the parent object should be checked for contained types.
        /// </param>
        /// <returns>
        /// An object that represents a collection that contains all of the objects of a
        /// given type within the visual tree.
        /// </returns>
        public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d, bool self) where T : DependencyObject
        {
            if (d == null)
            {
                yield break;
            }

            // Order is depth first, pre-order: each child is yielded before its own descendents,
            // then its next sibling follows.
            if (self && d is T)
            {
                yield return (T)d;
            }

            int childCount = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, i);
                if (child is T)
                {
                    yield return (T)child;
                }

                // The recursion always passes self as false because each child was tested just
                // above.
                foreach (T descendent in child.GetVisualDescendents<T>())
                {
                    yield return descendent;
                }
            }
        }

        /// <summary>
        /// Determines if the given object is connected to a presentation source and can be
        /// shown on the screen.
        /// </summary>
        /// <param name="d">
        /// The object to check for.
        /// </param>
        /// <returns>
        /// True if the given object is contained in a presentation source, otherwise false.
        /// </returns>
        public static bool IsConnectedToPresentationSource(this DependencyObject d)
        {
            // False means the object is not in a tree shown by a window or other presentation
            // source, for example before it is loaded or after removal.
            return PresentationSource.FromDependencyObject(d) != null;
        }

        /// <summary>
        /// Determines whether this node has the given node as a descendent in the logical tree.
        /// </summary>
        /// <param name="d">
        /// The primary node.
        /// </param>
        /// <param name="node">
        /// The node to check for.
        /// </param>
        /// <returns>
        /// True if the given node is a descendent of the primary node, otherwise false.
        /// </returns>
        public static bool HasDescendant(this DependencyObject d, DependencyObject node)
        {
            // Walks up from node, so node itself counts: a node is treated as its own descendant,
            // and a null node returns false.
            while (node != null)
            {
                if (node == d)
                {
                    return true;
                }

                // Each step takes the logical parent or the visual one, so the path may cross
                // between the two trees.
                node = node.GetLogicalOrVisualParent();
            }

            return false;
        }

        /// <summary>
        /// Searches for a <see cref="FrameworkElement"/> with the given name in the live visual tree.
        /// </summary>
        /// <typeparam name="T">
        /// The framework element type to search for.
        /// </typeparam>
        /// <param name="d">
        /// The base dependency object to start searching through.
        /// </param>
        /// <param name="childName">
        /// The child names to search for.
        /// </param>
        /// <returns>
        /// The first <see cref="FrameworkElement"/> with the given name if found; otherwise,
        /// <c>null</c>.
        /// </returns>
        public static T GetVisualDescendentWithName<T>(this DependencyObject d, string childName) where T : FrameworkElement
        {
            foreach (T child in d.GetVisualDescendents<T>())
            {
                // Compares ordinally and case sensitively; a null childName matches only an
                // element whose Name is null.
                if (string.Equals(child.Name, childName))
                {
                    return child;
                }
            }

            // Null when no element of type T has the name.
            return default(T);
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.Controls.Helpers
