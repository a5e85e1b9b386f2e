/*
 * Clears the selection of the view model's items by passing false to SelectItems when the button
 * runs.
 */
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.AnimationToolkit.Commands
{
    /// <summary>
    /// Deselect all items
    /// </summary>
    public class DeSelectAllAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public DeSelectAllAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override void Execute(AnimationToolkitDataContext dc)
        {
            // SelectAllAction makes the same call with true.
            dc.GetViewModel.SelectItems(false);
        }

        #endregion
    }
}
