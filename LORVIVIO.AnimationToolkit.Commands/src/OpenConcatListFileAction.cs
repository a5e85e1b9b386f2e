/*
 * Asks for one .concatlist file, starting in the view model's concat list path, and loads it in
 * place of the current items, then switches to the main tab; enabled only in Preset mode.
 */
using System;
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.AnimationToolkit.Commands
{

    /// <summary>
    /// Open concat list files, overwriting existing items
    /// </summary>
    public class OpenConcatListFileAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public OpenConcatListFileAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override bool CanExecute(AnimationToolkitDataContext dc)
        {
            return dc.GetViewModel.SelectedModeTabIndex == (int)AnimationToolkitViewModel.ModeTabs.Preset;
        }
        public override void Execute(AnimationToolkitDataContext dc)
        {
            // Without a dialog service, or if the user cancels the dialog below, nothing changes,
            // not even the selected tab.
            ICommonDialogService svc = GetService<ICommonDialogService>();
            if (svc == null)
                return;

            string filename;
            if (!svc.ShowOpenFile(dc.GetViewModel.GetInitialConcatListPath(), String.Empty, "concat list files (*.concatlist)|*.concatlist", 0, out filename))
                return;

            // false asks for a replace; the append action makes the same call with true.
            dc.GetViewModel.OpenConcatListFile(filename, false);
            dc.GetViewModel.SelectedTabIndex = Convert.ToInt32(AnimationToolkitViewModel.Tabs.Main);
        }

        #endregion
    }
}
