using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor.Controls.MapViewport;
using LORVIVIO.Editor.Controls.MapViewport.OverlayComponents;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Game;
using LORVIVIO.Interop.Bugstar.Search;
using Point = System.Windows.Point;
using Polygon = LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Polygon;

namespace LORVIVIO.MapViewer.Overlays.Bugstar.Overlays
{
    /// <summary>
    /// Shows all of the bugs in a bugstar group.
    /// </summary>
    public class BugsInGroupOverlay : BugstarOverlayBase
    {
        #region Fields
        /// <summary>
        /// Fields requested for every bug of the selected group, fetched in one call on each
        /// redraw.
        /// </summary>
        private static readonly BugField[] _bugstarRequestFields = new[] { BugField.Id, BugField.Location, BugField.Grid, BugField.Summary, BugField.State };
        /// <summary>
        /// Alpha 128 of 255 makes the tint about half transparent so the map stays visible
        /// underneath. Green marks a grid with no open bugs.
        /// </summary>
        private static readonly System.Windows.Media.Color _fixedColor = Color.FromArgb(128, 0, 255, 0);
        /// <summary>
        /// Static, so every instance of this overlay shares this brush.
        /// </summary>
        private static readonly Brush _fixedBrush = new SolidColorBrush(_fixedColor);
        /// <summary>
        /// Red at the same half alpha marks a grid with at least one open bug.
        /// </summary>
        private static readonly System.Windows.Media.Color _openColor = Color.FromArgb(128, 255, 0, 0);
        private static readonly Brush _openBrush = new SolidColorBrush(_openColor);
        private IEnumerable<MapGrid> _containers;
        private bool _groupByContainer;
        private IEnumerable<Group> _groups;
        private Group _selectedGroup;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="BugsInGroupOverlay" /> class.
        /// </summary>
        /// <param name="creationArgs"></param>
        public BugsInGroupOverlay(OverlayCreationArgs creationArgs)
            : base(creationArgs)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Gets the collection of different containers that are available to the currently selected
        /// project.
        /// </summary>
        private IEnumerable<MapGrid> Containers
        {
            get { return _containers; }
            set
            {
                SetUndoableProperty(ref _containers, value, "Containers");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether bugtar response should be group by there container
        /// when calculating what to display.
        /// </summary>
        public bool GroupByContainer
        {
            get { return _groupByContainer; }
            set
            {
                // Layers are rebuilt only when the setter reports a change, so setting the same
                // value again does not fetch the bugs again.
                if (SetUndoableProperty(ref _groupByContainer, value, "GroupByContainer"))
                {
                    OnSelectedGroupChanged();
                }
            }
        }

        /// <summary>
        /// Gets the collection of different groups that are available to the currently
        /// selected user.
        /// </summary>
        public IEnumerable<Group> Groups
        {
            get { return _groups; }
            private set { SetUndoableProperty(ref _groups, value, "Groups"); }
        }

        /// <summary>
        /// Gets the overlay specific options to display in the options window.
        /// </summary>
        public override FrameworkElement OverlayDetailsControl
        {
            get { return new OverlayDetails.BugsInGroupDetails(); }
        }

        /// <summary>
        /// Gets and sets the most recently selected group from the list of possible groups
        /// that are available on bugstar.
        /// </summary>
        public Group SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                if (SetUndoableProperty(ref _selectedGroup, value, "SelectedGroup"))
                {
                    OnSelectedGroupChanged();
                }
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Is called one time only when the overlay is first created. This is
        /// different from the constructor as the constructor can be called
        /// multiple times and due to the design of the argument passed into
        /// the constructor there is a limit to what can be initialised in
        /// the constructor.
        /// </summary>
        /// <param name="log">
        /// An initialised ILog object to use if this overlay need to log out
        /// any error, warning or message at this stage.
        /// </param>
        public override void Initialise(ILog log)
        {
            base.Initialise(log);
            // Both lists are filled here because a redraw with grouping on reads the containers.
            UpdateGroups();
            UpdateContainers();
        }

        /// <summary>
        /// This is called from the constructor when a xml element has been
        /// passed into the overlay arguments object. This can be overriden
        /// to provide saveable settings for a custom overlay. This method is
        /// only intended to set it's reference properties and not to register
        /// for settings changed events as this is later on intialised in the
        /// constructor.
        /// </summary>
        /// <param name="settingsElement">
        /// The xml element that was provided to the constructor for this object.
        /// </param>
        /// <param name="log">
        /// An initialised log object that the implementing object should log
        /// any errors to should they occur during the initialisation.
        /// </param>
        protected override void InitialiseSettings(XElement settingsElement, ILog log)
        {
            base.InitialiseSettings(settingsElement, log);
            // The lists are filled before the saved group name is matched against them and before
            // the final redraw.
            UpdateGroups();
            UpdateContainers();

            // A missing element fails the whole load. An element naming an unknown group only logs
            // a warning and leaves no group selected.
            XElement groupElement = settingsElement.Element("Group");
            if (groupElement == null)
            {
                throw new OverlayTemplateFormatException("Group");
            }

            // Names must match exactly, and the first wins when names repeat. The field is set
            // directly, so loading records no undo step and draws nothing yet.
            _selectedGroup = _groups.FirstOrDefault(item => item.Name == groupElement.Value);
            if (_selectedGroup == null)
            {
                log.Warning("The '{0}' group can't be found in the list returned from bugstar.  Clearing the selected group and continuing load.", groupElement.Value);
            }

            // A missing element fails the load, just as a missing group element does.
            XElement groupingElement = settingsElement.Element("GroupByContainer");
            if (groupingElement == null)
            {
                throw new OverlayTemplateFormatException("GroupByContainer");
            }

            // Accepts "true" or "false" in any case, which is what saving writes. Any other text
            // throws FormatException.
            _groupByContainer = Boolean.Parse(groupingElement.Value);
            // A single redraw, run once both the group and the grouping flag have been read.
            OnSelectedGroupChanged();
        }
        
        /// <summary>
        /// When the selected group has changed this method is called to update the
        /// layers shown.
        /// </summary>
        protected void OnSelectedGroupChanged()
        {
            // Cleared first so that having no group leaves the overlay empty.
            Layers.Clear();
            if (SelectedGroup == null)
            {
                return;
            }

            IList<Bug> bugs = SelectedGroup.GetBugs(_bugstarRequestFields);
            if (_groupByContainer)
            {
                // Grid ids must be unique; ToDictionary throws on a repeated id.
                IDictionary<uint, MapGrid> containers = _containers.ToDictionary(item => item.Id);
                Layer containerLayer = new Layer("Container outlines", true, true);
                Layer labelsLayer = new Layer("Container labels", false, true);
                // Each grid gets one polygon and one label, however many bugs share it.
                foreach (IGrouping<uint, Bug> bugGrouping in bugs.GroupBy(item => item.Grid))
                {
                    MapGrid container;
                    // Bugs whose grid is not in the current background's grid list are skipped and
                    // drawn nowhere.
                    if (!containers.TryGetValue(bugGrouping.Key, out container))
                    {
                        continue;
                    }

                    // A grid shows green only when none of its bugs is open. A single open bug
                    // turns it red.
                    bool allBugsFixed = !bugGrouping.Any(bug => bug.IsOpen);
                    Point center = this.CalculateGridCenter(container);
                    Text text = new Text(container.Name, center, PositionOrigin.Center);
                    text.ScaleFactor = 1.0 / 3.0;
                    labelsLayer.Components.Add(text);

                    // Construct the overlay polygon.
                    Polygon overlayPolygon = new Polygon(container.Points.Select(item => new Point(item.X, item.Y)));
                    overlayPolygon.FillBrush = allBugsFixed ? _fixedBrush : _openBrush;
                    containerLayer.Components.Add(overlayPolygon);
                }

                this.Layers.Add(containerLayer);
                this.Layers.Add(labelsLayer);
            }
            else
            {
                // Without grouping, each bug gets its own marker at its X and Y, whatever grid it
                // is in.
                Layer layer = new Layer("Bug markers", true, true);
                foreach (Bug bug in bugs)
                {
                    Ellipse ellipse = new Ellipse(new Point(bug.Location.X, bug.Location.Y), 10, 10);
                    ellipse.FillBrush = System.Windows.Media.Brushes.Red;
                    ellipse.LeftMouseDownCommand = base.SelectBugCommand;
                    ellipse.ScaleFactor = 1.0 / 3.0;
                    ellipse.Tag = bug;
                    ellipse.ToolTip = bug.Summary;
                    layer.Components.Add(ellipse);
                }

                Layers.Add(layer);
            }
        }

        /// <summary>
        /// Is called when the selected project has changed.
        /// </summary>
        protected override void OnSelectedProjectChanged()
        {
            // Cleared through the property so the layers are emptied before the lists are replaced
            // with those of the new project.
            SelectedGroup = null;
            base.OnSelectedProjectChanged();
            UpdateGroups();
            UpdateContainers();
        }

        /// <summary>
        /// This is called every time the overlay settings are save and this method returns
        /// the new xml element for the overlay to be saved in the template file instead
        /// of the old one, if one was already loaded.
        /// </summary>
        /// <param name="name">
        /// The name that the xml element should be called when this overlay settings are
        /// to be saved.
        /// </param>
        /// <returns>
        /// A new instance of a xml element that represents this overlays settings in the
        /// template file.
        /// </returns>
        protected override XElement SettingsToXElement(string name)
        {
            XElement element = base.SettingsToXElement(name);
            string groupName = null;
            if (_selectedGroup != null)
            {
                groupName = _selectedGroup.Name;
            }

            // With no selection this writes an empty Group element, which still passes the
            // presence check on load.
            element.Add(new XElement("Group", groupName));
            element.Add(new XElement("GroupByContainer", _groupByContainer));
            return element;
        }

        /// <summary>
        /// Updates the collection of containers used by this overlay.
        /// </summary>
        private void UpdateContainers()
        {
            IEnumerable<MapGrid> containers;
            // Grids come only from a Bugstar background. Any other background gives none, and
            // grouping then draws nothing.
            BugstarMapBackgroundImage bugstarBackgroundImage = this.SelectedBackgroundImage as BugstarMapBackgroundImage;
            if (bugstarBackgroundImage != null)
            {
                containers = bugstarBackgroundImage.Map.Grids;
            }
            else
            {
                containers = Enumerable.Empty<MapGrid>();
            }
            
            Containers = containers;
        }

        /// <summary>
        /// Updates the collection of groups for the currently selected user
        /// in the selected project.  Clearing the current group if we no longer
        /// need it.
        /// </summary>
        private void UpdateGroups()
        {
            IEnumerable<Group> groups;
            if (this.SelectedProject != null)
            {
                groups = this.SelectedProject.CurrentUser.Groups;
            }
            else
            {
                groups = Enumerable.Empty<Group>();
            }

            this.Groups = groups;
            // The sort goes on the default collection view that WPF bindings use. Lists show
            // groups by name while the collection keeps its own order.
            ICollectionView groupsDefaultView = CollectionViewSource.GetDefaultView(this.Groups);
            groupsDefaultView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.Bugstar.Overlays.BugsInGroupOverlay {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.Overlays {Namespace}
