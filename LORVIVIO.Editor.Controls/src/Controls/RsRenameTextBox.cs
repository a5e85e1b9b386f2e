using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// TextBlock control that runs commands to make the control a textbox as well and default it to bind
    /// </summary>
    [TemplatePart(Name = RenameTextBoxName, Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class RsRenameTextBox : TextBox
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="IsRenaming"/> dependency property key
        /// </summary>
        private static readonly DependencyPropertyKey IsRenamingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsRenaming", typeof(bool), typeof(RsRenameTextBox),
            new PropertyMetadata(false, OnIsRenamingChanged));

        /// <summary>
        /// Identifies the <see cref="IsRenaming"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsRenamingProperty = IsRenamingPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="RenamingAllowed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RenamingAllowedProperty =
            DependencyProperty.Register("RenamingAllowed", typeof(bool), typeof(RsRenameTextBox),
            new PropertyMetadata(true, OnRenamingAllowedChanged));

        /// <summary>
        /// Identifies the <see cref="TextTrimming"/> dependency property
        /// </summary>
        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(RsRenameTextBox),
            new PropertyMetadata(TextTrimming.CharacterEllipsis));
        #endregion

        #region Constructor                
        /// <summary>
        /// Initializes the <see cref="RsRenameTextBox"/> class.
        /// </summary>
        static RsRenameTextBox()
        {
            // The theme style for this type must supply PART_RenameTextBox. Without it, the
            // confirm and cancel paths return early and the focus step does nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RsRenameTextBox),
                new FrameworkPropertyMetadata(typeof(RsRenameTextBox)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsRenameTextBox"/> class.
        /// </summary>
        public RsRenameTextBox()
        {
            // The command bindings are attached per instance. The Rename command comes from the
            // shared set, while Confirm and Cancel belong to this class.
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.Rename, ExecuteRenameCmd,
                CanExecuteRenameCmd);
            SolvitraCommandManager.AddBinding(this, ConfirmRename, ExecuteConfirmRename,
                CanExecuteConfirmRename);
            SolvitraCommandManager.AddBinding(this, CancelRename, ExecuteCancelRename,
                CanExecuteCancelRename);
        }
        #endregion // Constructor

        #region Command Accessors
        /// <summary>
        /// Gets the command that cancels the renaming.
        /// </summary>
        public static SolvitraRoutedCommand CancelRename
        {
            get
            {
                // Created on first access and shared by every instance.
                if (CancelRenameCommand==null)
                    CancelRenameCommand = new SolvitraRoutedCommand("CancelRename", typeof(RsRenameTextBox), new System.Windows.Input.InputGestureCollection(), null, null);
                return CancelRenameCommand;
            }
        }

        /// <summary>
        /// Gets the command that confirms the renaming.
        /// </summary>
        public static SolvitraRoutedCommand ConfirmRename
        {
            get
            {
                if ( ConfirmRenameCommand == null )
                    ConfirmRenameCommand = new SolvitraRoutedCommand("ConfirmRename", typeof(RsRenameTextBox), new System.Windows.Input.InputGestureCollection(), null, null);
                return ConfirmRenameCommand;
            }
        }
        #endregion // Command Accessors

        #region Private Static Fields
        /// <summary>
        /// Private field for the <see cref="CancelRename"/> command.
        /// </summary>
        private static SolvitraRoutedCommand CancelRenameCommand = null;

        /// <summary>
        /// Private field for the <see cref="ConfirmRename"/> command.
        /// </summary>
        private static SolvitraRoutedCommand ConfirmRenameCommand = null;
        #endregion // Private Static Fields

        #region Properties
        /// <summary>
        /// Determines if the content of the textbox should be selected automatically.
        /// </summary>
        public bool SelectAllOnRename
        {
            get { return (bool)GetValue(SelectAllOnRenameProperty); }
            set { SetValue(SelectAllOnRenameProperty, value); }
        }
        // Using a DependencyProperty as the backing store for SelectAllOnRename.  This enables
        // animation, styling, binding, etc...
        public static readonly DependencyProperty SelectAllOnRenameProperty =
            DependencyProperty.Register("SelectAllOnRename", typeof(bool), typeof(RsRenameTextBox),
            new PropertyMetadata(true));


        /// <summary>
        /// Property that sets whether the renaming is occurring.
        /// </summary>
        public bool IsRenaming
        {
            get { return (bool)GetValue(IsRenamingProperty); }
            // Read-only dependency property: only this class and subclasses can change it, so
            // bindings and styles cannot start a rename.
            protected set { SetValue(IsRenamingPropertyKey, value); }
        }

        /// <summary>
        /// Gets/sets whether or not renaming of this item is allowed.
        /// </summary>
        public bool RenamingAllowed
        {
            get { return (bool)GetValue(RenamingAllowedProperty); }
            set { SetValue(RenamingAllowedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text trimming for the text block.
        /// </summary>
        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }
        #endregion // Properties

        #region Overridden Methods
        /// <summary>
        /// Confirms the rename on Return and cancels it on Escape.
        /// </summary>
        /// <param name="e">
        /// The <see cref="T:System.Windows.Input.KeyEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return and Escape call the execute methods directly instead of routing a command.
            // Marking the key handled keeps it from the base TextBox and from ancestors.
            switch (e.Key)
            {
                case Key.Return:
                    ExecuteConfirmRename(null);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    // Cancel has no can-execute check of its own. Escape therefore always reloads
                    // the bound text and clears IsRenaming.
                    ExecuteCancelRename(null);
                    e.Handled = true;
                    break;

                default:
                    base.OnKeyDown(e);
                    break;
            }
        }
        #endregion

        #region Event Callbacks
        /// <summary>
        /// Called whenever the IsRenaming flag is changed; focuses the rename text box when
        /// renaming starts.
        /// </summary>
        private static void OnIsRenamingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Only the switch to true does anything. Leaving rename mode is handled by the confirm
            // and cancel methods.
            if ((bool)dependencyPropertyChangedEventArgs.NewValue)
            {
                RsRenameTextBox renameControl = dependencyObject as RsRenameTextBox;
                TextBox renameTextBox = renameControl?.GetTemplateChild(RenameTextBoxName) as TextBox;

                // If the template is not applied yet, no focus or selection happens, but
                // IsRenaming stays true.
                if (renameTextBox == null)
                {
                    return;
                }

                // Queued at Render priority so it runs after the current property change and any
                // pending DataBind-priority work.
                DispatcherHelper.BeginInvokeOnUI(() =>
                {
                    if (renameControl.SelectAllOnRename)
                    {
                        renameTextBox.SelectAll();
                    }
                    else
                    {
                        renameTextBox.CaretIndex = renameTextBox.Text.Length;
                    }

                    renameTextBox.Focus();
                },
                DispatcherPriority.Render
                );
            }
        }

        /// <summary>
        /// Called whenever the RenamingAllowed flag is changed
        /// </summary>
        private static void OnRenamingAllowedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            RsRenameTextBox pTextBox = dependencyObject as RsRenameTextBox;
            bool newValue = (bool)dependencyPropertyChangedEventArgs.NewValue;
            // Revoking permission discards unconfirmed text, because cancel reloads the text from
            // the binding source.
            if (!newValue)
            {
                // Cancel any renaming in progress, as it's no longer permitted
                pTextBox?.ExecuteCancelRename(null);
            }
        }
        #endregion // Event Callbacks

        #region Command Callbacks

        /// <summary>
        /// Determines whether the rename can be cancelled.
        /// </summary>
        /// <param name="e">Contains the parameters of the command being tested, etc.</param>
        /// <returns>False if the command shouldn't run now, true if it should.</returns>
        private bool CanExecuteCancelRename(CanExecuteCommandData e)
        {
            if (!RenamingAllowed || !IsRenaming)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancels any name change from occurring.
        /// </summary>
        /// <param name="data">The command data to use when executing this command.</param>
        private void ExecuteCancelRename(ExecuteCommandData data)
        {
            TextBox renameTextBox = GetTemplateChild(RenameTextBoxName) as TextBox;
            if (renameTextBox == null)
            {
                return;
            }
            // UpdateTarget overwrites the typed text with the source value. This relies on the
            // inner box's Text binding not pushing every keystroke to the source.
            var bindingExpression = renameTextBox.GetBindingExpression(TextBox.TextProperty);
            bindingExpression?.UpdateTarget();
            // Cleared even when there is no template part's binding to reset.
            IsRenaming = false;
        }

        /// <summary>
        /// Determines whether the rename confirm command can be executed.
        /// </summary>
        /// <param name="data">The command data to use when executing this command.</param>
        private bool CanExecuteConfirmRename(CanExecuteCommandData data)
        {
            if (!RenamingAllowed)
            {
                return false;
            }
            
            // While renaming is allowed, confirming is possible only during a rename.
            return IsRenaming;
        }

        /// <summary>
        /// Determines whether renaming is actually possible
        /// </summary>
        /// <param name="data">The command data to use when executing this command.</param>
        /// <returns>true if the control is not already renaming, is not read only and renaming is allowed</returns>
        private bool CanExecuteRenameCmd(CanExecuteCommandData data)
        {
            // A read-only box cannot enter rename mode, and a rename already in progress cannot be
            // started again.
            if (IsReadOnly || !RenamingAllowed || IsRenaming)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Confirms the name change.
        /// </summary>
        /// <param name="data">The command data to use when executing this command.</param>
        private void ExecuteConfirmRename(ExecuteCommandData data)
        {
            // The Return key path also goes through this check.
            if (!CanExecuteConfirmRename(null))
            {
                return;
            }

            TextBox renameTextBox = GetTemplateChild(RenameTextBoxName) as TextBox;
            if (renameTextBox == null)
            {
                return;
            }
            var bindingExpression = renameTextBox.GetBindingExpression(TextBox.TextProperty);
            // Writes the typed text to the source. Without a binding nothing is written, but
            // rename mode still ends.
            bindingExpression?.UpdateSource();
            IsRenaming = false;
        }

        /// <summary>
        /// Starts renaming if it is allowed.
        /// </summary>
        private void ExecuteRenameCmd(ExecuteCommandData data)
        {
            if (!RenamingAllowed)
            {
                return;
            }

            if (!IsRenaming)
            {
                IsRenaming = true;
            }
        }
        #endregion // Command Callbacks

        #region Constants
        /// <summary>
        /// Must match the template part name declared on the class and used in the control
        /// template.
        /// </summary>
        private const string RenameTextBoxName = "PART_RenameTextBox";
        #endregion // Constants
    }
}
