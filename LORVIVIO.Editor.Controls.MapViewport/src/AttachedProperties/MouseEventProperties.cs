/*
 * Attached property that runs a command when the left mouse button is pressed on an element.
 * Setting a command subscribes one static preview handler on the element. The handler looks the
 * command up again on the event source and passes that source's DataContext, cast to Component, as
 * the parameter to CanExecute and Execute.
 */
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.MapViewport.OverlayComponents;

namespace LORVIVIO.Editor.Controls.MapViewport.AttachedProperties
{
    public static class MouseEventProperties
    {
        #region Dependency Properties
        #region MouseLeftButtonDownCommand
        public static readonly DependencyProperty MouseLeftButtonDownCommandProperty =
            DependencyProperty.RegisterAttached(
            "MouseLeftButtonDownCommand",
            typeof(ICommand),
            typeof(MouseEventProperties),
            new PropertyMetadata(null, OnMouseLeftButtonDownCommandPropertyChanged));

        /// <summary>
        /// A null obj throws SmartArgumentNullException before the value is read.
        /// </summary>
        public static ICommand GetMouseLeftButtonDownCommand(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new SmartArgumentNullException(() => obj);
            }
            return (ICommand)obj.GetValue(MouseLeftButtonDownCommandProperty);
        }

        public static void SetMouseLeftButtonDownCommand(DependencyObject obj, ICommand value)
        {
            if (obj == null)
            {
                throw new SmartArgumentNullException(() => obj);
            }
            obj.SetValue(MouseLeftButtonDownCommandProperty, value);
        }

        /// <summary>
        /// Only UIElements get a subscription; any other object stores the value but never reacts.
        /// A non-null old value unsubscribes and a non-null new value subscribes the same static
        /// handler. Replacing one command with another therefore leaves exactly one subscription,
        /// and clearing it to null leaves none.
        /// </summary>
        private static void OnMouseLeftButtonDownCommandPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = obj as UIElement;
            if (element == null)
            {
                return;
            }

            if (e.OldValue != null)
            {
                element.PreviewMouseLeftButtonDown -= HandlePreviewMouseLeftButtonDown;
            }

            if (e.NewValue != null)
            {
                element.PreviewMouseLeftButtonDown += HandlePreviewMouseLeftButtonDown;
            }
        }
        #endregion // MouseLeftButtonDownCommand
        #endregion // Dependency Properties

        #region Event Handlers
        private static void HandlePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The command is read from e.Source, not from the element the handler was added to. A
            // source that carries no command, or that is not a FrameworkElement, makes the handler
            // return without running anything.
            ICommand command = GetMouseLeftButtonDownCommand(e.Source as DependencyObject);
            FrameworkElement element = e.Source as FrameworkElement;
            if (command == null || element == null)
            {
                return;
            }

            // A DataContext that is not a Component reaches CanExecute and Execute as null.
            // Execute only runs when CanExecute agrees for that same parameter.
            if (command.CanExecute(element.DataContext as Component))
            {
                command.Execute(element.DataContext as Component);
            }
        }
        #endregion // Event Handlers
    } // LORVIVIO.Editor.Controls.MapViewport.AttachedProperties.MouseEventProperties
} // LORVIVIO.Editor.Controls.MapViewport.AttachedProperties
