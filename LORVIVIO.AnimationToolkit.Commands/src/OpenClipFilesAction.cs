/*
 * Lets the user pick several folders, starting in the view model's export path, and hands them to
 * the view model as clip files, then shows the main tab.
 */
using System;
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.AnimationToolkit.Commands
{

    /// <summary>
    /// Open clip files 
    /// </summary>
    public class OpenClipFilesAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public OpenClipFilesAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override bool CanExecute(AnimationToolkitDataContext dc)
        {
            // Enabled only while the Export mode tab is selected. The tab index is compared with
            // the enum's integer value, so the enum order must match the tab order.
            return dc.GetViewModel.SelectedModeTabIndex == (int)AnimationToolkitViewModel.ModeTabs.Export;
        }

        public override void Execute(AnimationToolkitDataContext dc)
        {
            ICommonDialogService svc = GetService<ICommonDialogService>();
            if (svc == null)
                return;

            string[] files;
            // A cancelled dialog returns before the view model or the selected tab changes.
            if (!svc.ShowMultiSelectFolder(Guid.Empty, dc.GetViewModel.GetInitialExportPath(), String.Empty, out files))
                return;

            dc.GetViewModel.OpenClipFiles(files);
            dc.GetViewModel.SelectedTabIndex = Convert.ToInt32(AnimationToolkitViewModel.Tabs.Main);
        }

        #endregion
    }
}
