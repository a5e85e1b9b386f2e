using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Helper class that gets instances of a <see cref="RsMainDockingManager"/>
    /// object and generates tool window containers for any new items.
    /// </summary>
    internal class ToolWindowGenerator
    {
        #region Fields
        /// <summary>
        /// Represents the collection of infos that have been generated.
        /// </summary>
        private readonly List<ToolWindowInfo> _infos;

        /// <summary>
        /// Represents the <see cref="RsMainDockingManager"/> that owns this tool window
        /// generator object.
        /// </summary>
        private readonly RsMainDockingManager _owner;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindowGenerator"/> class.
        /// </summary>
        /// <param name="owner">
        /// The main docking manager that will own this generator.
        /// </param>
        public ToolWindowGenerator(RsMainDockingManager owner)
        {
            // A plain list is searched linearly by item or identifier, so every lookup costs time
            // in proportion to the number of tool windows.
            this._infos = new List<ToolWindowInfo>();
            this._owner = owner;
            // Subscribing means the owner's collection keeps this generator alive for as long as
            // the collection exists; no unsubscribe is shown.
            owner.ToolWindows.CollectionChanged += this.OnSourceCollectionChanged;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the identifiers of all the tool windows that have been generated.
        /// </summary>
        /// <returns>
        /// An array containing the identifier of every generated tool window.
        /// </returns>
        public Guid[] GetAllToolWindowIdentifiers()
        {
            // Identifiers follow generation order, and two windows with the same identifier both
            // appear here.
            Guid[] ids = new Guid[this._infos.Count];
            for (int i = 0; i < this._infos.Count; i++)
            {
                ids[i] = this._infos[i].ToolWindow.Id;
            }

            return ids;
        }

        /// <summary>
        /// Gets the content container that is currently being used for the item
        /// with the specified identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier of the item to find the content container for that is
        /// currently being used by this tool window generator; if a container
        /// couldn't be found a new tool window not found container will be
        /// returned.
        /// </param>
        /// <returns>
        /// The content container that is currently being used for the item with
        /// the specified identifier.
        /// </returns>
        public FrameworkElement GetContentContainerFromId(Guid id)
        {
            foreach (ToolWindowInfo info in this._infos)
            {
                if (info.ToolWindow.Id == id)
                {
                    return info.ContentContainer;
                }
            }

            // An unknown identifier yields a placeholder rather than null, so a restored layout
            // can still show a slot for a tool that is no longer present.
            RsNotFoundToolWindowContentControl control =
                new RsNotFoundToolWindowContentControl() { ToolWindowId = id };
            // The placeholder is created in code, so its style key has to be set here to pick up
            // the docking theme.
            DockingResourceKey.UpdateDefaultStyleKey(control);
            return control;
        }

        /// <summary>
        /// Gets the item that has the specified identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier of the item to find.
        /// </param>
        /// <returns>
        /// The item that has the specified identifier; or null if it couldn't be found.
        /// </returns>
        public Object GetItemFromId(Guid id)
        {
            foreach (ToolWindowInfo info in this._infos)
            {
                if (info.ToolWindow.Id == id)
                {
                    return info.Item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the title container that is currently being used for the item with the
        /// specified identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier of the item to find the title container for that is
        /// currently being used by this tool window generator; if a container
        /// couldn't be found a new tool window not found container will be
        /// returned.
        /// </param>
        /// <returns>
        /// The title container that is currently being used for the item with the
        /// specified identifier.
        /// </returns>
        public FrameworkElement GetTitleContainerFromId(Guid id)
        {
            foreach (ToolWindowInfo info in this._infos)
            {
                if (info.ToolWindow.Id == id)
                {
                    return info.TitleContainer;
                }
            }

            RsNotFoundToolWindowTitleControl control =
                new RsNotFoundToolWindowTitleControl() { ToolWindowId = id };
            DockingResourceKey.UpdateDefaultStyleKey(control);
            return control;
        }

        /// <summary>
        /// Gets the tool window that has the specified identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier of the tool window to retrieve.
        /// </param>
        /// <returns>
        /// The tool window that has the specified identifier.
        /// </returns>
        public RsToolWindow GetToolWindowFromId(Guid id)
        {
            foreach (ToolWindowInfo info in this._infos)
            {
                if (info.ToolWindow.Id == id)
                {
                    return info.ToolWindow;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the tool window that is associated with the specified item.
        /// </summary>
        /// <param name="item">
        /// The item to find the tool window for.
        /// </param>
        /// <returns>
        /// The tool window that is associated with the specified item.
        /// </returns>
        public RsToolWindow GetToolWindowFromItem(Object item)
        {
            // Items that are tool windows themselves are returned directly, even when they were
            // never registered with this generator.
            RsToolWindow result = item as RsToolWindow;
            if (result != null)
            {
                return result;
            }

            // Matching uses reference equality, so an equal but distinct object is not found.
            foreach (ToolWindowInfo info in this._infos)
            {
                if (info.Item == item)
                {
                    return info.ToolWindow;
                }
            }

            return null;
        }

        /// <summary>
        /// Ensures that the specified container has an associated info object in memory
        /// so that it can be generated if asked for.
        /// </summary>
        /// <param name="item">
        /// The item to create an info for.
        /// </param>
        /// <param name="isNew">
        /// A value that indicates whether the info created is new.
        /// </param>
        /// <returns>
        /// The info object that was created to be associated with the specified
        /// item.
        /// </returns>
        private ToolWindowInfo EnsureInfoExists(Object item, out bool isNew)
        {
            foreach (ToolWindowInfo info in this._infos)
            {
                if (info.Item == item)
                {
                    isNew = false;
                    return info;
                }
            }

            isNew = true;
            ToolWindowInfo newInfo = new ToolWindowInfo(item);
            // Items that are already tool windows are used as they are; any other item gets a
            // window built by the owner.
            RsToolWindow window = item as RsToolWindow;
            if (window == null)
            {
                window = this._owner.CreateAndPrepareToolWindow(item);
            }

            newInfo.ToolWindow = window;
            newInfo.TitleContainer = new ContentControl();
            // The presenter is not focusable, so focus passes straight to the tool's own content.
            newInfo.ContentContainer = new ContentPresenter() { Focusable = false };
            window.BindContent(newInfo.ContentContainer);
            window.BindTitle(newInfo.TitleContainer);
            // The info is added only once its containers are bound, so lookups never see a
            // half-built entry.
            this._infos.Add(newInfo);
            return newInfo;
        }

        /// <summary>
        /// Gets all the tool windows that are currently being used to distribute the
        /// current layout within the owning docking manager.
        /// </summary>
        /// <returns>
        /// A list containing all the tool windows that are currently being used.
        /// </returns>
        private RsToolWindow[] GetAllToolWindows()
        {
            RsToolWindow[] toolWindows = new RsToolWindow[this._infos.Count];
            for (int i = 0; i < this._infos.Count; i++)
            {
                toolWindows[i] = this._infos[i].ToolWindow;
            }

            return toolWindows;
        }

        /// <summary>
        /// Handles the <see cref="INotifyCollectionChanged.CollectionChanged"/> event.
        /// </summary>
        /// <param name="sender">
        /// The object sending the message.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnSourceCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The windows are captured before clearing, because a reset event carries no old
                // items to report.
                RsToolWindow[] toolWindows = this.GetAllToolWindows();
                this._infos.Clear();
                // The owner is notified only when something was actually removed.
                if (toolWindows.Length > 0)
                {
                    this._owner.OnToolWindowsRemoved(toolWindows);
                }
            }
            else
            {
                // If the event contains new items add the containers for the object so
                // that they can be displayed when a user asks for them to be.
                if (e.NewItems != null)
                {
                    foreach (Object newItem in e.NewItems)
                    {
                        bool isNew;
                        ToolWindowInfo info = this.EnsureInfoExists(newItem, out isNew);
                        // Items that were already known, such as ones moved within the collection,
                        // do not raise a second added notification.
                        if (isNew)
                        {
                            this._owner.OnToolWindowAdded(info.ToolWindow);
                        }
                    }
                }

                // If the event contains old items remove the containers for the objects so
                // that they are not used when generating item managers later
                if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move)
                {
                    // A set is used so the same window is reported only once, even if an item
                    // appears twice in the old items.
                    HashSet<RsToolWindow> toolWindows = new HashSet<RsToolWindow>();
                    foreach (Object oldItem in e.OldItems)
                    {
                        RsToolWindow old;
                        if (this.RemoveInfo(oldItem, out old))
                        {
                            toolWindows.Add(old);
                        }
                    }

                    if (toolWindows.Count > 0)
                    {
                        this._owner.OnToolWindowsRemoved(toolWindows);
                    }
                }
            }
        }

        /// <summary>
        /// Removes any instance of an info that is associated with the specified
        /// item from memory so no tool window can be generated for it anymore.
        /// </summary>
        /// <param name="item">
        /// The item that needs its associated info removed.
        /// </param>
        /// <param name="toolWindow">
        /// The value that is set to the tool window that was removed.
        /// </param>
        /// <returns>
        /// True if the info was removed; otherwise, false.
        /// </returns>
        private bool RemoveInfo(Object item, out RsToolWindow toolWindow)
        {
            foreach (ToolWindowInfo info in this._infos)
            {
                if (info.Item == item)
                {
                    // Returning straight after Remove avoids continuing the enumeration over a
                    // list that was just modified.
                    this._infos.Remove(info);
                    toolWindow = info.ToolWindow;
                    return true;
                }
            }

            toolWindow = null;
            return false;
        }
        #endregion

        #region Classes
        /// <summary>
        /// Represented a tool window that is being generated by the outer tool window
        /// generator.
        /// </summary>
        private class ToolWindowInfo
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ToolWindowInfo"/> class.
            /// </summary>
            /// <param name="item">
            /// The item this info is associated with.
            /// </param>
            public ToolWindowInfo(Object item)
            {
                this.Item = item;
            }

            /// <summary>
            /// Gets or sets the content container that has been created for this
            /// specific info.
            /// </summary>
            public ContentPresenter ContentContainer { get; set; }

            /// <summary>
            /// Gets the item this info is associated with.
            /// </summary>
            public Object Item { get; }

            /// <summary>
            /// Gets or sets the title container that has been created for this
            /// specific info.
            /// </summary>
            public ContentControl TitleContainer { get; set; }

            /// <summary>
            /// Gets or sets the tool window that has been created for this
            /// specific info.
            /// </summary>
            public RsToolWindow ToolWindow { get; set; }
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Docking.Controls
