using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor;
using LORVIVIO.TechArt.UI.Extensions;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Defines the base view model argument class that can be used as action method parameters.
    /// </summary>
    public abstract class ViewModelActionArgsBase
    {
        /// <summary>
        /// Gets the command that is responsible for invoking the action callback.
        /// </summary>
        public ICommand Command { get; }

        /// <summary>
        /// Gets the control that was the source of the command callback.
        /// </summary>
        public Control SourceControl { get; }

        /// <summary>
        /// Gets the window that was the source of the command callback.
        /// </summary>
        public Window SourceWindow { get; }

        protected ViewModelActionArgsBase(ICommand command, Control sourceControl)
        {
            Command = command;
            SourceControl = sourceControl;
            // SourceWindow is null when there is no source control or the control is not in a
            // window.
            SourceWindow = (sourceControl != null) ? Window.GetWindow(sourceControl) : null;
        }
    }

    /// <summary>
    /// Defines a class that wraps the most derived view model class of a specific type from the source of some command data.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the most derived view model.
    /// </typeparam>
    public class ViewModelActionArgs<T> : ViewModelActionArgsBase where T : class
    {
        /// <summary>
        /// Gets the most derived view model of the specified type.
        /// </summary>
        public T ViewModel { get; }

        private ViewModelActionArgs(ICommand command, T viewModel, Control sourceControl) :
            base(command, sourceControl)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Creates a view model action args object based off the specified command data.
        /// </summary>
        public static ViewModelActionArgs<T> Create(CommandData commandData)
        {
            Control originalSource = commandData.OriginalSource as Control;
            // A null original source is still passed on; the search is an extension method and its
            // null handling decides the result.
            T viewModel = originalSource.SearchUpVisualTreeForViewModelOfType<T>();

            // If the original source was null try the sender instead. This is most often the
            // case when invoked from a menu item or button.
            if (viewModel == null)
            {
                viewModel = (commandData.Sender as Control).SearchUpVisualTreeForViewModelOfType<T>();
            }

            // The command source is always the original source, even when the view model came from
            // the sender.
            return new ViewModelActionArgs<T>(commandData.Command, viewModel, originalSource);
        }

        /// <summary>
        /// Creates a view model action args object based off the specified sender.
        /// </summary>
        public static ViewModelActionArgs<T> Create(Control sender, ICommand command)
        {
            T viewModel = sender.SearchUpVisualTreeForViewModelOfType<T>();
            return new ViewModelActionArgs<T>(command, viewModel, sender);
        }
    } // LORVIVIO.TechArt.UI.ViewModelActionArgs{T} {Class}

    /// <summary>
    /// Defines a class that wraps the most derived view model classes of specific types from the source of some command data.
    /// </summary>
    /// <typeparam name="T1">
    /// The type of the first most derived view model.
    /// </typeparam>
    /// <typeparam name="T2">
    /// The type of the second most derived view model.
    /// </typeparam>
    public class ViewModelActionArgs<T1, T2> : ViewModelActionArgsBase where T1 : class where T2 : class
    {
        /// <summary>
        /// Gets the first most derived view model of the specified type.
        /// </summary>
        public T1 ViewModel1 { get; }

        /// <summary>
        /// Gets the second most derived view model of the specified type.
        /// </summary>
        public T2 ViewModel2 { get; }

        private ViewModelActionArgs(ICommand command, T1 viewModel1, T2 viewModel2, Control sourceControl) :
            base(command, sourceControl)
        {
            ViewModel1 = viewModel1;
            ViewModel2 = viewModel2;
        }

        /// <summary>
        /// Creates a view model action args object based off the specified command data.
        /// </summary>
        public static ViewModelActionArgs<T1, T2> Create(CommandData commandData)
        {
            Control originalSource = commandData.OriginalSource as Control;
            Control sender = commandData.Sender as Control;

            T1 viewModel1 = originalSource.SearchUpVisualTreeForViewModelOfType<T1>();
            T2 viewModel2 = originalSource.SearchUpVisualTreeForViewModelOfType<T2>();

            // If either of the original source was null try the sender instead. This is most often the
            // case when invoked from a menu item or button.
            if (viewModel1 == null)
            {
                // Each type falls back to the sender on its own, so the view models in one args
                // object may come from different controls.
                viewModel1 = sender.SearchUpVisualTreeForViewModelOfType<T1>();
            }
            if (viewModel2 == null)
            {
                viewModel2 = sender.SearchUpVisualTreeForViewModelOfType<T2>();
            }

            return new ViewModelActionArgs<T1, T2>(commandData.Command, viewModel1, viewModel2, originalSource);
        }
    } // LORVIVIO.TechArt.UI.ViewModelActionArgs{T1, T2} {Class}

    /// <summary>
    /// Defines a class that wraps the most derived view model classes of specific types from the source of some command data.
    /// </summary>
    /// <typeparam name="T1">
    /// The type of the first most derived view model.
    /// </typeparam>
    /// <typeparam name="T2">
    /// The type of the second most derived view model.
    /// </typeparam>
    /// <typeparam name="T3">
    /// The type of the third most derived view model.
    /// </typeparam>
    public class ViewModelActionArgs<T1, T2, T3> : ViewModelActionArgsBase
        where T1 : class
        where T2 : class
        where T3 : class
    {
        /// <summary>
        /// Gets the first most derived view model of the specified type.
        /// </summary>
        public T1 ViewModel1 { get; }

        /// <summary>
        /// Gets the second most derived view model of the specified type.
        /// </summary>
        public T2 ViewModel2 { get; }

        /// <summary>
        /// Gets the third most derived view model of the specified type.
        /// </summary>
        public T3 ViewModel3 { get; }

        private ViewModelActionArgs(ICommand command, T1 viewModel1, T2 viewModel2, T3 viewModel3, Control sourceControl) :
            base(command, sourceControl)
        {
            ViewModel1 = viewModel1;
            ViewModel2 = viewModel2;
            ViewModel3 = viewModel3;
        }

        /// <summary>
        /// Creates a view model action args object based off the specified command data.
        /// </summary>
        public static ViewModelActionArgs<T1, T2, T3> Create(CommandData commandData)
        {
            Control originalSource = commandData.OriginalSource as Control;
            Control sender = commandData.Sender as Control;

            T1 viewModel1 = originalSource.SearchUpVisualTreeForViewModelOfType<T1>();
            T2 viewModel2 = originalSource.SearchUpVisualTreeForViewModelOfType<T2>();
            T3 viewModel3 = originalSource.SearchUpVisualTreeForViewModelOfType<T3>();

            // If either of the original source was null try the sender instead. This is most often the
            // case when invoked from a menu item or button.
            if (viewModel1 == null)
            {
                viewModel1 = sender.SearchUpVisualTreeForViewModelOfType<T1>();
            }
            if (viewModel2 == null)
            {
                viewModel2 = sender.SearchUpVisualTreeForViewModelOfType<T2>();
            }
            if (viewModel3 == null)
            {
                viewModel3 = sender.SearchUpVisualTreeForViewModelOfType<T3>();
            }

            return new ViewModelActionArgs<T1, T2, T3>(commandData.Command, viewModel1, viewModel2, viewModel3, originalSource);
        }
    } // LORVIVIO.TechArt.UI.ViewModelActionArgs{T1, T2, T3} {Class}
} // LORVIVIO.TechArt.UI {Namespace}
