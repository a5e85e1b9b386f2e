using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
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
    /// Shows all of the bugs in a bugstar mission.
    /// </summary>
    public class BugsInMissionOverlay : BugstarOverlayBase
    {
        #region Fields
        private IEnumerable<Mission> _missions;

        private Mission _selectedMission;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="BugsInMissionOverlay" /> class.
        /// </summary>
        /// <param name="creationArgs"></param>
        public BugsInMissionOverlay(OverlayCreationArgs creationArgs)
            : base(creationArgs)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Gets the collection of different missions that are available to the currently
        /// selected project.
        /// </summary>
        public IEnumerable<Mission> Missions
        {
            get { return _missions; }
            private set { SetUndoableProperty(ref _missions, value, "Missions"); }
        }

        /// <summary>
        /// Gets the overlay specific options to display in the options window.
        /// </summary>
        public override FrameworkElement OverlayDetailsControl
        {
            get { return new OverlayDetails.BugsInMissionDetails(); }
        }

        /// <summary>
        /// Gets and sets the most recently selected mission from the list of possible missions
        /// that are available on bugstar.
        /// </summary>
        public Mission SelectedMission
        {
            get { return _selectedMission; }
            set
            {
                if (SetUndoableProperty(ref _selectedMission, value, "SelectedMission"))
                {
                    OnSelectedMissionChanged();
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
            // Missions are loaded here so the details list has entries before anything is chosen.
            UpdateMissions();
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
            // The list is filled before the saved mission name is matched against it.
            UpdateMissions();

            // A missing element fails the whole load. An unknown name only logs a warning.
            XElement missionElement = settingsElement.Element("Mission");
            if (missionElement == null)
            {
                throw new OverlayTemplateFormatException("Mission");
            }

            // Names must match exactly, and the first wins on repeats. The field is set directly,
            // so loading records no undo step.
            _selectedMission = _missions.FirstOrDefault(item => item.Name == missionElement.Value);
            if (_selectedMission == null)
            {
                log.Warning("The '{0}' mission can't be found in the list returned from bugstar.  Clearing the selected mission and continuing load.", missionElement.Value);
            }

            // Runs even when nothing matched, which leaves the overlay empty.
            OnSelectedMissionChanged();
        }
        
        /// <summary>
        /// When the selected mission has changed this method is called to update the
        /// layers shown.
        /// </summary>
        protected void OnSelectedMissionChanged()
        {
            // Cleared first so that having no mission shows nothing.
            Layers.Clear();
            if (SelectedMission == null)
            {
                return;
            }

            Layer layer = new Layer("Bug markers", true, true);
            // Fields are named here in a comma list, unlike the BugField array the group overlay
            // uses. Only X and Y are used for the map position.
            IList<Bug> bugs = SelectedMission.GetBugs("Id,Summary,X,Y,Z");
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

        /// <summary>
        /// Is called when the selected project has changed.
        /// </summary>
        protected override void OnSelectedProjectChanged()
        {
            // Cleared through the property before the list is replaced, so a mission from the old
            // project is not kept.
            SelectedMission = null;
            base.OnSelectedProjectChanged();
            UpdateMissions();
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
            string missionName = null;
            if (_selectedMission != null)
            {
                missionName = _selectedMission.Name;
            }

            // With no selection this writes an empty Mission element, which still passes the
            // presence check on load.
            element.Add(new XElement("Mission", missionName));
            return element;
        }

        /// <summary>
        /// Updates the collection of missions for the currently selected project.
        /// Clearing the current mission if we no longer need it.
        /// </summary>
        private void UpdateMissions()
        {
            IEnumerable<Mission> missions;
            if (this.SelectedProject != null)
            {
                // Missions are taken from the project itself, while groups and searches come from
                // its current user.
                missions = this.SelectedProject.Missions;
            }
            else
            {
                missions = Enumerable.Empty<Mission>();
            }

            this.Missions = missions;
            // The sort goes on the default collection view used by bindings. The collection keeps
            // its own order.
            ICollectionView missionsDefaultView = CollectionViewSource.GetDefaultView(this.Missions);
            missionsDefaultView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.Bugstar.Overlays.BugsInMissionOverlay {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.Overlays {Namespace}
