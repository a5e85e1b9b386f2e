using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using LORVIVIO.Base.Command;
using LORVIVIO.Base.Actions;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Base.Forms.Actions
{
    /// <summary>
    /// Abstract interface definition for Action items (i.e. something
    /// at a high level will be performed, can be represented on menu
    /// or toolbar, shortcut key bound, etc)
    /// </summary>
    public abstract class uiAction
    {
        #region Events
        /// <summary>
        /// Internal command event
        /// </summary>
        internal event EventHandler<cCommandEventArgs> CommandEvent;
        /// <summary>
        /// Raised after every Enabled assignment, including one that sets the same value again; it
        /// is never raised for Visible.
        /// </summary>
        public event EventHandler<System.EventArgs> EnabledEvent;
        #endregion // Events

        #region Properties
        /// <summary>
        /// The item text
        /// </summary>
        public String Text
        {
            get
            {
                return m_sText;
            }
            set
            {
                m_sText = value;
            }
        }

        /// <summary>
        /// The item image
        /// </summary>
        public Image Image
        {
            get
            {
                return m_Image;
            }
            set
            {
                m_Image = value;
            }
        }

        /// <summary>
        /// Copied onto each button or menu item as ImageTransparentColor when it is created;
        /// changing it later does not reach items already added.
        /// </summary>
        public Color TransparentColour
        {
            get
            {
                return m_TransColour;
            }
            set
            {
                m_TransColour = value;
            }
        }

        /// <summary>
        /// A tooltip if required
        /// </summary>
        public String ToolTip
        {
            get
            {
                return m_sToolTip;
            }
            set
            {
                m_sToolTip = value;
            }
        }

        /// <summary>
        /// Used only for menu and context-menu items, where it is passed to the item's constructor;
        /// toolbar buttons ignore it, and later changes do not reach items already created.
        /// </summary>
        public Keys ShortcutKey
        {
            get
            {
                return m_Keys;
            }
            set
            {
                m_Keys = value;
            }
        }

        /// <summary>
        /// Whether or not the action is enabled (and belonged to
        /// by any toolbar, menu, etc)
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
                // The UI items are updated before listeners hear of the change, so an EnabledEvent
                // handler already sees the new state on every menu item and button.
                UpdateUIElements();
                RaiseEnabledEvent();
            }
        }

        /// <summary>
        /// Whether or not the action is visible (and therefore
        /// updated by the toolbar, menu, etc)
        /// </summary>
        public bool Visible
        {
            get
            {
                return m_bVisible;
            }
            set
            {
                m_bVisible = value;
                // Only the created items are shown or hidden; the action stays in its lists and
                // can still be removed later.
                UpdateUIElements();
            }
        }

        /// <summary>
        /// Cached UI elements that need maintaining over time
        /// </summary>
        public List<Pair<ToolStripMenuItem, ToolStripMenuItem>> MenuItems
        {
            get
            {
                return m_MenuItems;
            }
            private set
            {
                m_MenuItems = value;
            }
        }

        public List<Pair<ContextMenuStrip, ToolStripMenuItem>> ContextMenus
        {
            get
            {
                return m_ContextMenus;
            }
            private set
            {
                m_ContextMenus = value;
            }
        }
        
        /// <summary>
        /// Cached ToolStripButtons that need to be maintained over time
        /// </summary>
        public List<Pair<ToolStrip, ToolStripButton>> ToolStripButtons
        {
            get
            {
                return m_ToolStripButtons;
            }
            private set
            {
                m_ToolStripButtons = value;
            }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Default, full constructor
        /// </summary>
        public uiAction(String sText, Image pImage, Color transparentColour)
        {
            // Tooltip defaults to an empty string and no shortcut; these overloads differ only in
            // which of those they fill in.
            Initialise(sText, pImage, transparentColour, String.Empty, Keys.None);
        }
        public uiAction(String sText, Image pImage, Color transparentColour, String sToolTip)
        {
            Initialise(sText, pImage, transparentColour, sToolTip, Keys.None);
        }
        public uiAction(String sText, Image pImage, Color transparentColour, String sToolTip, Keys Shortcut)
        {
            Initialise(sText, pImage, transparentColour, sToolTip, Shortcut);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Add this action to a ToolStrip.
        /// </summary>
        public abstract void AddTo(ToolStrip ctrl);

        public abstract void AddTo(ToolStripMenuItem ctrl);

        public abstract void AddTo(ContextMenuStrip ctrl);

        public abstract void RemoveFrom(ToolStrip ctrl);

        public abstract void RemoveFrom(ToolStripMenuItem ctrl);

        public abstract void RemoveFrom(ContextMenuStrip ctrl);

        /// <summary>
        /// Called by owners to refresh action state; the base command action leaves it empty so
        /// derived actions can react to selection or scene changes.
        /// </summary>
        public abstract void Update(Object sender, cActionUpdateEventArgs e);

        protected void RaiseCommandEvent(iCommand command)
        {
            // Copying and testing the handler avoids calling a null delegate when nobody is
            // subscribed.
            if (null != CommandEvent)
                CommandEvent(this, new cCommandEventArgs(command));
        }

        protected void RaiseEnabledEvent()
        {
            if (null != EnabledEvent)
            {
                EnabledEvent(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Pushes only Visible and Enabled to the created items; Text, Image and ToolTip changes
        /// made after an item exists are not copied to it.
        /// </summary>
        internal void UpdateUIElements()
        {
            // Update the text/image/enable/visible items.
            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> pairMenu in MenuItems)
            {
                pairMenu.Second.Visible = m_bVisible;
                pairMenu.Second.Enabled = m_bEnabled;
            }
            foreach (Pair<ToolStrip, ToolStripButton> pairTool in ToolStripButtons)
            {
                pairTool.Second.Visible = m_bVisible;
                pairTool.Second.Enabled = m_bEnabled;
            }
            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> pairCtx in ContextMenus)
            {
                pairCtx.Second.Visible = m_bVisible;
                pairCtx.Second.Enabled = m_bEnabled;
            }
        }

        /// <summary>
        /// The three lists must exist before any AddTo or UpdateUIElements call, so this runs first
        /// in every constructor. Enabled and Visible are set through the fields, so no event fires
        /// during construction.
        /// </summary>
        private void Initialise(String sText, Image pImage, Color transparentColour, String sToolTip, Keys Shortcut)
        {
            MenuItems = new List<Pair<ToolStripMenuItem, ToolStripMenuItem>>();
            ContextMenus = new List<Pair<ContextMenuStrip,ToolStripMenuItem>>();
            ToolStripButtons = new List<Pair<ToolStrip, ToolStripButton>>();
            Text = sText;
            Image = pImage;
            TransparentColour = transparentColour;
            ToolTip = sToolTip;
            ShortcutKey = Shortcut;
            m_bEnabled = true;
            m_bVisible = true;
        }
        #endregion // Controller Methods

        #region Member Data
        /// <summary>
        /// String to use for any UI components
        /// </summary>
        private String m_sText;

        /// <summary>
        /// Associated image
        /// </summary>
        private Image m_Image;

        /// <summary>
        /// Transparent colour for image to be made.
        /// </summary>
        Color m_TransColour;

        /// <summary>
        /// Tooltip to use for any UI components
        /// </summary>
        private String m_sToolTip;

        /// <summary>
        /// Any shortcut key associated
        /// </summary>
        private Keys m_Keys;

        /// <summary>
        /// Whether or not this Action is active, i.e. enabled
        /// </summary>
        private bool m_bEnabled;

        /// <summary>
        /// Whether of not this action has associated UI items,
        /// i.e. it is visible.
        /// </summary>
        private bool m_bVisible;

        /// <summary>
        /// Array of ToolStripMenuItems associated with this Action
        /// </summary>
        private List<Pair<ToolStripMenuItem, ToolStripMenuItem>> m_MenuItems;

        /// <summary>
        /// Context menu hook-up
        /// </summary>
        private List<Pair<ContextMenuStrip, ToolStripMenuItem>> m_ContextMenus;

        /// <summary>
        /// Array of ToolStripButtons associated with this Action
        /// </summary>
        private List<Pair<ToolStrip, ToolStripButton>> m_ToolStripButtons;
        #endregion // Member Data
    }

    

    /// <summary>
    /// Base class for Actions that result in a command firing.  The command is created at 
    /// the time the action is executed, not when then class is defined.
    /// </summary>
    public abstract class uiCommandAction : uiAction
    {
        #region Constructor(s)
        public uiCommandAction(String sText, Image pImage, Color transparentColour)
            : base(sText, pImage, transparentColour)
        {
        }

        public uiCommandAction(String sText, Image pImage, Color transparentColour, String sToolTip)
            : base(sText, pImage, transparentColour, sToolTip)
        {
        }

        public uiCommandAction(String sText, Image pImage, Color transparentColour, String sToolTip, Keys keys)
            : base(sText, pImage, transparentColour, sToolTip, keys)
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Execute this generic action resulting in a command event being sent. 
        /// This command will then be processed by a CommandManager.
        /// </summary>
        public abstract void Execute();
        public event EventHandler<System.EventArgs> ExecutedEvent;

        /// <summary>
        /// Adds this action to a ToolStrip.
        /// </summary>
        public override void AddTo(ToolStrip ctrl)
        {
            // One button per ToolStrip: a second AddTo on the same strip throws instead of adding
            // a duplicate.
            foreach (Pair<ToolStrip, ToolStripButton> p in ToolStripButtons)
            {
                if (p.First == ctrl)
                    throw (new exActionException("This action has already been added to this menu."));
            }
            
            // The click handler is bound here, so every created item runs Execute and then
            // ExecutedEvent.
            ToolStripButton ctlNewItem = new System.Windows.Forms.ToolStripButton(Text, Image, CommandActionEventHandler);
            ctlNewItem.ImageTransparentColor = TransparentColour;
            // The pair is recorded before insertion so RemoveFrom and UpdateUIElements can find
            // this button by its owning strip.
            ToolStripButtons.Add(new Pair<ToolStrip, ToolStripButton>(ctrl, ctlNewItem));
            ctrl.Items.Add(ctlNewItem);
        }

        /// <summary>
        /// One item per parent menu; adding twice to the same menu throws.
        /// </summary>
        public override void AddTo(ToolStripMenuItem ctrl)
        {
            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> p in MenuItems)
            {
                if (p.First == ctrl)
                    throw (new exActionException("This action has already been added to this menu."));
            }

            ToolStripMenuItem ctlNewItem = new System.Windows.Forms.ToolStripMenuItem(Text, Image, CommandActionEventHandler, ShortcutKey);
            ctlNewItem.ImageTransparentColor = TransparentColour;
            MenuItems.Add(new Pair<ToolStripMenuItem, ToolStripMenuItem>(ctrl, ctlNewItem));
            ctrl.DropDownItems.Add(ctlNewItem);
        }

        /// <summary>
        /// One item per context menu; adding twice to the same menu throws.
        /// </summary>
        public override void AddTo(System.Windows.Forms.ContextMenuStrip ctrl)
        {
            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> p in ContextMenus)
            {
                if (p.First == ctrl)
                    throw (new exActionException("This action has already been added to this menu."));
            }

            ToolStripMenuItem ctlNewItem = new System.Windows.Forms.ToolStripMenuItem(Text, Image, CommandActionEventHandler, ShortcutKey);
            ctlNewItem.ImageTransparentColor = TransparentColour;
            ContextMenus.Add(new Pair<ContextMenuStrip, ToolStripMenuItem>(ctrl, ctlNewItem));
            ctrl.Items.Add(ctlNewItem);
        }

        /// <summary>
        /// Removes this action from a ToolBar or relevant UI control.
        /// </summary>
        public override void RemoveFrom(ToolStrip ctrl)
        {
            // Throws only when no toolbar at all holds this action; a strip that merely lacks it
            // passes silently with nothing removed.
            if (ToolStripButtons.Count == 0)
                throw (new exActionException("This action has not been added to any ToolStrip control"));

            // Iterates over a copy because matching pairs are removed from the list inside the
            // loop.
            foreach (Pair<ToolStrip, ToolStripButton> pair in ToolStripButtons.ToArray())
            {
                if (pair.First == ctrl)
                {
                    ctrl.Items.Remove(pair.Second);
                    ToolStripButtons.Remove(pair);
                }
            }
        }

        public override void RemoveFrom(ToolStripMenuItem ctrl)
        {
            if (MenuItems.Count == 0)
                throw (new exActionException("This action has not been added to any Menu control"));

            // Copy of the list for the same reason as the ToolStrip overload: entries are removed
            // while looping.
            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> pair in MenuItems.ToArray())
            {
                if (pair.First == ctrl)
                {
                    ctrl.DropDownItems.Remove(pair.Second);
                    MenuItems.Remove(pair);
                }
            }
        }

        public override void RemoveFrom(System.Windows.Forms.ContextMenuStrip pCtrl)
        {
            // An unknown menu is ignored; the tracked item is removed so the action can be added
            // to the menu again.
            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> pair in ContextMenus.ToArray())
            {
                if (pair.First == pCtrl)
                {
                    pCtrl.Items.Remove(pair.Second);
                    ContextMenus.Remove(pair);
                }
            }
        }

        /// <summary>
        /// Generic action updater.  Action implementations more complex and requiring scene/selection
        /// awareness will override this method.
        /// </summary>
        public override void Update(Object sender, cActionUpdateEventArgs pEventArgs)
        {
        }

        /// <summary>
        /// Execute runs first, so ExecutedEvent listeners see its effects; if Execute throws, the
        /// event is not raised.
        /// </summary>
        private void CommandActionEventHandler(object pMenuItem, System.EventArgs eArgs)
        {
            Execute();

            // Raise our public event
            if (ExecutedEvent != null)
            {
                ExecutedEvent(this, new System.EventArgs());
            }
        }

        #endregion // Controller Methods
    }
} // LORVIVIO.Base.Forms.Actions namespace
