using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Editor;

namespace LORVIVIO.TechArt.UI.ViewModels
{
    /// <summary>
    /// A log target that keeps the messages it is given for the log view, filtered by level.
    /// </summary>
    public class LogViewModel : NotifyPropertyChangedBase, ILogTarget
    {
        #region Fields
        private readonly ObservableCollection<LogMessageViewModel> _allMessages = new ObservableCollection<LogMessageViewModel>();
        private bool _autoScroll = true;
        private bool _showContext;
        private bool _showTimestamp = true;
        private bool _showDebug;
        private bool _showErrors = true;
        private bool _showWarnings = true;
        private bool _showMessages = true;
        private int _maximumMessageCount = 10000;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an empty log view model.
        /// </summary>
        public LogViewModel()
        {
            this.Enabled = true;
            this.Messages = new ListCollectionView(this._allMessages) { Filter = this.IsShown };
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised after new messages were added, with the last message added.
        /// </summary>
        public event EventHandler<LogMessageViewModel> Refreshed;
        #endregion

        #region Properties
        /// <summary>
        /// The messages shown, filtered by the Show* levels; its current item is the selection.
        /// </summary>
        public ListCollectionView Messages { get; }

        /// <summary>
        /// Whether the view follows the last message.
        /// </summary>
        public bool AutoScroll { get => this._autoScroll; set => this.SetProperty(ref this._autoScroll, value); }

        /// <summary>
        /// Whether the context column is shown.
        /// </summary>
        public bool ShowContext { get => this._showContext; set => this.SetProperty(ref this._showContext, value); }

        /// <summary>
        /// Whether the time column is shown.
        /// </summary>
        public bool ShowTimestamp { get => this._showTimestamp; set => this.SetProperty(ref this._showTimestamp, value); }

        /// <summary>
        /// Whether debug and profile messages are shown.
        /// </summary>
        public bool ShowDebug { get => this._showDebug; set => this.SetFilter(ref this._showDebug, value); }

        /// <summary>
        /// Whether error messages are shown.
        /// </summary>
        public bool ShowErrors { get => this._showErrors; set => this.SetFilter(ref this._showErrors, value); }

        /// <summary>
        /// Whether warnings are shown.
        /// </summary>
        public bool ShowWarnings { get => this._showWarnings; set => this.SetFilter(ref this._showWarnings, value); }

        /// <summary>
        /// Whether plain messages are shown.
        /// </summary>
        public bool ShowMessages { get => this._showMessages; set => this.SetFilter(ref this._showMessages, value); }

        /// <summary>
        /// The most messages kept; the oldest are dropped beyond it.
        /// </summary>
        public int MaximumMessageCount { get => this._maximumMessageCount; set => this.SetProperty(ref this._maximumMessageCount, value); }

        /// <inheritdoc />
        public bool Enabled { get; set; }

        /// <inheritdoc />
        public LogLevel? LogLevelOverride { get; set; }

        /// <inheritdoc />
        bool ILogTarget.Timestamp { get => this.ShowTimestamp; set => this.ShowTimestamp = value; }
        #endregion

        #region Methods
        /// <inheritdoc />
        public void Flush()
        {
        }

        /// <inheritdoc />
        public void Shutdown()
        {
            this.Enabled = false;
        }

        /// <summary>
        /// Adds the messages, on the UI thread when there is one.
        /// </summary>
        public void ProcessMessages(params LogMessage[] messages)
        {
            if (!this.Enabled || messages == null || messages.Length == 0)
            {
                return;
            }

            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => this.AddMessages(messages)));
            }
            else
            {
                this.AddMessages(messages);
            }
        }

        /// <summary>
        /// Selects the next shown error after the current one, wrapping to the first.
        /// </summary>
        public void SelectNextError()
        {
            this.SelectError(1);
        }

        /// <summary>
        /// Selects the shown error before the current one, wrapping to the last.
        /// </summary>
        public void SelectPreviousError()
        {
            this.SelectError(-1);
        }

        private void SelectError(int step)
        {
            List<LogMessageViewModel> shown = this.Messages.Cast<LogMessageViewModel>().ToList();
            int count = shown.Count;
            if (count == 0)
            {
                return;
            }

            int start = shown.IndexOf(this.Messages.CurrentItem as LogMessageViewModel);
            for (int i = 1; i <= count; i++)
            {
                int index = (((start + step * i) % count) + count) % count;
                if (shown[index].IsError)
                {
                    this.Messages.MoveCurrentTo(shown[index]);
                    return;
                }
            }
        }

        private void AddMessages(LogMessage[] messages)
        {
            LogMessageViewModel last = null;
            foreach (LogMessage message in messages)
            {
                last = new LogMessageViewModel(message);
                this._allMessages.Add(last);
            }
            while (this._allMessages.Count > System.Math.Max(0, this.MaximumMessageCount))
            {
                this._allMessages.RemoveAt(0);
            }
            this.Refreshed?.Invoke(this, last);
        }

        private bool IsShown(object item)
        {
            LogMessageViewModel message = (LogMessageViewModel)item;
            switch (message.Level)
            {
                case LogLevel.ToolException:
                case LogLevel.ToolError:
                case LogLevel.Error:
                    return this.ShowErrors;
                case LogLevel.Warning:
                    return this.ShowWarnings;
                case LogLevel.Info:
                    return this.ShowMessages;
                default:
                    return this.ShowDebug;
            }
        }

        private bool SetFilter(ref bool field, bool value, [System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            if (!this.SetProperty(ref field, value, name))
            {
                return false;
            }
            this.Messages.Refresh();
            return true;
        }
        #endregion
    }
}
