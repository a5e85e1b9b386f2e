using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor;
using Component = LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Component;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Game;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.MapViewer.Overlays.Bugstar
{
    /// <summary>
    /// An overlay over the bug tracker: a selected project (the active one to start with), its
    /// maps as background images, and a command that selects the bug a component is tagged with.
    /// </summary>
    public abstract class BugstarOverlayBase : Overlay
    {
        #region Fields
        private Project _selectedProject;

        private Bug _selectedBug;

        private readonly ICommand _selectBugCommand;
        #endregion // Fields

        #region Constructor
        protected BugstarOverlayBase(OverlayCreationArgs creationArgs)
            : base(creationArgs)
        {
            _selectBugCommand = new RelayCommand(parameter =>
                this.SelectedBug = ((parameter as Component) != null ? ((Component)parameter).Tag : parameter) as Bug);
        }
        #endregion // Constructor

        #region Properties
        public IEnumerable<Project> Projects
        {
            get { return this.BugstarService.GetAvailableProjects(); }
        }

        public Bug SelectedBug
        {
            get { return _selectedBug; }
            set { this.SetProperty(ref _selectedBug, value, "SelectedBug"); }
        }

        public Project SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                if (this.SetUndoableProperty(ref _selectedProject, value, "SelectedProject"))
                {
                    this.OnSelectedProjectChanged();
                }
            }
        }

        /// <summary>
        /// Gets the command that selects the bug of the component (or bug) it is given.
        /// </summary>
        protected ICommand SelectBugCommand
        {
            get { return _selectBugCommand; }
        }

        private IBugstarService BugstarService
        {
            get { return (IBugstarService)this.Services.GetService(typeof(IBugstarService)); }
        }
        #endregion // Properties

        #region Methods
        public override void Initialise(ILog log)
        {
            base.Initialise(log);
            _selectedProject = this.BugstarService.GetActiveProject();
            this.AddProjectMaps();
        }

        /// <summary>
        /// The centre of a map grid: the mean of its outline's points.
        /// </summary>
        protected Point CalculateGridCenter(MapGrid grid)
        {
            return new Point(grid.Points.Average(item => item.X), grid.Points.Average(item => item.Y));
        }

        /// <summary>
        /// Reads the project the template names by id; its maps join the background images
        /// before the base chooses the saved one.
        /// </summary>
        protected override void InitialiseSettings(XElement settingsElement, ILog log)
        {
            XElement projectElement = settingsElement.Element("Project");
            if (projectElement == null)
            {
                throw new OverlayTemplateFormatException("Project");
            }

            _selectedProject = this.BugstarService.GetProjectById((uint)projectElement);
            this.AddProjectMaps();
            base.InitialiseSettings(settingsElement, log);
        }

        /// <summary>
        /// Called when another project has been selected: its maps replace the previous
        /// project's background images.
        /// </summary>
        protected virtual void OnSelectedProjectChanged()
        {
            foreach (BugstarMapBackgroundImage image in this.BackgroundImages.OfType<BugstarMapBackgroundImage>().ToList())
            {
                this.BackgroundImages.Remove(image);
            }

            this.AddProjectMaps();
        }

        protected override XElement SettingsToXElement(string name)
        {
            XElement element = base.SettingsToXElement(name);
            element.Add(new XElement("Project", (_selectedProject != null) ? _selectedProject.Id : 0));
            return element;
        }

        private void AddProjectMaps()
        {
            if (_selectedProject == null)
            {
                return;
            }

            foreach (Map map in _selectedProject.Maps)
            {
                this.BackgroundImages.Add(new BugstarMapBackgroundImage(map));
            }
        }
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.Bugstar.BugstarOverlayBase {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar {Namespace}
