/*
 * Binds a model to a command manager so the model's undoable commands reach that manager. Each
 * constructor first checks that the model implements the internal notification interface. It then
 * registers the model with a new or supplied manager and sets the model's NotifyCommand delegate
 * to the manager's NotifyCommand.
 */
using System;
namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Signature matching CommandManager.NotifyCommand, which both constructors bind as the model's
    /// handler.
    /// </summary>
    internal delegate void NotifyUndoCommand(object sender, IUndoRedoCommand command, bool collapsable);

    internal interface IModelCommandManager
    {
        NotifyUndoCommand NotifyCommand { get; set; }
    }

    public sealed class ModelCommandManagerPair
    {
        #region Properties
        /// <summary>
        /// Command manager that the model uses to call commands
        /// </summary>
        public CommandManager CommandManager { get; private set; }

        /// <summary>
        /// Model that is using the command manager
        /// </summary>
        public IModel Model { get; private set; }
        #endregion // Properties

        #region Construction
        public ModelCommandManagerPair(IModel model)
        {
            // The check runs before any assignment, so a rejected model is never stored or
            // registered.
            if (!(model is IModelCommandManager))
            {
                throw new ArgumentException("Model must implement IModelCommandManager.");
            }

            this.Model = model;

            this.CommandManager = new CommandManager();
            this.CommandManager.RegisterModel(this.Model);

            (this.Model as IModelCommandManager).NotifyCommand = new NotifyUndoCommand(this.CommandManager.NotifyCommand);
        }

        /// <summary>
        /// Uses a supplied manager instead of creating one, so more than one model can be
        /// registered with the same manager.
        /// </summary>
        public ModelCommandManagerPair(IModel model, CommandManager cmdMgr)
        {
            if (!(model is IModelCommandManager))
            {
                throw new ArgumentException("Model must implement IModelCommandManager.");
            }

            this.Model = model;
            this.CommandManager = cmdMgr;
            this.CommandManager.RegisterModel(this.Model);
            (this.Model as IModelCommandManager).NotifyCommand = new NotifyUndoCommand(this.CommandManager.NotifyCommand);
        }
        #endregion // Construction
    } // ModelCommandManagerPair
} // LORVIVIO.Base.Editor.Command
