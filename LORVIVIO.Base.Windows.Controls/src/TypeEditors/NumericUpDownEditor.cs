using System;
using System.Activities.Presentation.PropertyEditing;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace LORVIVIO.Base.Windows.Controls.TypeEditors
{
    /// <summary>
    /// Property grid editor for whole-number properties: a text box with up and down buttons
    /// that add or take one from the value.
    /// </summary>
    public class NumericUpDownEditor : PropertyValueEditor
    {
        #region Constructor(s)
        public NumericUpDownEditor()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));

            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(StepButton("\u25B2", 1));
            buttons.AppendChild(StepButton("\u25BC", -1));
            panel.AppendChild(buttons);

            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBox));
            text.SetBinding(TextBox.TextProperty, new Binding("Value") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            panel.AppendChild(text);

            this.InlineEditorTemplate = new DataTemplate() { VisualTree = panel };
        }
        #endregion // Constructor(s)

        #region Private Methods
        private static FrameworkElementFactory StepButton(String content, int step)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(ContentControl.ContentProperty, content);
            button.SetValue(Control.FontSizeProperty, 6.0);
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) => Step((FrameworkElement)sender, step)));
            return (button);
        }

        /// <summary>
        /// Adds the step to the edited value (a PropertyValue), keeping its numeric type.
        /// </summary>
        private static void Step(FrameworkElement button, int step)
        {
            PropertyValue value = button.DataContext as PropertyValue;
            if (value == null || value.Value == null)
                return;
            Type type = value.Value.GetType();
            decimal current = Convert.ToDecimal(value.Value, CultureInfo.InvariantCulture);
            try
            {
                value.Value = Convert.ChangeType(current + step, type, CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                // The value stays at the end of its type's range.
            }
        }
        #endregion // Private Methods
    } // NumericUpDownEditor
} // LORVIVIO.Base.Windows.Controls.TypeEditors namespace
