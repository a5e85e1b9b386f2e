using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

using LORVIVIO.Base.Forms;

namespace LORVIVIO.Base.Command
{
    /// <summary>
    /// Split button redoing commands of a command manager.
    /// </summary>
    public sealed class btnRedoCommand : ToolStripSplitButton
    {
        #region Properties
        /// <summary>
        /// Reference to the command manager
        /// </summary>
        public cCommandManager CommandManager
        {
            get
            {
                return m_CommandManager;
            }
        }

        /// <summary>
        /// Number of items listed in the redo drop-down list.
        /// </summary>
        public int ShowItems
        {
            get
            {
                return m_nShowItems;
            }
            set
            {
                m_nShowItems = value;
            }
        }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// Reference to the command manager
        /// </summary>
        private cCommandManager m_CommandManager;

        /// <summary>
        /// Number of items to show in the list
        /// </summary>
        private int m_nShowItems;

        /// <summary>
        /// Default number of items to show in the list
        /// </summary>
        private readonly int DEFAULT_SHOWITEMS = 8;
        #endregion // Member Data

        #region Constructor(s)
        public btnRedoCommand(cCommandManager manager)
            : base()
        {
            this.Text = "Redo";
            this.Image = LORVIVIO.Base.Forms.Resources.REDO;
            // Only this constructor sets the transparent colour and ImageAndText style; the other
            // overloads keep the base defaults.
            this.ImageTransparentColor = System.Drawing.Color.FromArgb(192, 192, 192);
            this.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            Initialise(manager);
        }

        public btnRedoCommand(cCommandManager manager, String text)
        {
            this.Text = text;
            this.Image = LORVIVIO.Base.Forms.Resources.REDO;
            Initialise(manager);
        }
        
        public btnRedoCommand(cCommandManager manager, System.Drawing.Image image)
            : base(image)
        {
            this.Text = "Redo";
            Initialise(manager);
        }

        public btnRedoCommand(cCommandManager manager, String text, System.Drawing.Image image)
            : base(text, image)
        {
            Initialise(manager);
        }
        #endregion // Constructor(s)

        #region Private Methods
        private void Initialise(cCommandManager manager)
        {
            ShowItems = DEFAULT_SHOWITEMS;

            m_CommandManager = manager;
            // Needs a non-null manager; the initial state comes from the manager before any done
            // or undone event arrives.
            this.Enabled = CommandManager.CanRedo();
            CommandManager.CommandDoneEvent += new EventHandler<cCommandEventArgs>(OnCommandProcessed);
            CommandManager.CommandUndoneEvent += new EventHandler<cCommandEventArgs>(OnCommandProcessed);

            ButtonClick += new EventHandler(OnButtonClick);
            DropDownOpening += new EventHandler(OnDropDownOpening);

        }
        #endregion // Private Methods

        #region Event Callbacks
        /// <summary>
        /// A command has been done or undone; update the button state.
        /// </summary>
        private void OnCommandProcessed(object sender, cCommandEventArgs e)
        {
            // Done and undone events both come here, so the enabled state and the tooltip follow
            // the top of the undone stack.
            this.Enabled = CommandManager.CanRedo();
            if (CommandManager.CanRedo())
            {
                iCommand command = CommandManager.UndoneStack.Peek();
                ToolTipText = String.Format("Redo {0}", command.Name);
            }
            else
            {
                ToolTipText = "Redo (nothing to redo)";
            }
        }

        /// <summary>
        /// Redo the current command.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            // Guards against a click arriving while nothing can be redone; it throws rather than
            // calling Redo.
            if (!CommandManager.CanRedo())
                throw (new NotSupportedException("Internal error: cannot redo as undone stack is empty."));
            CommandManager.Redo();
        }

        /// <summary>
        /// Redo dropdpwn is open; need to populate it.
        /// </summary>
        private void OnDropDownOpening(object sender, EventArgs e)
        {
            // Clear previous list.
            DropDownItems.Clear();

            // Stack enumeration starts from the top, so the most recently undone command is listed
            // first.
            IEnumerator enumerator =
                CommandManager.UndoneStack.GetEnumerator();
            int i = 0;
            while (enumerator.MoveNext())
            {
                // Stops after ShowItems entries; with the default 8 and 12 undone commands, only
                // the 8 most recent are shown.
                if (i >= ShowItems)
                    return;

                iCommand cmd = (enumerator.Current as iCommand);
                // Items are added as text only, with no click handler, so choosing one does not
                // redo anything.
                DropDownItems.Add(cmd.Name);
                ++i;
            }
        }
        #endregion // Event Callbacks
        
    }
}
