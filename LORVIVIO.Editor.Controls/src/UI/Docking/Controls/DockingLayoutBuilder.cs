/*
 * Captures the live docking UI as a tree of layout objects. Create turns the manager's visual
 * child and the content of each floating window into LayoutItem nodes through
 * LayoutItemConverter.CreateLayoutItem, which picks a converter by the control's exact type. Group
 * converters recurse through CreateLayoutItem for each child, so the walk follows the visual
 * nesting. A control with no matching converter, or a view without a LayoutId, yields null and is
 * dropped, and a group left with no children also becomes null. Floating windows whose content
 * converts to null are left out of the Floating array.
 */
using System.Collections.Generic;
using System.Windows;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;
using LORVIVIO.Editor.UI.Docking.Layout;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    internal class DockingLayoutBuilder
    {
        /// <summary>
        /// Root is null when the visual child is null or matches no converter, and Floating is
        /// empty when no window yields a layout, so callers must allow both.
        /// </summary>
        public static CurrentLayout Create(RsDockingManager manager)
        {
            return new CurrentLayout()
            {
                Floating = CreateFloatingLayouts(manager),
                Root = LayoutItemConverter.CreateLayoutItem(manager.VisualChild)
            };
        }

        private static FloatingLayout Create(RsDockingFloatingWindow window)
        {
            // The window's position and size are only recorded once its content has produced a
            // tree; a null root makes this return null, and CreateFloatingLayouts then skips the
            // window.
            LayoutItem root = LayoutItemConverter.CreateLayoutItem(window.Content);
            if (root == null)
            {
                return null;
            }

            return new FloatingLayout()
            {
                Root = root,
                Height = window.Height,
                Left = window.Left,
                Top = window.Top,
                Width = window.Width
            };
        }

        private static FloatingLayout[] CreateFloatingLayouts(RsDockingManager manager)
        {
            // The capacity is an upper bound taken from the window count; the list ends up shorter
            // by one for each window that Create returns null for.
            List<FloatingLayout> layouts =
                new List<FloatingLayout>(manager.WindowManager.Count);
            for (int i = 0; i < manager.WindowManager.Count; i++)
            {
                FloatingLayout layout = Create(manager.WindowManager[i]);
                if (layout != null)
                {
                    layouts.Add(layout);
                }
            }

            return layouts.ToArray();
        }

        private abstract class LayoutItemConverter
        {
            /// <summary>
            /// IsCompatible matches only an exact type, and each entry here uses a different
            /// control type, so at most one entry can match an object and their order does not
            /// change the result; a subclass of a listed control matches none.
            /// </summary>
            private static readonly LayoutItemConverter[] Converters =
                new LayoutItemConverter[]
                {
                    new AutoHideConverter(),
                    new DockGroupConverter(),
                    new DocumentGroupConverter(),
                    new ToolWindowGroupConverter(),
                    new ToolWindowGroupItemConverter(),
                    new DocumentGroupItemConverter(),
                    new ViewGroupItemBookmarkConverter()
                };

            /// <summary>
            /// Entry point of the recursion for the root, the floating windows and every child.
            /// Null input and unmatched types both return null, which every caller treats as "leave
            /// this out".
            /// </summary>
            public static LayoutItem CreateLayoutItem(object obj)
            {
                if (obj == null)
                {
                    return null;
                }

                LayoutItemConverter converter = GetConverter(obj);
                if (converter == null)
                {
                    return null;
                }

                return converter.FromObject(obj);
            }

            protected abstract LayoutItem FromObject(object obj);

            protected abstract bool IsCompatible(object obj);

            /// <summary>
            /// Linear scan that returns the first converter whose IsCompatible accepts the object,
            /// or null when none does.
            /// </summary>
            private static LayoutItemConverter GetConverter(object obj)
            {
                for (int i = 0; i < Converters.Length; i++)
                {
                    if (Converters[i].IsCompatible(obj))
                    {
                        return Converters[i];
                    }
                }

                return null;
            }

            /// <summary>
            /// The auto-hide control adds no node of its own; its Child is converted in its place,
            /// and a null or unmatched child makes the result null.
            /// </summary>
            private class AutoHideConverter : BaseConverter<RsAutoHideControl>
            {
                protected override LayoutItem FromObjectOverride(
                    RsAutoHideControl control)
                {
                    return CreateLayoutItem(control.Child);
                }
            } // DockingLayoutBuilder.LayoutItemConverter.AutoHideConverter {Class}

            /// <summary>
            /// IsCompatible checks the exact runtime type, and FromObject casts to T without a
            /// further check, relying on GetConverter having matched that type first.
            /// </summary>
            private abstract class BaseConverter<T> : LayoutItemConverter
                where T : UIElement
            {
                protected sealed override LayoutItem FromObject(object obj)
                {
                    return FromObjectOverride((T)obj);
                }

                protected sealed override bool IsCompatible(object obj)
                {
                    // GetType equality rejects subclasses of T. The object is never null here,
                    // because CreateLayoutItem returns before lookup on null.
                    return obj.GetType() == typeof(T);
                }

                protected abstract LayoutItem FromObjectOverride(T control);
            } // DockingLayoutBuilder.LayoutItemConverter.BaseConverter {Class}

            private class DockGroupConverter : BaseConverter<RsDockGroupControl>
            {
                protected override LayoutItem FromObjectOverride(
                    RsDockGroupControl control)
                {
                    List<LayoutItem> items = new List<LayoutItem>();
                    foreach (object child in control.Items)
                    {
                        LayoutItem item = CreateLayoutItem(child);
                        if (item != null)
                        {
                            // The splitter length attached to the child element is copied onto its
                            // node so that size proportions survive in the snapshot. The cast
                            // holds because a non-null item only comes from a converter whose T
                            // derives from UIElement.
                            item.Length = RsSplitterStackPanel.GetLength(
                                (UIElement)child);

                            items.Add(item);
                        }
                    }

                    // A dock group whose children all converted to null returns null so that its
                    // parent drops it.
                    if (items.Count == 0)
                    {
                        return null;
                    }

                    // A single surviving child replaces the group, keeping the length set above;
                    // the group's orientation is then not recorded. For example, a dock group
                    // holding one tool window group yields that tool window group directly.
                    if (items.Count == 1)
                    {
                        return items[0];
                    }

                    LayoutGroup group = new LayoutGroup();
                    group.Orientation = control.Orientation;
                    foreach (LayoutItem item in items)
                    {
                        group.Add(item);
                    }

                    return group;
                }
            } // DockingLayoutBuilder.LayoutItemConverter.DockGroupConverter {Class}

            /// <summary>
            /// Unlike the dock and tool window converters, this one keeps a LayoutDocumentGroup
            /// even with one child, and it does not copy children's splitter lengths.
            /// </summary>
            private class DocumentGroupConverter : BaseConverter<RsDocumentGroupControl>
            {
                protected override LayoutItem FromObjectOverride(
                    RsDocumentGroupControl control)
                {
                    List<LayoutItem> items = new List<LayoutItem>();
                    foreach (object child in control.Items)
                    {
                        LayoutItem item = CreateLayoutItem(child);
                        if (item != null)
                        {
                            items.Add(item);
                        }
                    }

                    if (items.Count == 0)
                    {
                        return null;
                    }

                    LayoutDocumentGroup group = new LayoutDocumentGroup();
                    foreach (LayoutItem item in items)
                    {
                        group.Add(item);
                    }

                    return group;
                }
            } // DockingLayoutBuilder.LayoutItemConverter.DocumentGroupConverter {Class}

            private class DocumentGroupItemConverter :
                BaseConverter<RsDocumentGroupItemControl>
            {
                protected override LayoutItem FromObjectOverride(
                    RsDocumentGroupItemControl control)
                {
                    // A view that is not an RsDocument, or one with a null LayoutId, gives null
                    // and is left out of the group.
                    RsDocument document = control.View as RsDocument;
                    if (document != null && document.LayoutId != null)
                    {
                        return new LayoutDocument()
                        {
                            Id = document.LayoutId,
                            IsSelected = control.IsSelected,
                            HideTab = control.HideTab
                        };
                    }

                    return null;
                }
            } // DockingLayoutBuilder.LayoutItemConverter.DocumentGroupItemConverter {Class}

            private class ToolWindowGroupConverter : BaseConverter<RsToolWindowGroupControl>
            {
                protected override LayoutItem FromObjectOverride(
                    RsToolWindowGroupControl control)
                {
                    List<LayoutItem> items = new List<LayoutItem>();
                    foreach (object child in control.Items)
                    {
                        LayoutItem item = CreateLayoutItem(child);
                        if (item != null)
                        {
                            items.Add(item);
                        }
                    }

                    if (items.Count == 0)
                    {
                        return null;
                    }

                    // A lone child is returned without a group around it, so a tool window group
                    // holding one tool window yields just that LayoutToolWindow.
                    if (items.Count == 1)
                    {
                        return items[0];
                    }

                    LayoutToolWindowGroup group = new LayoutToolWindowGroup();
                    foreach (LayoutItem item in items)
                    {
                        group.Add(item);
                    }

                    return group;
                }
            } // DockingLayoutBuilder.LayoutItemConverter.ToolWindowGroupConverter {Class}

            private class ToolWindowGroupItemConverter :
                BaseConverter<RsToolWindowGroupItemControl>
            {
                protected override LayoutItem FromObjectOverride(
                    RsToolWindowGroupItemControl control)
                {
                    // Only a tool window view with a non-null LayoutId produces a node. IsHidden
                    // is true whenever Visibility is not Visible, so Hidden and Collapsed both
                    // count as hidden.
                    RsToolWindow toolWindow = control.View as RsToolWindow;
                    if (toolWindow != null && toolWindow.LayoutId != null)
                    {
                        return new LayoutToolWindow()
                        {
                            Id = toolWindow.LayoutId,
                            IsSelected = control.IsSelected,
                            IsHidden = control.Visibility != Visibility.Visible,
                            HideTab = control.HideTab
                        };
                    }

                    return null;
                }
            } // DockingLayoutBuilder.LayoutItemConverter.ToolWindowGroupItemConverter

            private class ViewGroupItemBookmarkConverter :
                BaseConverter<RsViewGroupItemBookmark>
            {
                protected override LayoutItem FromObjectOverride(
                    RsViewGroupItemBookmark control)
                {
                    // The null-conditional check covers both a missing View and a null LayoutId;
                    // in either case the bookmark is dropped.
                    if (control.View?.LayoutId != null)
                    {
                        return new LayoutBookmark()
                        {
                            Id = control.View.LayoutId,
                            Priority = control.Priority
                        };
                    }

                    return null;
                }
            } // DockingLayoutBuilder.LayoutItemConverter.ViewGroupItemBookmarkConverter
        } // DockingLayoutBuilder.LayoutItemConverter {Class}
    } // LORVIVIO.Editor.UI.Docking.Controls.DockingLayoutBuilder {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
