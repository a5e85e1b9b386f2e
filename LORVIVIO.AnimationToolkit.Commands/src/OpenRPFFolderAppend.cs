/*
 * Four folder-opening actions share one flow: get the dialog service, let the user pick several
 * folders, pass the paths to the view model with an append flag, then switch tabs. The RPF actions
 * start in the initial source path, call OpenRPFFolder and show the Import tab. The zip actions
 * start in the initial export path, call Open and show the Main tab. In each pair the append
 * variant passes true and the replacing variant passes false. None of the four overrides
 * CanExecute, unlike the preset and clip actions, so none is tied to a mode tab here.
 */
using System;
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.AnimationToolkit.Commands
{

    /// <summary>
    /// Open source folder, appending to exisiting items
    /// </summary>
    public class OpenRPFFolderAppendAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public OpenRPFFolderAppendAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override void Execute(AnimationToolkitDataContext dc)
        {
            ICommonDialogService svc = GetService<ICommonDialogService>();
            if (svc == null)
                return;

            string[] files;
            // If the service is missing or the dialog is cancelled, the method returns before any
            // items or tabs change.
            if (!svc.ShowMultiSelectFolder(Guid.Empty, dc.GetViewModel.GetInitialSourcePath(), String.Empty, out files))
                return;

            // true keeps the items already loaded; OpenRPFFolderAction passes false for the same
            // kind of paths.
            dc.GetViewModel.OpenRPFFolder(files, true);
            dc.GetViewModel.SelectedTabIndex = Convert.ToInt32(AnimationToolkitViewModel.Tabs.Import);
        }

        #endregion
    }

    /// <summary>
    /// Open zip folder, overwriting any existing items
    /// </summary>
    public class OpenZipFolderAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public OpenZipFolderAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override void Execute(AnimationToolkitDataContext dc)
        {
            ICommonDialogService svc = GetService<ICommonDialogService>();
            if (svc == null)
                return;

            string[] files;
            if (!svc.ShowMultiSelectFolder(Guid.Empty, dc.GetViewModel.GetInitialExportPath(), String.Empty, out files))
                return;

            // false replaces the current items; OpenZipAppendFolderAction makes the same call with
            // true.
            dc.GetViewModel.Open(files, false);
            dc.GetViewModel.SelectedTabIndex = Convert.ToInt32(AnimationToolkitViewModel.Tabs.Main);
        }

        #endregion
    }

    /// <summary>
    /// Open RPF folder, overwriting any existing items
    /// </summary>
    public class OpenRPFFolderAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public OpenRPFFolderAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override void Execute(AnimationToolkitDataContext dc)
        {
            ICommonDialogService svc = GetService<ICommonDialogService>();
            if (svc == null)
                return;

            string[] files;
            // The dialog starts in the same source path that the append variant uses.
            if (!svc.ShowMultiSelectFolder(Guid.Empty, dc.GetViewModel.GetInitialSourcePath(), String.Empty, out files))
                return;

            // Unlike the zip actions, RPF loads switch to the Import tab, not Main.
            dc.GetViewModel.OpenRPFFolder(files, false);
            dc.GetViewModel.SelectedTabIndex = Convert.ToInt32(AnimationToolkitViewModel.Tabs.Import);
        }

        #endregion
    }

    /// <summary>
    /// Open zip folder, appending to exisiting items
    /// </summary>
    public class OpenZipAppendFolderAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public OpenZipAppendFolderAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
            : base(resolver) { }

        #endregion

        #region Overrides

        public override void Execute(AnimationToolkitDataContext dc)
        {
            ICommonDialogService svc = GetService<ICommonDialogService>();
            if (svc == null)
                return;

            string[] files;
            if (!svc.ShowMultiSelectFolder(Guid.Empty, dc.GetViewModel.GetInitialExportPath(), String.Empty, out files))
                return;

            // The append flag is the only difference from OpenZipFolderAction.
            dc.GetViewModel.Open(files, true);
            dc.GetViewModel.SelectedTabIndex = Convert.ToInt32(AnimationToolkitViewModel.Tabs.Main);
        }

        #endregion
    }
}
