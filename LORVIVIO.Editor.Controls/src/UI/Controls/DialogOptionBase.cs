using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// The context an option of a <see cref="RsDialog"/> is executed in.
    /// </summary>
    public interface IDialogOptionContext
    {
    } // LORVIVIO.Editor.UI.Controls.IDialogOptionContext {Interface}

    /// <summary>
    /// The base class of the options (buttons) of a <see cref="RsDialog"/>: each option has its
    /// own command, which the dialog window binds; executing it runs the option and closes the
    /// dialog with the option's result, unless that result is null.
    /// </summary>
    public abstract class DialogOptionBase : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// The text the option was created with.
        /// </summary>
        private readonly string _baseText;

        /// <summary>
        /// The private field for the <see cref="IsDefault"/> property.
        /// </summary>
        private bool _isDefault;

        /// <summary>
        /// The private field for the <see cref="Text"/> property.
        /// </summary>
        private string _text;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DialogOptionBase"/> class.
        /// </summary>
        /// <param name="text">
        /// The text shown for the option.
        /// </param>
        /// <param name="autoTimeSpan">
        /// The time after which the dialog executes the option by itself; zero for never.
        /// </param>
        internal DialogOptionBase(string text, TimeSpan autoTimeSpan)
        {
            this._baseText = text;
            this._text = text;
            this.AutoTimeSpan = autoTimeSpan;
            this.Command = new RoutedCommand(text ?? String.Empty, typeof(DialogOptionBase));
        }
        #endregion // Constructors

        #region Events
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Gets the time after which the dialog executes this option by itself; zero for never.
        /// </summary>
        public TimeSpan AutoTimeSpan { get; }

        /// <summary>
        /// Gets the command that executes this option.
        /// </summary>
        public ICommand Command { get; }

        /// <summary>
        /// Gets a value indicating whether the dialog executes this option by itself after a time.
        /// </summary>
        public bool HasAutoTimeSpan => this.AutoTimeSpan > TimeSpan.Zero;

        /// <summary>
        /// Gets a value indicating whether this option cancels the dialog.
        /// </summary>
        public bool IsCancel => this.IsCancelCore;

        /// <summary>
        /// Gets or sets a value indicating whether this option is the default option.
        /// </summary>
        public bool IsDefault
        {
            get { return this._isDefault; }
            set
            {
                if (this._isDefault != value)
                {
                    this._isDefault = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsDefault)));
                }
            }
        }

        /// <summary>
        /// Gets the text shown for this option.
        /// </summary>
        public string Text
        {
            get { return this._text; }
            private set
            {
                if (!String.Equals(this._text, value))
                {
                    this._text = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Text)));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this option cancels the dialog.
        /// </summary>
        internal virtual bool IsCancelCore
        {
            get { return false; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Binds the command of this option on the specified dialog window.
        /// </summary>
        /// <param name="window">
        /// The window the dialog is shown in.
        /// </param>
        public void Bind(Window window)
        {
            window.CommandBindings.Add(new CommandBinding(this.Command, this.OnExecuted, this.OnCanExecute));
        }

        /// <summary>
        /// Shows the time left before the option executes by itself after its text.
        /// </summary>
        /// <param name="remaining">
        /// The time left.
        /// </param>
        public void UpdateText(TimeSpan remaining)
        {
            int seconds = (int)System.Math.Ceiling(remaining.TotalSeconds);
            this.Text = String.Format(CultureInfo.CurrentCulture, "{0} ({1})", this._baseText, seconds);
        }

        /// <summary>
        /// When overridden in a derived class runs the option.
        /// </summary>
        /// <param name="context">
        /// The context of the execution.
        /// </param>
        /// <returns>
        /// A task giving the result the dialog closes with; null leaves the dialog open.
        /// </returns>
        internal abstract Task<bool?> ExecuteCore(IDialogOptionContext context);

        private static RsDialog FindDialog(Window window, object source)
        {
            DependencyObject current = source as DependencyObject;
            while (current != null)
            {
                RsDialog dialog = current as RsDialog;
                if (dialog != null)
                {
                    return dialog;
                }

                DependencyObject parent = current is Visual ? VisualTreeHelper.GetParent(current) : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
            }

            return window.Content as RsDialog;
        }

        private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            RsDialog dialog = FindDialog((Window)sender, e.OriginalSource);
            e.CanExecute = dialog == null || !dialog.IsExecutingOption;
            e.Handled = true;
        }

        private async void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Window window = (Window)sender;
            RsDialog dialog = FindDialog(window, e.OriginalSource);
            bool? result;
            using (dialog?.CreateExecutionScope())
            {
                result = await this.ExecuteCore(new Context());
            }

            if (result.HasValue && window.IsVisible)
            {
                window.DialogResult = result;
            }
        }
        #endregion // Methods

        #region Classes
        /// <summary>
        /// The execution context handed to the options.
        /// </summary>
        private sealed class Context : IDialogOptionContext
        {
        } // LORVIVIO.Editor.UI.Controls.DialogOptionBase.Context {Class}
        #endregion // Classes
    } // LORVIVIO.Editor.UI.Controls.DialogOptionBase {Class}

    /// <summary>
    /// A dialog option whose action runs synchronously.
    /// </summary>
    public abstract class DialogOption : DialogOptionBase
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DialogOption"/> class.
        /// </summary>
        /// <param name="text">The text shown for the option.</param>
        protected DialogOption(string text)
            : base(text, TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DialogOption"/> class that the dialog
        /// executes by itself after the specified time.
        /// </summary>
        /// <param name="text">The text shown for the option.</param>
        /// <param name="countdown">The time after which the option executes.</param>
        protected DialogOption(string text, TimeSpan countdown)
            : base(text, countdown)
        {
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// When overridden in a derived class runs the option.
        /// </summary>
        /// <param name="e">The context of the execution.</param>
        /// <returns>The result the dialog closes with; null leaves the dialog open.</returns>
        protected abstract bool? OnExecutedOverride(IDialogOptionContext e);

        /// <inheritdoc />
        internal override Task<bool?> ExecuteCore(IDialogOptionContext context)
        {
            return Task.FromResult(this.OnExecutedOverride(context));
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.DialogOption {Class}

    /// <summary>
    /// A dialog option whose action runs asynchronously; the dialog stays open until it ends.
    /// </summary>
    public abstract class DialogAsyncOption : DialogOptionBase
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DialogAsyncOption"/> class.
        /// </summary>
        /// <param name="text">The text shown for the option.</param>
        protected DialogAsyncOption(string text)
            : base(text, TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DialogAsyncOption"/> class that the dialog
        /// executes by itself after the specified time.
        /// </summary>
        /// <param name="text">The text shown for the option.</param>
        /// <param name="countdown">The time after which the option executes.</param>
        protected DialogAsyncOption(string text, TimeSpan countdown)
            : base(text, countdown)
        {
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// When overridden in a derived class runs the option.
        /// </summary>
        /// <param name="e">The context of the execution.</param>
        /// <returns>A task giving the result the dialog closes with; null leaves it open.</returns>
        protected abstract Task<bool?> OnExecutedOverride(IDialogOptionContext e);

        /// <inheritdoc />
        internal override Task<bool?> ExecuteCore(IDialogOptionContext context)
        {
            return this.OnExecutedOverride(context);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.DialogAsyncOption {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
