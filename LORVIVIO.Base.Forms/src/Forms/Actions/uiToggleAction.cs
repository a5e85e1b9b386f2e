using System;
using System.Windows.Forms;
using System.Drawing;
using LORVIVIO.Base.Actions;

namespace LORVIVIO.Base.Forms.Actions
{
    /// <summary>
    /// Action whose toggled state is reflected as the checked state of the
    /// tool strip buttons and menu items it has been added to.
    /// </summary>
    public abstract class uiToggleAction : uiAction
    {
        #region Properties and Associated Member Data
        /// <summary>
        /// Get toggle action type.
        /// </summary>
        public etToggleActionType Type
        {
            get { return this.m_eType; }
            // Only code inside this assembly can set the type.
            internal set { this.m_eType = value; }
        }

        /// <summary>
        /// Get/Set whether this toggle action is toggled with the UI
        /// elements that it is linked to.
        /// </summary>
        public bool Toggled
        {
            get { return m_bToggled; }
            set
            {
                // Setting the property refreshes the linked elements and also raises ToggledEvent.
                // This happens even when the value has not changed.
                m_bToggled = value;
                UpdateUIElements();
                RaiseToggledEvent();
            }
        }

        private etToggleActionType m_eType;
        private bool m_bToggled;


        #region Events
        /// <summary>
        /// Delegate for an uiToggleAction event.
        /// </summary>
        public event EventHandler<System.EventArgs> ToggledEvent;
        #endregion // Events
        #endregion // Properties and Associated Member Data

        #region Event Handlers
        /// <summary>
        /// Mouse down event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void MouseDown(Object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Mouse up event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void MouseUp(Object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Mouse move event handler (captured).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void MouseMove(Object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Mouse wheel event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void MouseWheel(Object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Key down event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void KeyDown(Object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Key up event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void KeyUp(Object sender, KeyEventArgs e)
        {
        }
        #endregion // Event Handlers

        #region Constructor(s)
        /// <summary>
        /// Constructor with text, image and transparent colour.
        /// </summary>
        /// <param name="sText"></param>
        /// <param name="pImage"></param>
        /// <param name="transparentColour"></param>
        public uiToggleAction(String sText, Image pImage, Color transparentColour)
            : base(sText, pImage, transparentColour)
        {
            // Every constructor ends here, so each action starts untoggled.
            Initialise();
        }

        /// <summary>
        /// Constructor with text, image, transparent colour and tooltip.
        /// </summary>
        /// <param name="sText"></param>
        /// <param name="pImage"></param>
        /// <param name="transparentColour"></param>
        /// <param name="sToolTip"></param>
        public uiToggleAction(String sText, Image pImage, Color transparentColour, String sToolTip)
            : base(sText, pImage, transparentColour, sToolTip)
        {
            Initialise();
        }

        /// <summary>
        /// Constructor with text, image, transparent colour, tooltip and shortcut keys.
        /// </summary>
        /// <param name="sText"></param>
        /// <param name="pImage"></param>
        /// <param name="transparentColour"></param>
        /// <param name="sToolTip"></param>
        /// <param name="keys"></param>
        public uiToggleAction(String sText, Image pImage, Color transparentColour, String sToolTip, Keys keys)
            : base(sText, pImage, transparentColour, sToolTip, keys)
        {
            Initialise();
        }
        #endregion // Constructor(s)

        #region uiAction Overrides
        /// <summary>
        /// Add this action to specified ToolStrip.
        /// </summary>
        /// <param name="ctrl">ToolStrip that this action should be placed upon.</param>
        public override void AddTo(ToolStrip ctrl)
        {
            #region Sanity Checks
            // An action may be placed on a given ToolStrip only once, because RemoveFrom matches
            // entries by their ToolStrip.
            foreach (LORVIVIO.Base.Collections.Pair<ToolStrip, ToolStripButton> pair in this.ToolStripButtons)
            {
                if (pair.First == ctrl)
                    throw new exActionException("This action has already been added to this menu.");
            }
            #endregion // Sanity Checks
            
            // Add item to user specified ToolStrip.
            ToolStripButton item = new ToolStripButton(
                    this.Text, this.Image, new EventHandler(ToggleActionEventHandler));
            item.ImageTransparentColor = this.TransparentColour;
                
            // The pair has to be recorded so that RemoveFrom and RaiseToggledEvent can reach the
            // created button later.
            ToolStripButtons.Add(new 
                LORVIVIO.Base.Collections.Pair<ToolStrip, ToolStripButton>(ctrl, item));
            ctrl.Items.Add(item);

            // Update initial state of the menu item.
            this.UpdateUIElements();
        }

        /// <summary>
        /// Add this action to specified ToolStripMenuItem.
        /// </summary>
        /// <param name="ctrl">ToolStripMenuItem that this action should be placed upon.</param>
        public override void AddTo(ToolStripMenuItem ctrl)
        {
            #region Sanity Checks
            foreach (LORVIVIO.Base.Collections.Pair<ToolStripMenuItem, ToolStripMenuItem> pair in this.MenuItems)
            {
                if (pair.First == ctrl)
                    throw new exActionException("This action has already been added to this menu.");
            }
            #endregion // Sanity Checks
        
            // Add item to user specified menu.
            ToolStripMenuItem item = new ToolStripMenuItem(
                    this.Text, this.Image, new EventHandler(ToggleActionEventHandler), this.ShortcutKey);
            item.ImageTransparentColor = this.TransparentColour;
            
            
            MenuItems.Add(new LORVIVIO.Base.Collections.Pair<ToolStripMenuItem,ToolStripMenuItem>(ctrl, item));
            ctrl.DropDownItems.Add(item);
            
            // Update initial state of the menu item.
            this.UpdateUIElements();
        }

