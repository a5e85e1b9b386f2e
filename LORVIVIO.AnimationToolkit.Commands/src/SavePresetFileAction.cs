/*
 * Writes the view model's current preset to a .animtoolkit file chosen in a save dialog; enabled
 * only in Preset mode.
 */
using System;
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.AnimationToolkit.Commands
{
    /// <summary>
    /// Save preset information to a new preset file (animtoolkit)
    /// </summary>
    public class SavePresetFileAction : ButtonAction<AnimationToolkitDataContext>
    {
        #region Constructor

        public SavePresetFileAction(ParameterResolverDelegate<AnimationToolkitDataContext> resolver)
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
            // The dialog opens with an empty initial path. A cancel or a missing dialog service
            // means nothing is written.
            if (!svc.ShowSaveFile(String.Empty, String.Empty, "animation toolkit preset files (*.animtoolkit)|*.animtoolkit", 0, out filename))
                return;

            // Unlike the open actions, this leaves the selected tab unchanged after saving.
            dc.GetViewModel.SavePreset(filename);
        }

        #endregion
    }
}
