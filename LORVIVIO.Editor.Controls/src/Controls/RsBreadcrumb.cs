/*
 * Builds and shows a path of items that starts at Root. A change of Root replaces the private
 * trail list with a new one and publishes it through the read-only TrailItemsSource. It also
 * selects the new root. HandleSelection takes a trail item container and the item it chose, then
 * defers its work to the dispatcher. There it cuts the trail back to that container's data,
 * appends the chosen item and updates SelectedItem. SelectedItem is only ever changed through
 * SetCurrentValue, and HandleSelection throws unless Root has changed at least once beforehand.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls;

#endregion // Imports

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a control for displaying a breadcrumb.
    /// </summary>
    public class RsBreadcrumb : Control
    {
        #region Routed Event Declarations
        /// <summary>
        /// CLR wrapper that adds and removes handlers on the bubbling SelectionChangedEvent routed
        /// event.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }
        #endregion // Routed Event Declarations

        #region Dependency Properties
        /// <summary>
        /// Every change of this value runs OnRootChanged, which discards the current trail and
        /// starts a new one holding only the new root.
        /// </summary>
        public static readonly DependencyProperty RootProperty;
        
        /// <summary>
        /// Its change callback is empty; the value is written internally through SetCurrentValue
        /// because the CLR setter throws.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty;

        public static readonly DependencyProperty TrailItemContainerStyleProperty;

        public static readonly DependencyProperty TrailItemContainerStyleSelectorProperty;

        public static readonly DependencyProperty TrailItemTemplateProperty;

        public static readonly DependencyProperty TrailItemTemplateSelectorProperty;

        public static readonly DependencyProperty TrailItemsSourceProperty;

        /// <summary>
        /// Holding this key is what allows TrailItemsSource to be set; outside code sees only the
        /// read-only TrailItemsSource property.
        /// </summary>
        private static readonly DependencyPropertyKey TrailItemsSourcePropertyKey;
        #endregion // Dependency Properties

        #region Private Member Variables
        /// <summary>
        /// Stays null until Root first changes from its default of null; HandleSelection throws
        /// NotSupportedException while it is null.
        /// </summary>
        private ObservableCollection<object> _currentTrail;
        /// <summary>
        /// True only while HandleSelection clears the selection of containers being cut from the
        /// trail, so that any re-entrant HandleSelection call returns at once.
        /// </summary>
        private bool _skipSelectionHandling;
        #endregion // Private Member Variables

        #region Routed Events
        public static readonly RoutedEvent SelectionChangedEvent;
        #endregion // Routed Events

        #region Static Constructor
        /// <summary>
        /// Initializes static members of the <see cref="RsBreadcrumb"/> class.
        /// </summary>
        static RsBreadcrumb()
        {
            RootProperty =
                   DependencyProperty.Register(
                       "Root",
                       typeof(object),
                       typeof(RsBreadcrumb),
                       new FrameworkPropertyMetadata(null, OnRootChanged));

            SelectedItemProperty =
                   DependencyProperty.Register(
                       "SelectedItem",
                       typeof(object),
                       typeof(RsBreadcrumb),
                       new FrameworkPropertyMetadata(null, OnSelectedItemChanged));

            TrailItemContainerStyleProperty =
                   DependencyProperty.Register(
                       "TrailItemContainerStyle",
                       typeof(Style),
                       typeof(RsBreadcrumb),
                       new FrameworkPropertyMetadata(null));

            TrailItemContainerStyleSelectorProperty =
                   DependencyProperty.Register(
                       "TrailItemContainerStyleSelector",
                       typeof(StyleSelector),
                       typeof(RsBreadcrumb),
                       new FrameworkPropertyMetadata(null));

            TrailItemsSourcePropertyKey =
                   DependencyProperty.RegisterReadOnly(
                       "TrailItemsSource",
                       typeof(IEnumerable),
                       typeof(RsBreadcrumb),
                       new FrameworkPropertyMetadata(null));

            TrailItemTemplateProperty =
                   DependencyProperty.Register(
                       "TrailItemTemplate",
                       typeof(DataTemplate),
                       typeof(RsBreadcrumb),
                       new FrameworkPropertyMetadata(null));

            TrailItemTemplateSelectorProperty =
                   DependencyProperty.Register(
                       "TrailItemTemplateSelector",
                       typeof(DataTemplateSelector),
                       typeof(RsBreadcrumb),
                       new FrameworkPropertyMetadata(null));

            TrailItemsSourceProperty = TrailItemsSourcePropertyKey.DependencyProperty;

            // Points the default style key at this type so the theme style for RsBreadcrumb is
            // used as its template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsBreadcrumb),
                new FrameworkPropertyMetadata(typeof(RsBreadcrumb)));

            SelectionChangedEvent =
                EventManager.RegisterRoutedEvent(
                    "SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RsBreadcrumb));
        }
        #endregion // Static Constructor

        #region Properties
        public object Root
        {
            get { return GetValue(RootProperty); }
            set { SetValue(RootProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            // Throws on any assignment; the control sets this value itself with SetCurrentValue,
            // which does not go through this setter.
            set { throw new NotSupportedException(); }
        }

        public Style TrailItemContainerStyle
        {
            get { return (Style)GetValue(TrailItemContainerStyleProperty); }
            set { SetValue(TrailItemContainerStyleProperty, value); }
        }

        public StyleSelector TrailItemContainerStyleSelector
        {
            get { return (StyleSelector)GetValue(TrailItemContainerStyleSelectorProperty); }
            set { SetValue(TrailItemContainerStyleSelectorProperty, value); }
        }
        
        public IEnumerable TrailItemsSource
        {
            // Has no setter; OnRootChanged sets the value through TrailItemsSourcePropertyKey.
            get { return (IEnumerable)GetValue(TrailItemsSourceProperty); }
        }

        public DataTemplate TrailItemTemplate
        {
            get { return (DataTemplate)GetValue(TrailItemTemplateProperty); }
            set { SetValue(TrailItemTemplateProperty, value); }
        }

        public DataTemplateSelector TrailItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(TrailItemTemplateSelectorProperty); }
            set { SetValue(TrailItemTemplateSelectorProperty, value); }
        }
        #endregion // Properties

        #region Methods
        internal void HandleSelection(RsBreadcrumbTrailItem source, object item)
        {
            // Ignores calls made while removed containers are having their selection cleared
            // below.
            if (_skipSelectionHandling)
            {
                return;
            }

            // Root has never changed, so there is no trail to update.
            if (_currentTrail == null)
            {
                throw new NotSupportedException();
            }

            // The work runs later at Render priority; source and item are captured now, but the
            // trail and its containers are read when the action runs.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Depends on the control template supplying a part named PART_Trail that is an
                    // ItemsControl.
                    ItemsControl trail = GetTemplateChild("PART_Trail") as ItemsControl;
                    object sourceData = trail.ItemContainerGenerator.ItemFromContainer(source);
                    // Gives -1 when the container's data is not in the trail; in that case nothing
                    // is removed.
                    int index = _currentTrail.IndexOf(sourceData);
                    if (index != -1)
                    {
                        int count = _currentTrail.Count;
                        // For example, with trail [A, B, C, D] and source holding B at index 1,
                        // count is 4, so i runs 4 then 3, removing D and then C to leave [A, B].
                        if (index + 1 < count)
                        {
                            for (int i = count; i > index + 1; i--)
                            {
                                RsBreadcrumbTrailItem trailItem =
                                    trail.ItemContainerGenerator.ContainerFromIndex(i - 1) as RsBreadcrumbTrailItem;
                                // The flag is raised around the reset so that the container's
                                // selection change does not start another pass of HandleSelection.
                                _skipSelectionHandling = true;
                                if (trailItem != null)
                                {
                                    trailItem.SetCurrentValue(RsBreadcrumbTrailItem.SelectedItemProperty, null);
                                }
                                _skipSelectionHandling = false;
                                // Entries are removed from the end so the indices still to be
                                // visited stay valid.
                                _currentTrail.RemoveAt(i - 1);
                            }
                        }
                    }

                    // When item is not null it extends the trail; continuing the example, item E
                    // gives [A, B, E] and selects E. When item is null the trail ends at the
                    // source's data and that becomes the selection.
                    if (item != null)
                    {
                        _currentTrail.Add(item);
                        SetCurrentValue(SelectedItemProperty, item);
                    }
                    else
                    {
                        SetCurrentValue(SelectedItemProperty, sourceData);
                    }
                }),
                System.Windows.Threading.DispatcherPriority.Render);
        }

        private static void OnRootChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            RsBreadcrumb breadcrumb = (RsBreadcrumb)s;
            // A new collection is made each time rather than clearing the old one; a null root
            // leaves the new trail empty.
            breadcrumb._currentTrail = new ObservableCollection<object>();
            if (e.NewValue != null)
            {
                breadcrumb._currentTrail.Add(e.NewValue);
            }

            // Must go through the key because TrailItemsSource is registered read-only.
            breadcrumb.SetValue(TrailItemsSourcePropertyKey, breadcrumb._currentTrail);
            // The new root, or null, becomes the selected item.
            breadcrumb.SetCurrentValue(SelectedItemProperty, e.NewValue);
        }

        private static void OnSelectedItemChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion // Methods
    } // RsBreadcrumb {Class}
} // LORVIVIO.Editor.Controls {Namespace}
