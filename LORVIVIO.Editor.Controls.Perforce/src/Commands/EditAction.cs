using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Editor.Controls.Perforce.Commands
{
    /// <summary>
    /// Represents a <see cref="LORVIVIO.Editor.ButtonAction{T}"/> command that can be bound to the source
    /// edit button.
    /// </summary>
    public class EditAction : LORVIVIO.Editor.ButtonAction<System.Collections.Generic.IList<String>>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EditAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The delegate that is used to resolve the objects to check out.
        /// </param>
        public EditAction(LORVIVIO.Editor.ParameterResolverDelegate<System.Collections.Generic.IList<String>> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns a value indicating whether the <see cref="EditAction.Execute"/> method can be
        /// called.
        /// </summary>
        /// <param name="commandParameter">
        /// A parameter containing the list of files that are to be opened for editing.
        /// </param>
        /// <returns>True if the <see cref="EditAction.Execute"/> method can be called.</returns>
        public override bool CanExecute(System.Collections.Generic.IList<String> commandParameter)
        {
            // A null or empty list disables the edit button, so Execute is only reached with at
            // least one file path.
            if (commandParameter == null || commandParameter.Count == 0)
            {
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Attempts to perform the available action.
        /// </summary>
        /// <param name="commandParameter">
        /// A parameter containing the list of files that are to be opened for editing.
        /// </param>
        public override void Execute(System.Collections.Generic.IList<String> commandParameter)
        {
            // The service is looked up each time the command runs, so a service registered after
            // this action was created is still found.
            IPerforceService service = this.GetService<IPerforceService>();
            if (service == null)
            {
                // A missing service is a setup error: debug builds stop at the assert, and release
                // builds return quietly without opening any file.
                Debug.Assert(false, "Unable to check out item due to missing service");
                return;
            }

            // All selected files are opened for editing in one call to the service rather than one
            // call per file.
            service.EditFiles(commandParameter);
        }
        #endregion Overrides
    } // LORVIVIO.Editor.Controls.Perforce.Commands.EditAction {Class}
} // LORVIVIO.Editor.Controls.Perforce.Commands {Namespace}
