/*
 * Asks the view model to select all items by passing true to SelectItems. There is no CanExecute
 * override, so no mode tab restriction applies here.
 */
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.AnimationToolkit.Commands
{
    /// <summary>
    /// Select all items
    /// </summary>
    public class SelectAllAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public SelectAllAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override void Execute(AnimationToolkitDataContext dc)
        {
            dc.GetViewModel.SelectItems(true);
        }

        #endregion
    }
}
