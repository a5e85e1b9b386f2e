using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a control that can display document items within a single tabbed control.
    /// </summary>
    public class RsDocumentWell : TabControl
    {
        #region Fields
        /// <summary>
        /// The field used for the <see cref="IsActiveProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty;

        /// <summary>
        /// The field used for the <see cref="DropDownListItemContainerStyle"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty DropDownListItemContainerStyleProperty;

        /// <summary>
        /// The field used for the <see cref="DropDownListItemContainerStyleSelector"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownListItemContainerStyleSelectorProperty;

        /// <summary>
        /// The field used for the <see cref="DropDownListItemTemplate"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty DropDownListItemTemplateProperty;

        /// <summary>
        /// The field used for the <see cref="DropDownListItemTemplateSelector"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty DropDownListItemTemplateSelectorProperty;

        /// <summary>
        /// The command that will shift the tabs one to the left.
        /// </summary>
        private static RoutedUICommand _shiftLeftCommand;

        /// <summary>
        /// The command that will shift the tabs one to the right.
        /// </summary>
        private static RoutedUICommand _shiftRightCommand;

        /// <summary>
        /// The <see cref="RsDocumentWellTabPanel"/> child item.
        /// </summary>
        private RsDocumentWellTabPanel _panel;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentWell"/> class.
        /// </summary>
        static RsDocumentWell()
        {
            Type ownerType = typeof(RsDocumentWell);
            // Registered as attached and inheritable so one value set on the well flows down to
            // its tabs and their content. Elements can still read it through GetIsActive without
            // being an RsDocumentWell, and anything without a local or inherited value reads true.
            IsActiveProperty =
                DependencyProperty.RegisterAttached(
                    "IsActive",
                    typeof(bool),
                    ownerType,
                    new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));
            DropDownListItemContainerStyleProperty =
                DependencyProperty.Register(
                    "DropDownListItemContainerStyle",
                    typeof(Style),
                    ownerType);
            DropDownListItemContainerStyleSelectorProperty =
                DependencyProperty.Register(
                    "DropDownListItemContainerStyleSelector",
                    typeof(StyleSelector),
                    ownerType);
            DropDownListItemTemplateProperty =
                DependencyProperty.Register("DropDownListItemTemplate", typeof(DataTemplate), ownerType);
            DropDownListItemTemplateSelectorProperty =
                DependencyProperty.Register("DropDownListItemTemplateSelector", typeof(DataTemplateSelector), ownerType);
            // Points the default style lookup at this type, so a theme style keyed on
            // RsDocumentWell is used in place of the TabControl style.
            DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));

            // Class bindings make every instance answer the shift commands without each one adding
            // its own binding. The handlers are static, so they recover the instance from the
            // sender.
            CommandManager.RegisterClassCommandBinding(
                ownerType,
                new CommandBinding(
                    ShiftLeftCommand,
                    new ExecutedRoutedEventHandler(OnShiftLeft),
                    new CanExecuteRoutedEventHandler(CanShiftLeft)));
            CommandManager.RegisterClassCommandBinding(
                ownerType,
                new CommandBinding(
                    ShiftRightCommand,
                    new ExecutedRoutedEventHandler(OnShiftRight),
                    new CanExecuteRoutedEventHandler(CanShiftRight)));
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the command that will shift the tabs one to the left.
        /// </summary>
        public static RoutedUICommand ShiftLeftCommand
        {
            get
            {
                RoutedUICommand ret = null;
                // Created on first use and then reused, so every binding and caller shares one
                // command instance. The getter is not locked, so two threads reading it at the
                // same moment could each create an instance.
                if ((ret = _shiftLeftCommand) == null)
                {
                    ret = _shiftLeftCommand = new RoutedUICommand();
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets the command that will shift the tabs one to the right.
        /// </summary>
        public static RoutedUICommand ShiftRightCommand
        {
            get
            {
                RoutedUICommand ret = null;
                // Same lazy creation as ShiftLeftCommand.
                if ((ret = _shiftRightCommand) == null)
                {
                    ret = _shiftRightCommand = new RoutedUICommand();
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets or sets the view style for ItemContainers in the drop-down portion.
        /// </summary>
        public Style DropDownListItemContainerStyle
        {
            get
            {
                return (Style)this.GetValue(DropDownListItemContainerStyleProperty);
            }

            set
            {
                this.SetValue(DropDownListItemContainerStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the StyleSelector for ItemContainers in the drop-down portion.
        /// </summary>
        public StyleSelector DropDownListItemContainerStyleSelector
        {
            get
            {
                return (StyleSelector)this.GetValue(DropDownListItemContainerStyleSelectorProperty);
            }

            set
            {
                this.SetValue(DropDownListItemContainerStyleSelectorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate for the item view in the drop-down portion.
        /// </summary>
        public DataTemplate DropDownListItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(DropDownListItemTemplateProperty);
            }

            set
            {
                this.SetValue(DropDownListItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplateSelector that provides the DataTemplate for the item view
        /// in the drop-down portion.
        /// </summary>
        public DataTemplateSelector DropDownListItemTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)this.GetValue(DropDownListItemTemplateSelectorProperty);
            }

            set
            {
                this.SetValue(DropDownListItemTemplateSelectorProperty, value);
            }
        }

        /// <summary>
        /// Gets the <see cref="RsDocumentWellTabPanel"/> object that represents the panel that
        /// lays out the tab items.
        /// </summary>
        protected internal RsDocumentWellTabPanel TabPanel
        {
            get { return _panel; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the specified element is active.
        /// </summary>
        /// <param name="element">
        /// The element to get whether it is active for.
        /// </param>
        /// <returns>
        /// True if the specified element is active; otherwise, false.
        /// </returns>
        public static bool GetIsActive(DependencyObject element)
        {
            return (bool)element.GetValue(IsActiveProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the specified element is active.
        /// </summary>
        /// <param name="element">
        /// The element to set whether it is active for.
        /// </param>
        /// <param name="value">
        /// The value to assign to element.
        /// </param>
        public static void SetIsActive(DependencyObject element, bool value)
        {
            element.SetValue(IsActiveProperty, value);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal
        /// processes (such as a rebuilding layout pass) call
        /// <see cref="FrameworkElement.ApplyTemplate()"/>. In simplest terms, this means the method
        /// is called just before a UI element displays in an application. For more information,
        /// see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The panel is optional. If the template has no part of this name or type, the field
            // stays null and the shift commands and selection scrolling do nothing.
            _panel = this.GetTemplateChild("PART_TabPanel") as RsDocumentWellTabPanel;
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns>
        /// The element that is used to display the given item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Items that are not already RsDocumentWellItem are wrapped in one, so every tab
            // container is of that type.
            return new RsDocumentWellItem();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">
        /// The object to check.
        /// </param>
        /// <returns>
        /// true if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RsDocumentWellItem;
        }

        /// <summary>
        /// Invoked when the Items property changes.
        /// </summary>
        /// <param name="e">
        /// Information about the change.
        /// </param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Closes an open drop-down list whenever the document collection changes, so the list
            // is not left open over items that were added or removed. The lookup happens on each
            // change rather than being cached, and a template without this part is ignored.
            ComboBox comboBox = this.GetTemplateChild("PART_DropDownList") as ComboBox;
            if (comboBox != null)
            {
                comboBox.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Called when a <see cref="TabItem"/> is selected.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Scrolls the strip so the newly selected tab is shown. This is skipped before the
            // template is applied.
            if (_panel != null)
            {
                _panel.EnsureSelectionIsVisible();
            }
        }

        /// <summary>
        /// Determines whether the shift left command can currently be executed.
        /// </summary>
        /// <param name="s">
        /// The object who is raising the event that is causing this method to be called.
        /// </param>
        /// <param name="args">
        /// Information about the execute request routed event.
        /// </param>
        private static void CanShiftLeft(object s, CanExecuteRoutedEventArgs args)
        {
            // The sender is always an RsDocumentWell here, since the binding is registered only
            // for this class. The command is disabled until a template has supplied the tab panel,
            // and then only while tabs are hidden before the first visible one.
            RsDocumentWell documentWell = (RsDocumentWell)s;
            if (documentWell._panel == null || !documentWell._panel.HasHiddenItemsAtStart)
            {
                args.CanExecute = false;
            }
            else
            {
                args.CanExecute = true;
            }
        }

        /// <summary>
        /// Determines whether the shift right command can currently be executed.
        /// </summary>
        /// <param name="s">
        /// The object who is raising the event that is causing this method to be called.
        /// </param>
        /// <param name="args">
        /// Information about the execute request routed event.
        /// </param>
        private static void CanShiftRight(object s, CanExecuteRoutedEventArgs args)
        {
            // Mirrors CanShiftLeft for hidden tabs after the last visible one. With no panel, or
            // nothing hidden at the end, the command stays disabled.
            RsDocumentWell documentWell = (RsDocumentWell)s;
            if (documentWell._panel == null || !documentWell._panel.HasHiddenItemsAtEnd)
            {
                args.CanExecute = false;
            }
            else
            {
                args.CanExecute = true;
            }
        }

        /// <summary>
        /// Called when the shift left command is executed.
        /// </summary>
        /// <param name="s">
        /// The object who is raising the event that is causing this method to be called.
        /// </param>
        /// <param name="args">
        /// Information about the execute request routed event.
        /// </param>
        private static void OnShiftLeft(object s, ExecutedRoutedEventArgs args)
        {
            RsDocumentWell documentWell = (RsDocumentWell)s;
            // The same check as CanShiftLeft is repeated because a command can be executed without
            // a prior can-execute query.
            if (documentWell._panel == null || !documentWell._panel.HasHiddenItemsAtStart)
            {
                return;
            }

            // Steps back one tab only when the panel reports hidden tabs before the first visible
            // one, so the index is not decremented below the start by this path. The timer is
            // started before the new layout is requested, and the measure pass then lays the strip
            // out from the new first tab.
            documentWell._panel.FirstVisibleTab--;
            documentWell._panel.StartPreventerTimer();
            documentWell._panel.InvalidateMeasure();
        }

        /// <summary>
        /// Called when the shift right command is executed.
        /// </summary>
        /// <param name="s">
        /// The object who is raising the event that is causing this method to be called.
        /// </param>
        /// <param name="args">
        /// Information about the execute request routed event.
        /// </param>
        private static void OnShiftRight(object s, ExecutedRoutedEventArgs args)
        {
            RsDocumentWell documentWell = (RsDocumentWell)s;
            // The same check as CanShiftRight is repeated for the same reason.
            if (documentWell._panel == null || !documentWell._panel.HasHiddenItemsAtEnd)
            {
                return;
            }

            // Advances one tab only when the panel reports hidden tabs past the end. As with
            // shifting left, the panel is told to start its timer and then re-measure, because
            // changing the first visible tab alone does not trigger a new layout here.
            documentWell._panel.FirstVisibleTab++;
            documentWell._panel.StartPreventerTimer();
            documentWell._panel.InvalidateMeasure();
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.Controls
