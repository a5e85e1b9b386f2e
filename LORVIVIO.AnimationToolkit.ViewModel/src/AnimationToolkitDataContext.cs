/*
 * Exposes one AnimationToolkitViewModel and turns its methods into ICommand properties. Each
 * command property wraps the matching view-model method in a RelayCommand, so the view model does
 * the work and receives the command parameter as an object.
 */
using LORVIVIO.Editor;
using System;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.AnimationToolkit.ViewModel
{
    public class AnimationToolkitDataContext : LORVIVIO.Editor.NotifyPropertyChangedBase
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every command property targets
        /// the same view-model instance.
        /// </summary>
        private AnimationToolkitViewModel _viewModel;
        public AnimationToolkitDataContext()
        {
            _viewModel = new AnimationToolkitViewModel();
        }
        /// <summary>
        /// This is a property despite its method-like name; the command getters below reach the
        /// view model through it.
        /// </summary>
        public AnimationToolkitViewModel GetViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Each read builds a new RelayCommand, so two reads of the same property return different
        /// ICommand objects bound to the same method.
        /// </summary>
        public ICommand PreviewIngameZipCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.PreviewIngameZip)); }
        }
        public ICommand CreateIngameZipCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.CreateIngameZip)); }
        }
        public ICommand CreateIngameRPFCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.CreateIngameRPF)); }
        }
        public ICommand CreateIngameClipRPFCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.CreateIngameClipRPF)); }
        }
        public ICommand CreateIngameClipZipCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.CreateIngameClipZip)); }
        }
        public ICommand PreviewIngameClipCommand
        {
            // Delegates to PreviewIngameClipZip, although the property name leaves out Zip.
            get { return new RelayCommand(new Action<object>(GetViewModel.PreviewIngameClipZip)); }
        }
        public ICommand ApplyIngameClipChangesCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.ApplyIngameClipChange)); }
        }
        public ICommand SaveCSVCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.SaveCSV)); }
        }

        /// <summary>
        /// The cutscene commands follow the same pattern, each delegating to one view-model method.
        /// </summary>
        public ICommand PreviewCutsceneZipCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.PreviewCutsceneZip)); }
        }
        public ICommand CreateCutsceneZipCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.CreateCutsceneZip)); }
        }
        public ICommand CreateBuildCutsceneZipCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.CreateBuildCutsceneZip)); }
        }
        public ICommand CreateCutsceneRPFCommand
        {
            get { return new RelayCommand(new Action<object>(GetViewModel.CreateCutsceneRPF)); }
        }
    }
}
