using System;
using System.Windows.Forms;

namespace LORVIVIO.Base.Forms.Logging
{
    /// <summary>
    /// Window that lists messages in a details list view (<see cref="lvMessages"/>), filling the
    /// window; subclasses add the columns and rows.
    /// </summary>
    public class MessageListBox : Form
    {
        #region Controls
        /// <summary>
        /// The message list.
        /// </summary>
        protected ListView lvMessages;
        #endregion // Controls

        #region Constructor(s)
        public MessageListBox()
        {
            this.lvMessages = new ListView();
            this.lvMessages.View = View.Details;
            this.lvMessages.FullRowSelect = true;
            this.lvMessages.Dock = DockStyle.Fill;
            this.Controls.Add(this.lvMessages);
            this.Text = "Messages";
        }
        #endregion // Constructor(s)
    } // MessageListBox

    /// <summary>
    /// Message list window that closes itself when the countdown of its Close button
    /// (<see cref="btnClose"/>) runs out.
    /// </summary>
    public class MessageListBoxTimeout : MessageListBox
    {
        #region Controls
        /// <summary>
        /// Close button with the countdown.
        /// </summary>
        protected TimeoutButton btnClose;
        #endregion // Controls

        #region Constructor(s)
        public MessageListBoxTimeout()
        {
            this.btnClose = new TimeoutButton();
            this.btnClose.Dock = DockStyle.Bottom;
            this.Controls.Add(this.btnClose);
        }
        #endregion // Constructor(s)
    } // MessageListBoxTimeout

    /// <summary>
    /// Close button that closes its form when clicked or when its countdown, started with
    /// <see cref="Start"/>, reaches zero; <see cref="Freeze"/> stops the countdown.
    /// </summary>
    public class TimeoutButton : Button
    {
        #region Constants
        private const String CloseText = "Close";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Seconds the countdown starts from.
        /// </summary>
        public int TimeoutSeconds { get; set; }

        /// <summary>
        /// Seconds left before the form closes; 0 when no countdown runs.
        /// </summary>
        public int SecondsLeft { get; private set; }
        #endregion // Properties

        #region Member Data
        private readonly Timer m_timer;
        #endregion // Member Data

        #region Constructor(s)
        public TimeoutButton()
        {
            this.TimeoutSeconds = 10;
            this.Text = CloseText;
            this.m_timer = new Timer() { Interval = 1000 };
            this.m_timer.Tick += OnTick;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Starts the countdown.
        /// </summary>
        public void Start()
        {
            this.SecondsLeft = this.TimeoutSeconds;
            this.Text = String.Format("{0} ({1})", CloseText, this.SecondsLeft);
            this.m_timer.Start();
        }

        /// <summary>
        /// Stops the countdown; the form stays open until the button is clicked.
        /// </summary>
        public void Freeze()
        {
            this.m_timer.Stop();
            this.SecondsLeft = 0;
            this.Text = CloseText;
        }
        #endregion // Controller Methods

        #region Overrides
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            this.m_timer.Stop();
            this.FindForm()?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.m_timer.Dispose();
            base.Dispose(disposing);
        }
        #endregion // Overrides

        #region Private Methods
        private void OnTick(object sender, EventArgs e)
        {
            this.SecondsLeft--;
            this.Text = String.Format("{0} ({1})", CloseText, this.SecondsLeft);
            if (this.SecondsLeft > 0)
                return;
            this.m_timer.Stop();
            this.FindForm()?.Close();
        }
        #endregion // Private Methods
    } // TimeoutButton
} // LORVIVIO.Base.Forms.Logging namespace
