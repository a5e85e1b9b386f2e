using System;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a widget within the docking framework that groups together documents and provides
    /// tabs for switching between them.
    /// </summary>
    public class RsDocumentGroupControl : RsViewGroupControl
    {
        #region Dependency Properties
        /// <summary>
        /// The dependency property representation of the <see cref="IsActiveWithin"/> property.
        /// </summary>
        public static readonly DependencyProperty IsActiveWithinProperty;

        /// <summary>
        /// The dependency property representation of the <see cref="ShiftPanelLeftCommand"/> property.
        /// </summary>
        public static readonly DependencyProperty ShiftPanelLeftCommandProperty;

        /// <summary>
        /// The dependency property representation of the <see cref="ShiftPanelRightCommand"/> property.
        /// </summary>
        public static readonly DependencyProperty ShiftPanelRightCommandProperty;

        private static readonly DependencyProperty<RsDocumentGroupControl, bool> _isActiveWithin;
        private static readonly DependencyProperty<RsDocumentGroupControl, ICommand> _shiftPanelLeftCommand;
        private static readonly DependencyProperty<RsDocumentGroupControl, ICommand> _shiftPanelRightCommand;
        #endregion Dependency Properties

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentGroupControl"/> class.
        /// </summary>
        static RsDocumentGroupControl()
        {
            // The three properties are read-only to outside code; the commands are set once per
            // instance in the constructor.
            _isActiveWithin.Initialise(nameof(IsActiveWithin), PropertyOptions.ReadOnly);
            IsActiveWithinProperty = _isActiveWithin.Property;
            _shiftPanelLeftCommand.Initialise(nameof(ShiftPanelLeftCommand), PropertyOptions.ReadOnly);
            ShiftPanelLeftCommandProperty = _shiftPanelLeftCommand.Property;
            _shiftPanelRightCommand.Initialise(nameof(ShiftPanelRightCommand), PropertyOptions.ReadOnly);
            ShiftPanelRightCommandProperty = _shiftPanelRightCommand.Property;
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsDocumentGroupControl>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentGroupControl"/> class.
        /// </summary>
        internal RsDocumentGroupControl()
        {
            DockingProperties.SetIsDocked(this, true);
            // Each group gets its own command objects because each command tracks one group's tab
            // panel.
            _shiftPanelLeftCommand.SetValue(this, new ShiftPanelCommand.Left());
            _shiftPanelRightCommand.SetValue(this, new ShiftPanelCommand.Right());
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this group is within the current active view.
        /// </summary>
        public bool IsActiveWithin
        {
            get { return _isActiveWithin.GetValue(this); }
        }

        /// <summary>
        /// Gets the shift panel left command.
        /// </summary>
        public ICommand ShiftPanelLeftCommand
        {
            get { return _shiftPanelLeftCommand.GetValue(this); }
        }

        /// <summary>
        /// Gets the shift panel right command.
        /// </summary>
        public ICommand ShiftPanelRightCommand
        {
            get { return _shiftPanelRightCommand.GetValue(this); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Called when the template is applied; hands the tab panel to the shift panel commands.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base call has to run first so that Panel refers to the panel from the new
            // template.
            base.OnApplyTemplate();

            ((ShiftPanelCommand)ShiftPanelLeftCommand).SetPanel(Panel);
            ((ShiftPanelCommand)ShiftPanelRightCommand).SetPanel(Panel);
        }

        /// <summary>
        /// Creates an instance of this control without calling its constructor.
        /// </summary>
        /// <param name="factory">
        /// The document factory that will be used to create the new document view.
        /// </param>
        /// <returns>
        /// A new instance of the same type as this object.
        /// </returns>
        internal override RsViewGroupControl CreateInstance(DockingViewFactory factory)
        {
            // Built through the factory so any custom group type it produces is preserved.
            return factory.CreateDocumentGroupControl();
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns>
        /// A <see cref="RsDocumentGroupItemControl"/> object.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Plain content is wrapped in a document tab item.
            return new RsDocumentGroupItemControl();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">
        /// The object to check.
        /// </param>
        /// <returns>
        /// True if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Tool-window items and bookmarks are also hosted as they are, so tool windows can sit
            // in a document group.
            return item is RsDocumentGroupItemControl || item is RsToolWindowGroupItemControl ||
                item is RsViewGroupItemBookmark;
        }
        #endregion Methods

        #region Command Implementation
        /// <summary>
        /// Enablement is cached and re-checked after each arrange pass of the tab panel, because
        /// scrolling tabs or resizing can change whether tabs are hidden at either end.
        /// </summary>
        private abstract class ShiftPanelCommand : ICommand
        {
            private bool _canExecute;
            private RsDocumentGroupControlPanel _panel;

            protected ShiftPanelCommand()
            {
                _canExecute = false;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return _canExecute;
            }

            public void Execute(object parameter)
            {
                // Executing while disabled, such as before a panel is attached, does nothing.
                if (_canExecute)
                {
                    Execute(_panel);
                }
            }

            public void SetPanel(RsViewGroupControlPanel panel)
            {
                // Detach from the previous panel so an old template's panel no longer drives this
                // command.
                if (_panel != null)
                {
                    _panel.ArrangePassCompleted -= OnPanelArranged;
                }

                // Panels of another type leave the command permanently disabled.
                _panel = panel as RsDocumentGroupControlPanel;
                if (_panel != null)
                {
                    _panel.ArrangePassCompleted += OnPanelArranged;
                }

                UpdateCanExecute();
            }

            protected abstract bool CanExecute(RsDocumentGroupControlPanel panel);

            protected abstract void Execute(RsDocumentGroupControlPanel panel);

            private void OnPanelArranged(object sender, EventArgs e)
            {
                UpdateCanExecute();
            }

            private void UpdateCanExecute()
            {
                bool result = false;
                if (_panel != null)
                {
                    result = CanExecute(_panel);
                }

                UpdateCanExecute(result);
            }

            private void UpdateCanExecute(bool canExecute)
            {
                // CanExecuteChanged fires only on an actual change, so arrange passes that change
                // nothing raise no event.
                if (_canExecute != canExecute)
                {
                    _canExecute = canExecute;
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }
            }

            public class Left : ShiftPanelCommand
            {
                public Left()
                {
                }

                protected override bool CanExecute(RsDocumentGroupControlPanel panel)
                {
                    return panel.HasHiddenItemsAtStart;
                }

                protected override void Execute(RsDocumentGroupControlPanel panel)
                {
                    // Scrolls one tab towards the start; it is only reachable while tabs are
                    // hidden at the start.
                    panel.FirstVisibleTab -= 1;
                }
            }

            public class Right : ShiftPanelCommand
            {
                public Right()
                {
                }

                protected override bool CanExecute(RsDocumentGroupControlPanel panel)
                {
                    return panel.HasHiddenItemsAtEnd;
                }

                protected override void Execute(RsDocumentGroupControlPanel panel)
                {
                    // Scrolls one tab towards the end; it is only reachable while tabs are hidden
                    // at the end.
                    panel.FirstVisibleTab += 1;
                }
            }
        }
        #endregion Command Implementation
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDocumentGroupControl {Class}
}
