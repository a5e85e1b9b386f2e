/*
 * Same flow as the replacing concat list action and also enabled only in Preset mode, but the
 * chosen .concatlist file is loaded with the append flag set before the main tab is shown.
 */
using System;
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.AnimationToolkit.Commands
{

    /// <summary>
    /// Open concat list files, appending to exisiting items
    /// </summary>
    public class OpenConcatListFileAppendAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public OpenConcatListFileAppendAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override bool CanExecute(AnimationToolkitDataContext dc)
        {
            return dc.GetViewModel.SelectedModeTabIndex == (int)AnimationToolkitViewModel.ModeTabs.Preset;
        }

        public override void Execute(AnimationToolkitDataContext dc)
        {
            ICommonDialogService svc = GetService<ICommonDialogService>();
            if (svc == null)
                return;

            string filename;
            // A missing service or a cancelled dialog returns before any items or tabs change.
            if (!svc.ShowOpenFile(dc.GetViewModel.GetInitialConcatListPath(), String.Empty, "concat list files (*.concatlist)|*.concatlist", 0, out filename))
                return;

            // true asks for the file to be appended to the existing items;
            // OpenConcatListFileAction passes false here.
            dc.GetViewModel.OpenConcatListFile(filename, true);
            dc.GetViewModel.SelectedTabIndex = Convert.ToInt32(AnimationToolkitViewModel.Tabs.Main);
        }

        #endregion
    }
}
