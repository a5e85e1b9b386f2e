/*
 * Turns mouse clicks on a Viewport2D into a geometry selection. A plain left click picks the
 * front-most non-image geometry under the cursor and makes it the only selection; a miss clears
 * the selection and reports the click position in view and world coordinates. With Left Ctrl held,
 * the press only records the geometry hit, and the release toggles that geometry in or out of the
 * selection if it is still under the cursor. A right click clears everything. Each change updates
 * both selection collections and the geometry's IsSelected flag, then raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Geometry;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Actions;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D.Controls
{
    /// <summary>
    /// Interaction logic for MouseSelectionControl.xaml
    /// </summary>
    public partial class MouseSelectionControl : ViewportUserControl
    {
        #region Members
        /// <summary>
        /// Raised after every change to the selection, carrying the geometries removed and added as
        /// object lists.
        /// </summary>
        public event NotifyCollectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Raised only when a plain left click hits no geometry, with the click position in view
        /// and world coordinates.
        /// </summary>
        public event ViewportClickEventHandler ViewportClicked;
        /// <summary>
        /// The selected geometries themselves; each one also has IsSelected set to true while it is
        /// in this collection.
        /// </summary>
        private ObservableCollection<Viewport2DGeometry> m_selectedGeometry;
        private Viewport2DGeometry m_lastPicked;
        #endregion
        #region Properties
        public ObservableCollection<Viewport2DGeometry> SelectedGeometry
        {
            get
            {
                return m_selectedGeometry;
            }
            set
            {
                m_selectedGeometry = value;
            }
        }
        /// <summary>
        /// Holds the PickData of the selected geometries. It skips geometries whose PickData is
        /// null, so it can hold fewer entries than SelectedGeometry: three selected geometries, one
        /// with null PickData, give three entries there and two here.
        /// </summary>
        public ObservableCollection<object> SelectedGeometryItems
        {
            get
            {
                return (ObservableCollection<object>)GetValue(SelectedGeometryItemsProperty);
            }
            set
            {
                ObservableCollection<object> oldValue = (ObservableCollection<object>)GetValue(SelectedGeometryItemsProperty);
                SetValue(SelectedGeometryItemsProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(SelectedGeometryItemsProperty, oldValue, value));
            }
        }
        /// <summary>
        /// The geometry hit by the last Ctrl+left press. It is only replaced when that press hits
        /// something, and the mouse-up handler compares against it so a toggle needs the press and
        /// release on the same geometry.
        /// </summary>
        private Viewport2DGeometry LastPicked
        {
            get
            {
                return m_lastPicked;
            }
            set
            {
                m_lastPicked = value;
            }
        }
        #endregion
        #region Dependency Properties
        /// <summary>
        /// Registered without metadata, so its value is null until the constructor assigns an empty
        /// collection.
        /// </summary>
        public static DependencyProperty SelectedGeometryItemsProperty = DependencyProperty.Register("SelectedGeometryItems", typeof(ObservableCollection<object>), typeof(MouseSelectionControl));
        #endregion
        #region Constructor
        public MouseSelectionControl()
        {
            InitializeComponent();
            SelectedGeometry = new ObservableCollection<Viewport2DGeometry>();
            // Goes through the property setter, so the property change is reported with a null old
            // value.
            SelectedGeometryItems = new ObservableCollection<object>();
            SelectedGeometry.CollectionChanged += new NotifyCollectionChangedEventHandler(SelectedGeometry_CollectionChanged);
        }
        #endregion
        #region Event Handling Functions
        private void OnSelectionChanged(NotifyCollectionChangedAction action, List<object> oldItems, List<object> newItems)
        {
            if (oldItems == null)
            {
                oldItems = new List<object>();
            }
            if (newItems == null)
            {
                newItems = new List<object>();
            }
            // The arguments are always built with the Replace action and both item lists. That
            // constructor needs non-null lists, which is why the null checks above put empty lists
            // in place of null.
            NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItems, oldItems);
            if (SelectionChanged != null) SelectionChanged(this, args);
        }
        private void OnViewportClicked(Point viewPosition, Point worldPosition)
        {
            if (ViewportClicked != null)
            {
                ViewportClicked(this, new ViewportClickEventArgs(viewPosition, worldPosition));
            }
        }
        private void SelectedGeometry_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //the geometry shouldn't be changed outside of this class. It makes it easier to manage the
            // change events
        }
        #endregion
        #region Override Functions
        /// <summary>
        /// Called whenever the mouse is pressed down and this user control is open. The method
        /// detects whether user control is active, checks whether the left mouse button has
        /// been clicked and then raycasts into the current geometry to see if something has
        /// been hit.
        /// </summary>
        /// <param name="sender">Viewport that has fired the event</param>
        /// <param name="e">Arguments for the left click mouse event</param>
        public override void OnManagerMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) == false)
                {
                    // Position relative to the viewport, the same view space in which
                    // HasBeenPicked tests geometry.
                    Point viewPoint = e.GetPosition(sender as Viewport2D);

                    bool foundHit = false;
                    // Walks GeometrySource from its end, so later items are tested before earlier
                    // ones and the first hit wins. Viewport2DImage items are skipped and can never
                    // be selected by clicking.
                    foreach (Viewport2DGeometry geometry in (sender as Viewport2D).GeometrySource.Reverse())
                    {
                        if (!(geometry is Viewport2DImage))
                        {
                            if (geometry.HasBeenPicked(viewPoint, sender as Viewport2D))
                            {
                                // Brackets the clear-and-add sequence on both collections, closed
                                // by the matching EndUpdate calls below.
                                SelectedGeometry.BeginUpdate();
                                SelectedGeometryItems.BeginUpdate();

                                // Collects the previous selection and clears each IsSelected flag
                                // before the collections are emptied, so the event can report what
                                // was removed.
                                List<object> oldItems = new List<object>();
                                foreach (Viewport2DGeometry oldGeometry in SelectedGeometry)
                                {
                                    oldGeometry.IsSelected = false;
                                    oldItems.Add(oldGeometry);
                                }
                                SelectedGeometry.Clear();
                                SelectedGeometryItems.Clear();
                                geometry.IsSelected = true;
                                SelectedGeometry.Add(geometry);
                                // A geometry without PickData is still selected but adds nothing
                                // to SelectedGeometryItems.
                                if (geometry.PickData != null) SelectedGeometryItems.Add(geometry.PickData);

                                SelectedGeometry.EndUpdate();
                                SelectedGeometryItems.EndUpdate();

                                List<object> newItems = new List<object>();
                                newItems.Add(geometry);
                                // Every branch raises SelectionChanged. With one earlier
                                // selection, oldItems holds that geometry and newItems the new
                                // one; with none, oldItems is empty. The event carries a Replace
                                // action in each case.
                                if (oldItems.Count > 0)
                                {
                                    if (oldItems.Count == 1)
                                    {
                                        OnSelectionChanged(NotifyCollectionChangedAction.Add, oldItems, newItems);
                                    }
                                    else
                                    {
                                        OnSelectionChanged(NotifyCollectionChangedAction.Reset, oldItems, newItems);
                                    }
                                }
                                else
                                {
                                    OnSelectionChanged(NotifyCollectionChangedAction.Add, oldItems, newItems);
                                }
                                // Debug.Print calls are compiled only into debug builds.
                                Debug.Print("Geometry has been picked - \"{0}\" - {1} items selected", geometry.Name, SelectedGeometry.Count);

                                foundHit = true;
                                // Stops at the first hit so only one geometry becomes selected.
                                break;
                            }
                        }
                    }
                    // A miss clears the whole selection. SelectionChanged is raised only if
                    // something was selected before, but ViewportClicked is raised on every miss.
                    if (foundHit == false)
                    {
                        List<object> items = new List<object>();
                        foreach (Viewport2DGeometry geometry in SelectedGeometry)
                        {
                            geometry.IsSelected = false;
                            items.Add(geometry);
                        }

                        SelectedGeometry.Clear();
                        SelectedGeometryItems.Clear();

                        if (items.Count > 0)
                        {
                            OnSelectionChanged(NotifyCollectionChangedAction.Remove, items, null);
                        }
                        Debug.Print("No geometry has been picked - {0} items selected", SelectedGeometry.Count);

                        // ViewToWorld converts the view position into world coordinates for the
                        // click event.
                        Point worldPoint = (sender as Viewport2D).ViewToWorld(viewPoint);
                        OnViewportClicked(viewPoint, worldPoint);
                    }
                }
                else
                {
                    // With Left Ctrl held, the press changes nothing. It only remembers the
                    // geometry hit, and OnManagerMouseUp applies the toggle.
                    Point viewPoint = e.GetPosition(sender as Viewport2D);
                    foreach (Viewport2DGeometry geometry in (sender as Viewport2D).GeometrySource.Reverse())
                    {
                        if (!(geometry is Viewport2DImage))
                        {
                            if (geometry.HasBeenPicked(viewPoint, sender as Viewport2D))
                            {
                                LastPicked = geometry;
                                break;
                            }
                        }
                    }
                }
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // The right button clears the selection whether or not the cursor is over a
                // geometry, and it does not raise ViewportClicked.
                List<object> oldGeometry = new List<object>();
                foreach (Viewport2DGeometry geometry in SelectedGeometry)
                {
                    geometry.IsSelected = false;
                    oldGeometry.Add(geometry);
                }
                SelectedGeometry.Clear();
                SelectedGeometryItems.Clear();

                if (oldGeometry.Count > 0)
                {
                    OnSelectionChanged(NotifyCollectionChangedAction.Remove, oldGeometry, null);
                }
                Debug.Print("Selection has been cleared - {0} items selected", SelectedGeometry.Count);
            }
        }
        /// <summary>
        /// Called whenever the mouse button is released and this user control is open. The method
        /// detects whether user control is active, checks whether the left mouse button has
        /// been clicked, checks that the control key is pressed and then raycasts into the
        /// current geometry to see if something has been hit. If a hit occurs the selected
        /// item is added to the currently selected geometry list.
        /// </summary>
        /// <param name="sender">Viewport that has fired the event</param>
        /// <param name="e">Arguments for the left click mouse event</param>
        public override void OnManagerMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The toggle runs when Left Ctrl is down at release or when more than one geometry
                // is already selected.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || SelectedGeometry.Count > 1)
                {
                    Point viewPoint = e.GetPosition(sender as Viewport2D);
                    foreach (Viewport2DGeometry geometry in (sender as Viewport2D).GeometrySource.Reverse())
                    {
                        if (!(geometry is Viewport2DImage))
                        {
                            // Only LastPicked is considered, and only if it is still under the
                            // cursor at release. A release over some other geometry, or off
                            // LastPicked, leaves the selection unchanged.
                            if (geometry == LastPicked)
                            {
                                if (geometry.HasBeenPicked(viewPoint, sender as Viewport2D))
                                {
                                    // Toggles membership. Removal clears IsSelected and drops the
                                    // PickData entry, while adding does the reverse, so the two
                                    // collections stay in step.
                                    if (SelectedGeometry.Contains(geometry))
                                    {
                                        geometry.IsSelected = false;
                                        SelectedGeometry.Remove(geometry);
                                        if (geometry.PickData != null) SelectedGeometryItems.Remove(geometry.PickData);
                                        List<object> removeItems = new List<object>();
                                        removeItems.Add(geometry);
                                        // A removal raises the event with one geometry in the
                                        // removed list and an empty added list.
                                        OnSelectionChanged(NotifyCollectionChangedAction.Remove, removeItems, null);
                                    }
                                    else
                                    {
                                        geometry.IsSelected = true;
                                        SelectedGeometry.Add(geometry);
                                        if (geometry.PickData != null) SelectedGeometryItems.Add(geometry.PickData);
                                        List<object> addItems = new List<object>();
                                        addItems.Add(geometry);
                                        // An addition raises the event with an empty removed list
                                        // and this geometry in the added list.
                                        OnSelectionChanged(NotifyCollectionChangedAction.Add, null, addItems);
                                    }

                                    Debug.Print("Geometry has been picked with multiselection - \"{0}\" - {1} items selected", geometry.Name, SelectedGeometry.Count);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        public override void RegisterActionsWithManager(ActionManager manager)
        {
            // Asks the manager for both press and release events, since a Ctrl toggle begins on
            // the press and is completed on the release.
            manager.RegisterMouseCommand(this, MouseEvents.Mouse_Down | MouseEvents.Mouse_Up);
        }
        #endregion
    }
}
