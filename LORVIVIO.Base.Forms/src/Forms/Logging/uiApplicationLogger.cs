using System;
using System.Windows.Forms;
using System.ComponentModel;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Forms.Logging
{
    /// <summary>
    /// Application Log Listview (singleton LogFactory)
    /// </summary>
    [Description( "Application log (static Log object) display control" )]
    [Browsable( true )]
    [DesignerCategory( "") ]
    public class uiApplicationLogger : uiGenericLogger
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public uiApplicationLogger( )
            : base( )
        {
            // These handlers are attached to the static Log until the control is disposed,
            // so this control keeps receiving every application log message.
            Log.LogMessage += new EventHandler<LogMessageEventArgs>( LogMessage );
            Log.LogError += new EventHandler<LogMessageEventArgs>( LogError );
            Log.LogWarning += new EventHandler<LogMessageEventArgs>( LogWarning );
        }

        /// <summary>
        /// Detaches the static Log handlers
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                Log.LogMessage -= new EventHandler<LogMessageEventArgs>( LogMessage );
                Log.LogError -= new EventHandler<LogMessageEventArgs>( LogError );
                Log.LogWarning -= new EventHandler<LogMessageEventArgs>( LogWarning );
            }
            base.Dispose( disposing );
        }
    }
}
