/*
 * Turns an abstract command action into concrete WinForms items. Each AddTo builds a new button or
 * menu item wired to one private click handler and records the (host control, item) pair in the
 * base class lists. The base class uses those pairs to push Enabled and Visible changes to every
 * copy, and RemoveFrom searches them to take an item out. A click on any copy runs the subclass's
 * Execute and then raises ExecutedEvent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Base.Actions
{

    #region uiCommandAction
    public abstract class uiCommandAction : uiAction
    {
        #region Events
        /// <summary>
        /// Raised after each click-driven Execute returns, with this action as sender.
        /// </summary>
        public event EventHandler<EventArgs> ExecutedEvent;

        /// <summary>
        /// Pull Action handler.
        /// </summary>
        private void CommandActionEventHandler(Object sender, EventArgs e)
        {
            // Execute runs before the event is raised, so an exception from Execute skips
            // ExecutedEvent and propagates out of the click handler.
            Execute();
            if (null != ExecutedEvent)
                ExecutedEvent(this, new EventArgs());
        }
        #endregion // Events

        #region Constructor(s)
        public uiCommandAction(String sText, Image pImage, System.Drawing.Color transparentColour)
            : base(sText, pImage, transparentColour)
        {
        }

        public uiCommandAction(String sText, Image pImage, System.Drawing.Color transparentColour, String sToolTip)
            : base(sText, pImage, transparentColour, sToolTip)
        {
        }

        public uiCommandAction(String sText, Image pImage, System.Drawing.Color transparentColour, String sToolTip, Keys keys)
            : base(sText, pImage, transparentColour, sToolTip, keys)
        {
        }
        #endregion // Constructor(s)

        #region Public Methods
        public override void AddTo(ToolStrip ctrl)
        {
            // Hosts are compared by reference; a ToolStrip already paired throws before any button
            // is created, so a failed add leaves both lists and the strip unchanged.
            foreach (Pair<ToolStrip, ToolStripButton> pair in ToolStripButtons)
                if (pair.First == ctrl)
                    throw new exActionException("This action has already been added to this menu.");

            // Unlike the two menu item overloads, the button gets no shortcut key; its clicks
            // route to CommandActionEventHandler.
            ToolStripButton button = new ToolStripButton(Text, Image, CommandActionEventHandler);
            button.ImageTransparentColor = TransparentColour;
            // The pair is recorded before the button joins the strip, so later Enabled or Visible
            // changes on the action reach this button.
            this.ToolStripButtons.Add(new Pair<ToolStrip, ToolStripButton>(ctrl, button));
            ctrl.Items.Add(button);
        }

        public override void AddTo(ToolStripMenuItem ctrl)
        {
            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> pair in MenuItems)
                if (pair.First == ctrl)
                    throw new exActionException("This action has already been added to this menu.");

            // The ShortcutKey becomes the item's ShortcutKeys, and its clicks go to the same
            // handler as the toolbar button.
            ToolStripMenuItem item = new ToolStripMenuItem(Text, Image, CommandActionEventHandler, ShortcutKey);
            item.ImageTransparentColor = TransparentColour;
            this.MenuItems.Add(new Pair<ToolStripMenuItem, ToolStripMenuItem>(ctrl, item));
            ctrl.DropDownItems.Add(item);
        }

        /// <summary>
        /// This item is recorded in ContextMenus so Enabled and Visible changes reach it. Each
        /// context menu may hold this action only once; a second add throws.
        /// </summary>
        public override void AddTo(ContextMenuStrip ctrl)
        {
            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> pair in ContextMenus)
                if (pair.First == ctrl)
                    throw new exActionException("This action has already been added to this menu.");

            ToolStripMenuItem item = new ToolStripMenuItem(Text, Image, CommandActionEventHandler, ShortcutKey);
            item.ImageTransparentColor = TransparentColour;
            this.ContextMenus.Add(new Pair<ContextMenuStrip, ToolStripMenuItem>(ctrl, item));
            ctrl.Items.Add(item);
        }

        public override void RemoveFrom(ToolStrip ctrl)
        {
            // Throws only when no ToolStrip holds this action at all; a ctrl missing from a
            // non-empty list is silently ignored.
            if (0 == ToolStripButtons.Count)
                throw new exActionException("This action has not been added to any ToolStrip control");
            foreach (Pair<ToolStrip, ToolStripButton> pair in ToolStripButtons)
            {
                if (pair.First == ctrl)
                {
                    ctrl.Items.Remove(pair.Second);
                    ToolStripButtons.Remove(pair);
                    // Leaving the loop right after List.Remove is required, because continuing to
                    // enumerate a list changed mid-loop makes the enumerator throw
                    // InvalidOperationException.
                    break;
                }
            }
        }

        public override void RemoveFrom(ToolStripMenuItem ctrl)
        {
            // Same rule as the ToolStrip overload: an empty list throws, while an unmatched ctrl
            // is ignored.
            if (0 == MenuItems.Count)
                throw new exActionException("This action has not been added to any Menu control");
            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> item in MenuItems)
            {
                if (item.First == ctrl)
                {
                    ctrl.DropDownItems.Remove(item.Second);
                    MenuItems.Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the tracked item from the context menu; an unknown menu is ignored.
        /// </summary>
        public override void RemoveFrom(ContextMenuStrip ctrl)
        {
            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> pair in ContextMenus)
            {
                if (pair.First == ctrl)
                {
                    ctrl.Items.Remove(pair.Second);
                    ContextMenus.Remove(pair);
                    break;
                }
            }
        }

        /// <summary>
        /// Command actions ignore update notifications; an override stays virtual, so a subclass
        /// can override this again.
        /// </summary>
        public override void Update(object sender, cActionUpdateEventArgs e)
        {
        }

        /// <summary>
        /// Execute the action.
        /// </summary>
        public abstract void Execute();
        #endregion // Public Methods
    }
    #endregion  // uiCommandAction
} // LORVIVIO.Base.Actions
