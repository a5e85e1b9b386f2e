using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LORVIVIO.Base.Actions;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Base.Actions
{

    #region uiAction
    /// <summary>
    /// Base Action/Command UI class.
    /// </summary>
    public abstract class uiAction
    {

        #region Events
        /// <summary>
        /// View request events
        /// </summary>
        internal event EventHandler<cCommandEventArgs> CommandEvent;

        /// <summary>
        /// Action enable/disable event
        /// </summary>
        public event EventHandler<EventArgs> EnabledEvent;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Display text. It is copied into each control only when AddTo creates it, so a later
        /// change does not reach controls that were already added.
        /// </summary>
        public String Text
        {
            get { return (m_sText); }
            set { m_sText = value; }
        }

        /// <summary>
        /// Image shown on created controls. Like Text, it is read only at AddTo time.
        /// </summary>
        public Image Image
        {
            get { return (m_Image); }
            set { m_Image = value; }
        }

        /// <summary>
        /// Colour that is considered transparent in image.
        /// </summary>
        public Color TransparentColour
        {
            // Applied to each created control's ImageTransparentColor when AddTo builds it.
            get { return (m_TransColour); }
            set { m_TransColour = value; }
        }

        /// <summary>
        /// User help tooltip text.
        /// </summary>
        public String ToolTip
        {
            get { return (m_sToolTip); }
            set { m_sToolTip = value; }
        }

        /// <summary>
        /// .NET Winforms Keys value.
        /// </summary>
        public Keys ShortcutKey
        {
            // Passed to menu items only; toolbar buttons are created without a shortcut.
            get { return (m_Keys); }
            set { m_Keys = value; }
        }

        /// <summary>
        /// The setter pushes the new state to every tracked control and then raises EnabledEvent.
        /// It does this even when the value is unchanged.
        /// </summary>
        public bool Enabled
        {
            get { return (m_bEnabled); }
            set 
            {
                m_bEnabled = value;
                UpdateUIElements();
                RaiseEnabledEvent();
            }
        }

        /// <summary>
        /// Unlike Enabled, changing visibility updates the tracked controls but raises no event.
        /// </summary>
        public bool Visible
        {
            get { return (m_bVisible); }
            set
            {
                m_bVisible = value;
                UpdateUIElements();
            }
        }

        /// <summary>
        /// You should only ever add UI menus, etc via the Add methods.
        /// </summary>
        public List<Pair<ToolStripMenuItem, ToolStripMenuItem>> MenuItems { get; private set; }

        /// <summary>
        /// You should only ever add UI menus, etc via the Add methods.
        /// </summary>
        public List<Pair<ContextMenuStrip, ToolStripMenuItem>> ContextMenus { get; private set; }

        /// <summary>
        /// You should only ever add UI menus, etc via the Add methods.
        /// </summary>
        public List<Pair<ToolStrip, ToolStripButton>> ToolStripButtons { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// No tooltip is set (empty string) and no shortcut key (Keys.None).
        /// </summary>
        public uiAction(String sText, Image pImage, Color transparentColour)
        {
            Initialise(sText, pImage, transparentColour, String.Empty, Keys.None);
        }

        /// <summary>
        /// No shortcut key is set (Keys.None).
        /// </summary>
        public uiAction(String sText, Image pImage, Color transparentColour, String sToolTip)
        {
            Initialise(sText, pImage, transparentColour, sToolTip, Keys.None);
        }

        public uiAction(String sText, Image pImage, Color transparentColour, String sToolTip, Keys Shortcut)
        {
            Initialise(sText, pImage, transparentColour, sToolTip, Shortcut);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Add action to ToolStrip control.
        /// </summary>
        public abstract void AddTo(ToolStrip ctrl);
        
        /// <summary>
        /// Add action to ToolStripMenuItem control.
        /// </summary>
        public abstract void AddTo(ToolStripMenuItem ctrl);

        /// <summary>
        /// Add action to ContextMenuStrip control.
        /// </summary>
        public abstract void AddTo(ContextMenuStrip ctrl);

        /// <summary>
        /// Removal counterparts of AddTo. Each derived class decides what happens for a control the
        /// action was never added to.
        /// </summary>
        public abstract void RemoveFrom(ToolStrip ctrl);
        public abstract void RemoveFrom(ToolStripMenuItem ctrl);
        public abstract void RemoveFrom(ContextMenuStrip ctrl);

        /// <summary>
        /// Generic update; can be used to drive update & enabling of controls.
        /// </summary>
        public abstract void Update(Object sender, cActionUpdateEventArgs e);
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Issue a command event.
        /// </summary>
        protected void RaiseCommandEvent(iCommand command)
        {
            // With no subscribers the command is dropped and nothing is raised.
            if (null != CommandEvent)
                CommandEvent(this, new cCommandEventArgs(command));
        }

        /// <summary>
        /// Issue an enabled changed event.
        /// </summary>
        protected void RaiseEnabledEvent()
        {
            // A fresh EventArgs is sent on every raise, with no payload describing the new state.
            if (null != EnabledEvent)
                EnabledEvent(this, new EventArgs());
        }
        #endregion // Protected Methods
        
        #region Internal Methods
        /// <summary>
        /// Update UI elements with appropriate Visible and Enabled properties.
        /// </summary>
        internal void UpdateUIElements()
        {
            // Only controls recorded in the three lists are updated. In each pair, First is the
            // host control and Second is the item this action created.
            foreach (Pair<ToolStripMenuItem, ToolStripMenuItem> pair in MenuItems)
            {
                pair.Second.Visible = m_bVisible;
                pair.Second.Enabled = m_bEnabled;
            }
            foreach (Pair<ToolStrip, ToolStripButton> pair in ToolStripButtons)
            {
                pair.Second.Visible = m_bVisible;
                pair.Second.Enabled = m_bEnabled;
            }
            foreach (Pair<ContextMenuStrip, ToolStripMenuItem> pair in ContextMenus)
            {
                pair.Second.Visible = m_bVisible;
                pair.Second.Enabled = m_bEnabled;
            }
        }
        #endregion // Internal Methods

        #region Private Methods
        /// <summary>
        /// Generic initialisation method for constructors.
        /// </summary>
        private void Initialise(String sText, Image pImage, Color transparentColour, String sToolTip, Keys Shortcut)
        {
            // The lists are created before anything else, so UpdateUIElements never meets a null
            // list.
            this.MenuItems = new List<Pair<ToolStripMenuItem, ToolStripMenuItem>>();
            this.ContextMenus = new List<Pair<ContextMenuStrip, ToolStripMenuItem>>();
            this.ToolStripButtons = new List<Pair<ToolStrip, ToolStripButton>>();
            
            this.Text = sText;
            this.Image = pImage;
            this.TransparentColour = transparentColour;
            this.ToolTip = sToolTip;
            this.ShortcutKey = Shortcut;
            // The fields are written directly rather than through the properties, so construction
            // raises no EnabledEvent and touches no controls.
            this.m_bEnabled = true;
            this.m_bVisible = true;
        }
        #endregion // Private Methods

        #region Fields
        private String m_sText;

        private Image m_Image;

        private Color m_TransColour;

        private String m_sToolTip;

        private Keys m_Keys;

        /// <summary>
        /// Is the action enabled?
        /// </summary>
        private bool m_bEnabled;

        /// <summary>
        /// Is the action visible?
        /// </summary>
        private bool m_bVisible;
        #endregion // Fields
    }
    #endregion  // uiAction
} // LORVIVIO.Base.Actions
