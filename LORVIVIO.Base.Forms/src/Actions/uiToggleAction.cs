/*
 * Adds an on/off state to an action and mirrors it onto the toolbar buttons, menu items and
 * context menu items the action is attached to. AddTo creates one item per container, wired so
 * that each click flips Toggled, and RemoveFrom detaches that item again. Setting Toggled
 * refreshes the UI, sets Checked on every attached item and raises ToggledEvent, which
 * uiActionManager uses to pick the active primary action. The virtual mouse and keyboard methods
 * do nothing here and are for subclasses to override.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Command;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Actions
{
    /// <summary>
    /// Extensible ToolStrip, ToolStripMenuItem and ContextMenu toggle action class 
    /// </summary>
    public abstract class uiToggleAction : uiAction
    {
        #region Members
        /// <summary>
        /// Whether this is a primary or secondary toggle action.
        /// </summary>
        private etToggleActionType m_eType;

        /// <summary>
        /// Whether the toggle action is toggled or not.
        /// </summary>
        private bool m_bToggled;
        #endregion // Members

        /// <summary>
        /// Settable only within the assembly; uiActionManager.Add assigns it when the action is
        /// registered.
        /// </summary>
        public etToggleActionType Type
        {
            get { return m_eType; }
            internal set { m_eType = value; }
        }

        /// <summary>
        /// Public property representing the toggled state of the action.
        /// </summary>
        public bool Toggled
        {
            get
            {
                return m_bToggled;
            }
            // Each assignment refreshes the UI and raises ToggledEvent, even when the value does
            // not change. ActivatePrimaryToggleAction relies on detaching its handler because of
            // this.
            set
            {
                m_bToggled = value;
                UpdateUIElements();
                RaiseToggledEvent();
            }
        }

        #region Events

        /// <summary>
        /// Toggled state has been changed.
        /// </summary>
        public event EventHandler<System.EventArgs> ToggledEvent;

        #endregion // Events

        #region Virtual Methods ~ Mouse Actions

        /// <summary>
        /// By default mouse input is ignored. uiActionManager passes itself as sender, except for
        /// MouseDown on primary actions, which keeps the host's sender. A primary action becomes
        /// active when Toggled is true after its MouseDown returns.
        /// </summary>
        public virtual void MouseDown(Object sender, MouseEventArgs e)
        {
        }

        public virtual void MouseUp(Object sender, MouseEventArgs e)
        {
        }

        public virtual void MouseMove(Object sender, MouseEventArgs e)
        {
        }

        public virtual void MouseWheel(Object sender, MouseEventArgs e)
        {
        }

        #endregion // Virtual Methods ~ Mouse Actions

        #region Virtual Methods ~ Keyboard Actions

        /// <summary>
        /// By default keys are ignored. The manager sends key events only to the active primary
        /// action and to the secondary actions.
        /// </summary>
        public virtual void KeyDown(Object sender, KeyEventArgs e)
        {
        }

        public virtual void KeyUp(Object sender, KeyEventArgs e)
        {
        }

        #endregion // Virtual Methods ~ Keyboard Actions

        #region Controller Methods (Constructors and Destructor)

        /// <summary>
        /// Every constructor ends in Initialise.
        /// </summary>
        public uiToggleAction(String sText, Image pImage, Color transparentColour)
            : base(sText, pImage, transparentColour)
        {
            Initialise();
        }

        public uiToggleAction(String sText, Image pImage, Color transparentColour, String sToolTip)
            : base(sText, pImage, transparentColour, sToolTip)
        {
            Initialise();
        }

        public uiToggleAction(String sText, Image pImage, Color transparentColour, String sToolTip, Keys keys)
            : base(sText, pImage, transparentColour, sToolTip, keys)
        {
            Initialise();
        }

        #endregion // Controller Methods (Constructor and Destructor)

        #region Controller Methods ~ Attaching and Removing UI elements: ToolStrip, MenuItem, ContextMenu

        /// <summary>
        /// Only one button is allowed per ToolStrip: a second AddTo with the same strip throws
        /// exActionException. The button gets text, image and the click handler but no shortcut
        /// key, unlike the menu items below.
        /// </summary>
        public override void AddTo(ToolStrip ctrl)
        {
            foreach (Pair<ToolStrip, ToolStripButton> btn in ToolStripButtons)
            {
                if (btn.First == ctrl)
                    throw (new exActionException("This action has already been added to this menu."));
            }

            ToolStripButton button = new ToolStripButton(Text, Image, ToggleActionEventHandler);
            button.ImageTransparentColor = this.TransparentColour;
            ToolStripButtons.Add(new Pair<ToolStrip, ToolStripButton>(ctrl, button));
            ctrl.Items.Add(button);
            UpdateUIElements();
        }

        public override void AddTo(ToolStripMenuItem ctrl)
        {
            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> ctrls in MenuItems)
            {
                if (ctrls.First == ctrl)
                    throw (new exActionException("This action has already been added to this menu."));
            }

            // Unlike the toolbar button, the menu item is given the action's shortcut key.
            ToolStripMenuItem item = new ToolStripMenuItem(Text, Image, ToggleActionEventHandler, this.ShortcutKey);
            item.ImageTransparentColor = this.TransparentColour;
            MenuItems.Add(new Pair<ToolStripMenuItem, ToolStripMenuItem>(ctrl, item));
            ctrl.DropDownItems.Add(item);
            UpdateUIElements();
        }

        /// <summary>
        /// The item is recorded in ContextMenus, and RaiseToggledEvent updates its Checked
        /// state.
        /// </summary>
        public override void AddTo(ContextMenuStrip ctrl)
        {
            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> contextMenuStrip in ContextMenus)
            {
                if (contextMenuStrip.First == ctrl)
                    throw (new exActionException("This action has already been added to this context menu."));
            }

            ToolStripMenuItem item = new ToolStripMenuItem(Text, Image, ToggleActionEventHandler, this.ShortcutKey);
            item.ImageTransparentColor = this.TransparentColour;
            ContextMenus.Add(new Pair<ContextMenuStrip, ToolStripMenuItem>(ctrl, item));
            ctrl.Items.Add(item);
            UpdateUIElements();
        }

        public override void RemoveFrom(ToolStrip ctrl)
        {
            // Throws only when no button exists at all. A strip that holds no button of this
            // action is ignored without error.
            if (0 == ToolStripButtons.Count)
                throw (new exActionException("This action has not been added to any ToolStrip control"));

            foreach (Pair<ToolStrip, ToolStripButton> btn in ToolStripButtons)
            {
                if (btn.First == ctrl)
                {
                    // The item leaves the container before its pair leaves the list. The break
                    // ends the enumeration right after the list is modified.
                    ctrl.Items.Remove(btn.Second);
                    ToolStripButtons.Remove(btn);
                    break;
                }
            }
            UpdateUIElements();
        }

        public override void RemoveFrom(ToolStripMenuItem ctrl)
        {
            // Same rules as the ToolStrip overload: an empty list throws and an unknown menu is
            // ignored.
            if (0 == MenuItems.Count)
                throw (new exActionException("This action has not been added to any Menu control"));

            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> item in MenuItems)
            {
                if (item.First == ctrl)
                {
                    ctrl.DropDownItems.Remove(item.Second);
                    MenuItems.Remove(item);
                    break;
                }
            }
            UpdateUIElements();
        }

        public override void RemoveFrom(ContextMenuStrip ctrl)
        {
            // Same rules as the other RemoveFrom overloads.
            if (0 == ContextMenus.Count)
                throw (new exActionException("This action has not been added to any ContextMenu control"));

            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> item in ContextMenus)
            {
                if (item.First == ctrl)
                {
                    ctrl.Items.Remove(item.Second);
                    ContextMenus.Remove(item);
                    break;
                }
            }
            UpdateUIElements();
        }

        #endregion // Controller Methods ~ Attaching and Removing UI elements: ToolStrip, MenuItem, ContextMenu

        #region Controller Methods ~ Per-Frame Updates
        
        public override void Update(object sender, cActionUpdateEventArgs e)
        {
        }

        #endregion // Controller Methods ~ Per-Frame Updates

        #region Event Controller Methods

        /// <summary>
        /// Setting Toggled raises the event, so each click notifies listeners once.
        /// </summary>
        private void ToggleActionEventHandler(object sender, EventArgs e)
        {
            // Click handler for every item created in AddTo. It flips the state through the
            // property, so the Checked marks and ToggledEvent follow. Example: the state is false,
            // a click makes it true, every item becomes Checked, and the manager activates this
            // action if it is primary.
            Toggled = !Toggled; // Toggle
        }

        #endregion // Event Controller Methods

        #region Private Controller Methods

        private void Initialise()
        {
            // The field is written directly rather than through Toggled, so construction raises no
            // ToggledEvent and touches no UI item.
            m_bToggled = false;
        }

        /// <summary>
        /// Context menu items are included in this Checked update.
        /// </summary>
        private void RaiseToggledEvent()
        {
            // Checked is copied to every attached item before ToggledEvent fires, so listeners see
            // the items already matching the new state. A listener that sets Toggled again
            // re-enters this method.
            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> item in MenuItems)
            {
                item.Second.Checked = Toggled;
            }
            foreach (Pair<ToolStrip, ToolStripButton> item in ToolStripButtons)
            {
                item.Second.Checked = Toggled;
            }
            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> item in ContextMenus)
            {
                item.Second.Checked = Toggled;
            }
            // Nothing is raised when there are no subscribers.
            if (null != ToggledEvent)
                ToggledEvent(this, new EventArgs());
        }

        #endregion // Private Controller Methods
    }
}
