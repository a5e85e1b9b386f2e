/*
 * A layout node for one tool window, identified by Id. During Resolve it keeps only the first
 * occurrence of each Id, and it wraps itself in a new LayoutToolWindowGroup when its parent cannot
 * hold a tool window directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    public class LayoutToolWindow : LayoutViewProxyItem
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutToolWindow"/> class.
        /// </summary>
        public LayoutToolWindow()
        {
        }
        #endregion

        public bool IsHidden { get; set; }

        public Visibility Visibility
        {
            // Derived from IsHidden, so a hidden tool window maps to Collapsed and never to
            // Hidden.
            get { return IsHidden ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <inheritdoc/>
        internal override LayoutItem Resolve(LayoutItemParent parent, HashSet<string> identifiers)
        {
            // A repeated Id returns null, so the parent's collection drops it; the first
            // occurrence in resolve order wins.
            if (identifiers.Contains(Id))
            {
                return null;
            }

            identifiers.Add(Id);
            // Tool window and document groups hold tool windows directly. Under any other parent,
            // such as a LayoutGroup, the window is wrapped in a new group that copies its Length,
            // and the caller reparents that group.
            if (parent is LayoutToolWindowGroup || parent is LayoutDocumentGroup)
            {
                return this;
            }

            return LayoutToolWindowGroup.CreateAsParent(this);
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutToolWindow
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
