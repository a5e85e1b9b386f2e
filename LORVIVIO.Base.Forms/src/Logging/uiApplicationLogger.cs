using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Application log (static Log object) display control
    /// </summary>
    [Browsable(true)]
    [DesignerCategory("")]
    [Description("Application log (static Log object) display control")]
    public class uiApplicationLogger : uiGenericLogger
    {
        #region Constructors
        /// <summary>
        /// Constructor (default)
        /// </summary>
        public uiApplicationLogger()
        {
            // The static Log keeps a reference to this control through these handlers until
            // Dispose unsubscribes them.
            Log.LogMessage += new EventHandler<LogMessageEventArgs>(LogMessage);
            Log.LogError += new EventHandler<LogMessageEventArgs>(LogError);
            Log.LogWarning += new EventHandler<LogMessageEventArgs>(LogWarning);
        }
        #endregion // Constructors

        #region Overrides
        /// <summary>
        /// Detaches the static Log handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.LogMessage -= new EventHandler<LogMessageEventArgs>(LogMessage);
                Log.LogError -= new EventHandler<LogMessageEventArgs>(LogError);
                Log.LogWarning -= new EventHandler<LogMessageEventArgs>(LogWarning);
            }
            base.Dispose(disposing);
        }
        #endregion // Overrides
    }
}