        /// <summary>
        /// Add this action to specified ContextMenuStrip.
        /// </summary>
        /// <param name="ctrl">ContextMenuStrip that this action should be placed upon.</param>
        public override void AddTo(ContextMenuStrip ctrl)
        {
            #region Sanity Checks
            // Context-menu items are tracked in ContextMenus, and RaiseToggledEvent
            // updates their check state from there.
            foreach (LORVIVIO.Base.Collections.Pair<ContextMenuStrip, ToolStripMenuItem> pair in this.ContextMenus)
            {
                if (pair.First == ctrl)
                    throw new exActionException("This action has already been added to this context menu.");
            }
            #endregion // Sanity Checks
            
            // Add item to specified context menu.
            ToolStripMenuItem item = new ToolStripMenuItem(
                    this.Text, this.Image, new EventHandler(ToggleActionEventHandler), this.ShortcutKey);
            item.ImageTransparentColor = this.TransparentColour;
            
            ContextMenus.Add(new LORVIVIO.Base.Collections.Pair<ContextMenuStrip, ToolStripMenuItem>(ctrl, item));
            ctrl.Items.Add(item);

            // Update initial state of the menu item.
            this.UpdateUIElements();
        }

        /// <summary>
        /// Remove this action from the specified tool strip item.
        /// </summary>
        /// <param name="ctrl">ToolStrip item that this action should be removed from.</param>
        public override void RemoveFrom(ToolStrip ctrl)
        {
            #region Sanity Checks
            // This throws only when the list is empty. Removing from a ToolStrip that was never
            // used does nothing.
            if (ToolStripButtons.Count == 0)
                throw new exActionException("This action has not been added to any ToolStrip control");
            #endregion

            foreach (LORVIVIO.Base.Collections.Pair<ToolStrip, ToolStripButton> pair in this.ToolStripButtons)
            {
                if (pair.First == ctrl)
                {
                    ctrl.Items.Remove(pair.Second);
                    // Removing from the list while it is being enumerated is allowed here only
                    // because the loop breaks straight away.
                    ToolStripButtons.Remove(pair);
                    break;
                }
            }

            this.UpdateUIElements();
        }

        /// <summary>
        /// Remove this action from the specified menu item.
        /// </summary>
        /// <param name="ctrl">ToolStripMenuItem that this action should be removed from.</param>
        public override void RemoveFrom(ToolStripMenuItem ctrl)
        {
            #region Sanity Checks
            if (MenuItems.Count == 0)
                throw new exActionException("This action has not been added to any Menu control");
            #endregion

            foreach (LORVIVIO.Base.Collections.Pair<ToolStripMenuItem, ToolStripMenuItem> pair in this.MenuItems)
            {
                if (pair.First == ctrl)
                {
                    ctrl.DropDownItems.Remove(pair.Second);
                    MenuItems.Remove(pair);
                    break;
                }
            }

            this.UpdateUIElements();
        }
        #endregion // uiAction Overrides

        #region uiAction Overrides
        /// <summary>
        /// Update function that is called whenever an action update
        /// command is issued.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void Update(Object sender, cActionUpdateEventArgs e)
        {
        }
        #endregion // uiAction Overrides

        #region Private Event Handlers
        /// <summary>
        /// Event handler for tool item; does the action.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleActionEventHandler(Object sender, EventArgs e)
        {
            // The backing field is set directly so that one click raises ToggledEvent once.
            m_bToggled = !m_bToggled;
            UpdateUIElements();
            RaiseToggledEvent();
        }
        #endregion // Private Event Handlers

        #region Private Methods
        /// <summary>
        /// Initialise (non-constructor) function.
        /// </summary>
        private void Initialise()
        {
            this.m_bToggled = false;
        }
        /// <summary>
        /// Update the checked state of the UI elements and raise the toggled event.
        /// </summary>
        private void RaiseToggledEvent()
        {
            // This walks MenuItems, ContextMenus and ToolStripButtons.
            foreach (LORVIVIO.Base.Collections.Pair<ToolStripMenuItem, ToolStripMenuItem> pair in this.MenuItems)
            {
                pair.Second.Checked = this.Toggled;
            }

            foreach (LORVIVIO.Base.Collections.Pair<ContextMenuStrip, ToolStripMenuItem> pair in this.ContextMenus)
            {
                pair.Second.Checked = this.Toggled;
            }

            foreach (LORVIVIO.Base.Collections.Pair<ToolStrip, ToolStripButton> pair in this.ToolStripButtons)
            {
                pair.Second.Checked = this.Toggled;
            }

            // Reading the event into a local copy before the null check would avoid a race if a
            // handler unsubscribes on another thread.
            if (ToggledEvent != null)
                ToggledEvent(this, new System.EventArgs());
        }
        #endregion // Private Methods
    }
}//end of namespace...
