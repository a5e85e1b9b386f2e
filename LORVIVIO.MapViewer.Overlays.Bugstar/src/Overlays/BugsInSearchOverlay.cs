using System;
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
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Interop.Bugstar.Search;
using Point = System.Windows.Point;
using Polygon = LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Polygon;

namespace LORVIVIO.MapViewer.Overlays.Bugstar.Overlays
{
    /// <summary>
    /// Shows all of the bugs in a bugstar search.
    /// </summary>
    public class BugsInSearchOverlay : BugstarOverlayBase
    {
        #region Fields
        private IEnumerable<Search> _searches;

        private Search _selectedSearch;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="BugsInSearchOverlay" /> class.
        /// </summary>
        /// <param name="creationArgs"></param>
        public BugsInSearchOverlay(OverlayCreationArgs creationArgs)
            : base(creationArgs)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Gets the collection of different searches that are available to the currently
        /// selected user.
        /// </summary>
        public IEnumerable<Search> Searches
        {
            get { return _searches; }
            private set { SetUndoableProperty(ref _searches, value, "Searches"); }
        }

        /// <summary>
        /// Gets the overlay specific options to display in the options window.
        /// </summary>
        public override FrameworkElement OverlayDetailsControl
        {
            get { return new OverlayDetails.BugsInSearchDetails(); }
        }

        /// <summary>
        /// Gets and sets the most recently selected search from the list of possible searches
        /// that are available on bugstar.
        /// </summary>
        public Search SelectedSearch
        {
            get { return _selectedSearch; }
            set
            {
                if (SetUndoableProperty(ref _selectedSearch, value, "SelectedSearch"))
                {
                    OnSelectedSearchChanged();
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
            // Searches are loaded here so the details list has entries before anything is chosen.
            UpdateSearches();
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
            // The list is filled before the saved search name is matched against it.
            UpdateSearches();

            // A missing element fails the whole load. An unknown name only logs a warning.
            XElement searchElement = settingsElement.Element("Search");
            if (searchElement == null)
            {
                throw new OverlayTemplateFormatException("Search");
            }

            // An empty element, which is what saving writes when no search is selected, skips the
            // lookup, the warning and the redraw.
            if (!string.IsNullOrEmpty(searchElement.Value))
            {
                // Names must match exactly, and the first wins on repeats. The field is set
                // directly, so loading records no undo step.
                _selectedSearch = _searches.FirstOrDefault(item => item.Name == searchElement.Value);
                if (_selectedSearch == null)
                {
                    log.Warning("The '{0}' search can't be found in the list returned from bugstar.  Clearing the selected search and continuing to load.", searchElement.Value);
                }

                // Runs even when nothing matched, which leaves the overlay empty.
                OnSelectedSearchChanged();
            }
        }
        
        /// <summary>
        /// When the selected search has changed this method is called to update the
        /// layers shown.
        /// </summary>
        protected void OnSelectedSearchChanged()
        {
            // Cleared first so that having no search shows nothing.
            Layers.Clear();
            if (SelectedSearch == null)
            {
                return;
            }

            Layer layer = new Layer("Bug markers", true, true);
            // Only X and Y of each bug are used for the map position. Summary becomes the tooltip.
            IList<Bug> bugs = SelectedSearch.GetBugs("Id,Summary,X,Y,Z");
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
            // Cleared through the property before the list is replaced, so a search from the old
            // project is not kept.
            SelectedSearch = null;
            base.OnSelectedProjectChanged();
            UpdateSearches();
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
            string searchName = null;
            if (_selectedSearch != null)
            {
                searchName = _selectedSearch.Name;
            }

            // With no selection this writes an empty Search element, which load accepts and then
            // skips.
            element.Add(new XElement("Search", searchName));
            return element;
        }

        /// <summary>
        /// Updates the collection of searches for the currently selected user
        /// in the selected project.  Clearing the current search if we no longer
        /// need it.
        /// </summary>
        private void UpdateSearches()
        {
            IEnumerable<Search> searches;
            if (this.SelectedProject != null)
            {
                User currentUser = this.SelectedProject.CurrentUser;
                // Searches come from the current user of the selected project.
                searches = currentUser.PerformSearch(SearchType.PublicSearch);
            }
            else
            {
                searches = Enumerable.Empty<Search>();
            }

            this.Searches = searches;
            // The sort goes on the default collection view used by bindings. The collection keeps
            // its own order.
            ICollectionView searchesDefaultView = CollectionViewSource.GetDefaultView(this.Searches);
            searchesDefaultView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.Bugstar.Overlays.BugsInSearchOverlay {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.Overlays {Namespace}
