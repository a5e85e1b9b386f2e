/*
 * Dialog window for entering an annotation's coordinates: the shared confirm command closes it
 * with a DialogResult of true, and the cancel command closes it with false.
 */
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.Editor.Controls.MapViewport.Annotations
{
    public partial class AnnotationCoordinatesWindow : RsWindow
    {
        public AnnotationCoordinatesWindow()
        {
            this.InitializeComponent();
            // Binding both shared dialog commands on the window lets any control inside it raise
            // them. Setting DialogResult on a window opened with ShowDialog closes it, and that
            // value becomes ShowDialog's return value.
            this.CommandBindings.Add(new CommandBinding(SolvitraViewCommands.CancelDialog, this.OnCancelExecuted));
            this.CommandBindings.Add(new CommandBinding(SolvitraViewCommands.ConfirmDialog, this.OnConfirmExecuted));
        }

        #region Event Handlers
        private void OnCancelExecuted(object s, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnConfirmExecuted(object s, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        #endregion // Event Handlers
    } // LORVIVIO.Editor.Controls.MapViewport.Annotations.AnnotationCoordinatesWindow
} // LORVIVIO.Editor.Controls.MapViewport.Annotations
