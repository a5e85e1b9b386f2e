using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.Dialog
{
    /// <summary>
    /// Represents a dialog factory that is able to create system dialogs by taking the view model
    /// and passing it off to a number of dialog resolvers. If a dialog type resolver returns a
    /// valid dialog the results are used; otherwise it moves onto the next dialog resolver.
    /// </summary>
    public sealed class CompositeDialogTypeResolver : IDialogTypeResolver
    {
        #region Fields
        /// <summary>
        /// A collection of dialog resolver objects.
        /// </summary>
        private readonly IReadOnlyList<IDialogTypeResolver> _dialogTypeResolvers;
        #endregion

        /// <summary>
        /// Copies the resolvers into a list once, so later changes to the source sequence do not
        /// affect resolution order or membership.
        /// </summary>
        public CompositeDialogTypeResolver(IEnumerable<IDialogTypeResolver> dialogTypeResolvers)
        {
            if (dialogTypeResolvers == null)
            {
                throw new ArgumentNullException(nameof(dialogTypeResolvers));
            }

            _dialogTypeResolvers = dialogTypeResolvers.ToList();
        }

        #region Methods
        /// <summary>
        /// Trys to resolve the dialog type for the specified view model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of view model to resolve to a dialog type.</typeparam>
        /// <param name="viewModel">The object to resolve.</param>
        /// <returns>The dialog type that the specified viewmodel maps to.</returns>
        public Type Resolve<TViewModel>(TViewModel viewModel)
        {
            // Asks resolvers in the given order and returns the first non-null type, so earlier
            // resolvers win. Returns null when the list is empty or no resolver matches.
            return _dialogTypeResolvers
                .Select(item => item.Resolve(viewModel))
                .FirstOrDefault(item => item != null);
        }
        #endregion
    } // LORVIVIO.Editor.Dialog.CompositeDialogTypeResolver
} // LORVIVIO.Editor.Dialog
