/*
 * Loads a saved .animtoolkit preset into the view model after the user picks it in an open-file
 * dialog; enabled only in Preset mode.
 */
using System;
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.AnimationToolkit.Commands
{

    /// <summary>
    /// Open generic preset file
    /// </summary>
    public class OpenPresetFileAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public OpenPresetFileAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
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
            // Unlike the concat list actions, the dialog gets an empty initial path. A cancel
            // returns without loading anything.
            if (!svc.ShowOpenFile(String.Empty, String.Empty, "animation toolkit preset files (*.animtoolkit)|*.animtoolkit", 0, out filename))
                return;

            // The selected tab is left as it is after loading.
            dc.GetViewModel.LoadPreset(filename);
        }

        #endregion
    }
}
