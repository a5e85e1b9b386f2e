using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

namespace LORVIVIO.Base.Command
{
    /// <summary>
    /// Undo button/split-button for easy undo event display.
    /// </summary>
    public sealed class btnUndoCommand : ToolStripSplitButton
    {
        #region Properties
        /// <summary>
        /// Attached command manager.
        /// </summary>
        public cCommandManager CommandManager
        {
            get { return m_CommandManager; }
        }

        /// <summary>
        /// Show N items.
        /// </summary>
        public int ShowItems
        {
            get { return m_nShowItems; }
            set { m_nShowItems = value; }
        }
        #endregion // Properties
        
        #region Private Data Members
        private cCommandManager m_CommandManager;
        private int m_nShowItems;
        #endregion // Private Data Members

        #region Static Member Data
        /// <summary>
        /// When ShowItems is not set, the drop-down lists 8 entries.
        /// </summary>
        private readonly int DEFAULT_SHOWITEMS = 8;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor with command manager.
        /// </summary>
        /// <param name="manager"></param>
        public btnUndoCommand(cCommandManager manager)
            : base()
        {
            this.Text = "Undo";
            // Only this constructor sets the transparent colour and the display style; the other
            // constructors keep the base defaults.
            this.Image = Forms.Resources.UNDO;
            this.ImageTransparentColor = Color.FromArgb(192, 192, 192);
            this.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            Initialise(manager);
        }

                /// <summary>
        /// Constructor with command manager and text.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="text"></param>
        public btnUndoCommand(cCommandManager manager, string text)
            : base()
        {
            this.Text = text;
            this.Image = Forms.Resources.UNDO;
            Initialise(manager);
        }

        /// <summary>
        /// Constructor with command manager and image.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="image"></param>
        public btnUndoCommand(cCommandManager manager, Image image)
            : base(image)
        {
            this.Text = "Undo";            
            Initialise(manager);
        }

        /// <summary>
        /// Constructor with command manager, text and image.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="text"></param>
        /// <param name="image"></param>
        public btnUndoCommand(cCommandManager manager, string text, Image image)
            : base(text, image)
        {
            Initialise(manager);
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Attach the command manager and hook up event handlers.
        /// </summary>
        /// <param name="manager"></param>
        private void Initialise(cCommandManager manager)
        {
            this.ShowItems = DEFAULT_SHOWITEMS;

            // The manager must be assigned before the next line reads CommandManager. A null
            // manager throws here.
            this.m_CommandManager = manager;
            // At creation the enabled state depends on DoneStack.Count, while later updates use
            // CanUndo.
            this.Enabled = (CommandManager.DoneStack.Count > 0 ? true : false);
            // Both done and undone events go to the same handler, so the enabled state and the
            // tooltip follow every change to the done stack.
            this.CommandManager.CommandDoneEvent +=
                new EventHandler<cCommandEventArgs>(OnCommandProcessed);
            this.CommandManager.CommandUndoneEvent +=
                new EventHandler<cCommandEventArgs>(OnCommandProcessed);
            this.ButtonClick += new EventHandler(OnButtonClick);
            this.DropDownOpening += new EventHandler(OnDropDownOpening); 
        }
        #endregion // Private Methods

        #region Event Handlers
        /// <summary>
        /// Event handler for command done/undone/process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCommandProcessed(object sender, cCommandEventArgs e)
        {
            this.Enabled = (CommandManager.CanUndo() ? true : false);
            if (CommandManager.CanUndo())
            {
                // Peek gives the top of the done stack, which is the command the next Undo
                // reverses.
                iCommand toUndo = CommandManager.DoneStack.Peek();
                this.ToolTipText = String.Format("Undo {0}", toUndo.Name);
            }
            else
            {
                this.ToolTipText = "Undo (nothing to undo)";
            }
        }

        /// <summary>
        /// Undo on button click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonClick(Object sender, EventArgs e)
        {
            if (!CommandManager.CanUndo())
            {
                // The button should be disabled whenever CanUndo is false, so reaching this point
                // means the enabled state has fallen out of step with the manager.
                throw new NotSupportedException("Internal error: cannot undo as done stack is empty.");
            }
            CommandManager.Undo();
        }

        /// <summary>
        /// On Dropdown Opening.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDropDownOpening(Object sender, EventArgs e)
        {
            // The list is rebuilt from scratch each time the drop-down opens, so it always shows
            // the current done stack.
            this.DropDownItems.Clear();

            IEnumerator enumerator = 
                this.CommandManager.DoneStack.GetEnumerator();
            int count = 0;
            // This walks the done stack from the top, so the newest command comes first, and it
            // stops after ShowItems entries. The entries have no click handler.
            while (enumerator.MoveNext())
            {
                if (count >= this.ShowItems) return;
                
                iCommand command = enumerator.Current as iCommand;
                this.DropDownItems.Add(command.Name);
                ++count;
            }
        }
        #endregion // Event Handlers
    }

} // End of namespace
