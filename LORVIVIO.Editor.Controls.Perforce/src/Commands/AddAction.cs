using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Editor.Controls.Perforce.Commands
{
    /// <summary>
    /// Represents a <see cref="LORVIVIO.Editor.ButtonAction{T}"/> command that can be bound to the source
    /// add button.
    /// </summary>
    public class AddAction : LORVIVIO.Editor.ButtonAction<System.Collections.Generic.IList<String>>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AddAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The delegate that is used to resolve the objects to add to source control.
        /// </param>
        public AddAction(LORVIVIO.Editor.ParameterResolverDelegate<System.Collections.Generic.IList<String>> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns a value indicating whether the <see cref="AddAction.Execute"/> method can be
        /// called.
        /// </summary>
        /// <param name="commandParameter">
        /// A parameter containing the list of files that are to be added to the default change list.
        /// </param>
        /// <returns>True if the <see cref="AddAction.Execute"/> method can be called.</returns>
        public override bool CanExecute(System.Collections.Generic.IList<String> commandParameter)
        {
            // A null or empty list disables the add button, so Execute is only reached with at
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
        /// A parameter containing the list of files that are to be added to the default change list.
        /// </param>
        public override void Execute(System.Collections.Generic.IList<String> commandParameter)
        {
            // The service is looked up each time the command runs rather than being held, so this
            // action works with whatever service is registered at that moment.
            IPerforceService service = this.GetService<IPerforceService>();
            if (service == null)
            {
                // A missing service is a setup error: debug builds stop at the assert, and release
                // builds return quietly without adding anything.
                Debug.Assert(false, "Unable to check out item due to missing service");
                return;
            }

            // The whole list is handed to the service in one call. The parameter docs say the
            // files go to the default change list.
            service.AddFiles(commandParameter);
        }
        #endregion Overrides
    } // LORVIVIO.Editor.Controls.Perforce.Commands.AddAction {Class}
} // LORVIVIO.Editor.Controls.Perforce.Commands {Namespace}
