using System;

namespace LORVIVIO.Base.Command
{
    /// <summary>
    /// Base class for all models that do command processing.  A model here is a backend module that is
    /// seperate from the user interface and manipulates (data driven) data.
    /// 
    /// This is a chicken and egg type of scenario when it comes to the CommandManager and VM.
    /// CommandManager gets some sort of data so it can do things but needs to be passed information
    /// pertinent to the algorithms so each model is derived from iCommandModel (this) and handles it's own.
    /// At the VM level the model is given a CommandManager (as through this) and acts just as a CommandManager 
    /// would so ViewModel commands can get hooked in.
    /// </summary>
    [Obsolete]
    public abstract class iCommandModel
    {
        #region Member Data, Properties, and Constructor
        /// <summary>
        /// Command Manager
        /// </summary>
        protected cCommandManager m_CommandManager;

        /// <summary>
        /// CommandManager public accessor
        /// </summary>
        public cCommandManager CommandManager
        {
            // There is no setter, so the manager and its event hookups stay fixed for the model's
            // whole life.
            get { return m_CommandManager; }
        }

        /// <summary>
        /// Standard constructor.  Handles assignment of CommandManager member data and hooking in
        /// of common functionality.
        /// </summary>
        public iCommandModel()
        {
            // The manager is created before the handlers are attached, so it exists before any
            // derived constructor body runs. Derived classes can use CommandManager from their own
            // constructors.
            m_CommandManager = new cCommandManager();
            // Hooking these events calls abstract members before the derived constructor has
            // finished. Handlers must not rely on derived state being set up yet, though no
            // command can fire until something calls Do.
            m_CommandManager.CommandDoneEvent += OnCommandDone;
            m_CommandManager.CommandUndoneEvent +=OnCommandUndone;            
        }
        #endregion

        #region Command Done and Undone Event Handlers
        /// <summary>
        /// Do a command via the command manager and handle any result from it
        /// </summary>
        protected abstract void OnCommandDone(object sender, cCommandEventArgs e);

        /// <summary>
        /// Undo a command via the command manager handle any result from it
        /// </summary>
        protected abstract void OnCommandUndone(object sender, cCommandEventArgs e);
        
        #endregion
    }
} // LORVIVIO.Base.Command namespace
