/*
 * Wraps a native game view object for managed callers and exposes its settings as properties
 * grouped with System.ComponentModel Category and Description attributes. The constructor
 * allocates a fixed-size native block, has Module1.CreateGameView build the view in it, and then
 * wraps the view's content tree and core view in ContentModel and ConfigCoreView objects that live
 * as long as this wrapper. Most members read or write through the single native pointer m_pView,
 * either by calling the native object's methods directly or through Module1 functions. Dispose
 * shuts down and frees that pointer once, and it does not dispose the two wrapper objects.
 */
#pragma warning disable 1591            // warning CS1591: method comment missing in XML

using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ConfigGameView : IDisposable
    {
        public unsafe ConfigGameView()
        {
            m_pView = null;

            // Raw native storage of a fixed size; CreateGameView receives this block to build the
            // view in, and the finally below frees it with Module1.delete if that call throws.
            configParser.ConfigGameView* pMemory = (configParser.ConfigGameView*)Module1.AllocateMemory(6264ul);
            configParser.ConfigGameView* pView;
            // Stays false only if CreateGameView throws, because it is set on the line right after
            // that call returns.
            bool constructed = false;
            try
            {
                // When the allocation returns null, CreateGameView is skipped and pView is null.
                pView = (pMemory != null) ? Module1.CreateGameView(pMemory) : null;
                constructed = true;
            }
            finally
            {
                // Runs only when CreateGameView threw: the raw block goes back through
                // Module1.delete and the exception keeps propagating, so the constructor never
                // completes with a half-built view.
                if (!constructed)
                {
                    Module1.delete(pMemory);
                }
            }

            m_pView = pView;
            // The model and core view wrappers are created once here, and ReloadContentModel and
            // Content keep handing back this same ContentModel instance.
            m_Model = new ContentModel(m_pView->GetContentTree());
            m_CoreView = new ConfigCoreView(m_pView->GetCoreView());
        }

        #region Functions

        /// <summary>
        /// Force a refresh/reload of the current view.
        /// </summary>
        public unsafe ContentModel ReloadContentModel(  )
        {
            // Passes the native view to Module1.GetGameContentModel and ignores its result; the
            // return value is the wrapper built in the constructor, so earlier references stay
            // valid.
            Module1.GetGameContentModel(m_pView);
            return ( m_Model );
        }

        /// <summary>
        /// Save the current view to disk.
        /// </summary>
        public unsafe bool Save( )
        {
            // Returns exactly what the native Save reports and changes no managed state.
            return ( m_pView->Save( ) );
        }

        #endregion

        #region Properties
        /// <summary>
        /// Read-only; the value is whatever Module1.GetGameViewCount returns for the native view.
        /// </summary>
        [Category("Bugstar"), Description("Project's bugstar ID.")]
        public unsafe UInt32 BugstarId
        {
            get
            {
                return ( Module1.GetGameViewCount( m_pView ) );
            }
        }

        [Category("Bugstar"), Description("Bugstar server port.")]
        public unsafe UInt32 BugstarPort
        {
            get
            {
                return ( m_pView->GetBugstarPort( ) );
            }
        }
        
        /// <summary>
        /// Read-only; the value is the result of Module1.IsGameViewReady for the native view.
        /// </summary>
        [Category("Statistics"), Description("Statistics server enabled flag.")]
        public unsafe bool StatisticsEnabled
        {
            get
            {
                return ( Module1.IsGameViewReady( m_pView ) );
            }
        }

        [Category("Statistics"), Description("Statistics server port.")]
        public unsafe UInt32 StatisticsPort
        {
            get
            {
                return ( m_pView->GetStatisticsPort( ) );
            }
        }

        [Category("Statistics"), Description("Statistics server flag indicating whether we should use HTTPS.")]
        public unsafe bool StatisticsUseHttps
        {
            get
            {
                return ( m_pView->GetStatisticsUseHttps( ) );
            }
        }

        /// <summary>
        /// Write-only: the value goes straight to the native SetUserFlags, and there is no getter
        /// to read it back.
        /// </summary>
        [Category("User"), Description("User's flags.")]
        public unsafe UInt32 UserFlags
        {
            set
            {
                m_pView->SetUserFlags( value );
            }
        }

        /// <summary>
        /// The native pseudo mask is boxed into a ValueType, so callers must unbox it to the
        /// concrete type that GetPseudoMask returns.
        /// </summary>
        [Category("User"), Description("User pseudo mask")]
        public unsafe ValueType UserPseudoMask
        {
            get
            {
                return ( (ValueType)m_pView->GetPseudoMask( ) );
            }
        }

        [Category("Perforce"), Description("Perforce integration support enabled.")]
        public unsafe bool PerforceIntegration
        {
            get
            {
                return ( m_pView->GetUseP4Integration( ) );
            }
            // Asks for one-byte boolean marshalling of the incoming value, as every bool setter in
            // this class does.
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_pView->SetUseP4Integration( value );
            }
        }
        
        [Category("Applications: Xoreax XGE"), Description("XGE enabled.")]
        public unsafe bool UseXoreaxXGE
        {
            get
            {
                return ( m_pView->GetUseXoreaxXGE( ) );
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_pView->SetUseXoreaxXGE( value );
            }
        }

        [Category("Applications: DCC"), Description("get/set current 3dsmax variant")]
        public unsafe UInt32 MaxVariant
        {

            get
            {
                return ( m_pView->GetMaxVariant( ) );
            } 

            set
            {
                m_pView->SetMaxVariant( value );
            }
        }

        [Category("Logging"), Description("Log to stdout.")]
        public unsafe bool LogToStdOut
        {
            get
            {
                return ( m_pView->GetLogToStdOut( ) );
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_pView->SetLogToStdOut( value );
            }
        }
        
        /// <summary>
        /// The int is passed unchanged to the native SetLogLevel, and no range check is done on the
        /// managed side.
        /// </summary>
        [Category("Logging"), Description("Log level.")]
        public unsafe int LogLevel
        {
            get
            {
                return ( m_pView->GetLogLevel() );
            }
            set
            {
                m_pView->SetLogLevel( value );
            }
        }

        [Category("Logging"), Description("Log tracing information.")]
        public unsafe bool LogTrace
        {
            get
            {
                return ( m_pView->GetLogTrace( ) );
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_pView->SetLogTrace( value );
            }
        }

        [Category("Logging"), Description("Mail logging errors.")]
        public unsafe bool LogMailErrors
        {
            get
            {
                return ( m_pView->GetLogMailErrors( ) );
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_pView->SetLogMailErrors( value );
            }
        }

        /// <summary>
        /// Read-only; the native port value is explicitly cast to int before it is returned.
        /// </summary>
        [Category("Logging"), Description("Mail logging email server port.")]
        public unsafe int LogMailServerPort
        {
            get
            {
                return ( (int)( m_pView->GetLogMailServerPort() ) );
            }
        }

        [Category("Project"), Description("Does the project support levels?")]
        public unsafe bool HasLevels
        {
            get
            {
                return ( m_pView->HasLevelsProperty( ) );
            }
        }

        [Category("Project"), Description("Is this project episodic?")]
        public unsafe bool IsEpisodic
        {
            get
            {
                return ( m_pView->IsEpisodicProject( ) );
            }
        }

        /// <summary>
        /// Browsable(false) keeps this property out of the property grid; it returns the model
        /// built in the constructor.
        /// </summary>
        [Category("Content"), Browsable(false)]
        public ContentModel Content
        {
            get
            {
                return ( m_Model );
            }
        }

        [Category("CoreView"), Browsable(false)]
        public ConfigCoreView ConfigCoreView
        {
            get
            {
                return (m_CoreView);
            }
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Only the disposing path frees native memory. DisposeGameView runs before Module1.delete,
        /// and m_pView is then set to null so that a second call finds null and does nothing. With
        /// disposing false, nothing is released.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                configParser.ConfigGameView* pView = m_pView;
                if (pView != null)
                {
                    Module1.DisposeGameView(pView);
                    Module1.delete(pView);
                    m_pView = null;
                }
            }
        }

        #endregion

        #region Public Functions
        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed because Dispose(true) has already released the native
            // view.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Owned native pointer, null before construction completes and after disposal; every
        /// member except Content and ConfigCoreView dereferences it directly, so those members must
        /// not be used after Dispose.
        /// </summary>
        private unsafe configParser.ConfigGameView *m_pView;
        ContentModel m_Model;
        ConfigCoreView m_CoreView;
    }
} // namespace LORVIVIO.Base.ConfigParser
