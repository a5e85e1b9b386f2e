using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides a base class for the items that make up menus and toolbars: menus, toolbars and
    /// command instances. Each has an id, the id of its parent and a priority that orders it
    /// among its siblings.
    /// </summary>
    public abstract class CommandBarItem : NotifyPropertyChangedBase
    {
        #region Fields
        private bool _areMultiItemsShown;
        private bool _eachItemStartsGroup;
        private Guid _id;
        private bool _isVisible;
        private Guid _parentId;
        private ushort _priority;
        private bool _showFilterCount;
        private bool _showLabel;
        private bool _startsGroup;
        private string _text;
        private int _width;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CommandBarItem"/> class.
        /// </summary>
        /// <param name="priority">The priority among its siblings; lower comes first.</param>
        /// <param name="startsGroup">Whether a separator comes before the item.</param>
        /// <param name="text">The text shown for the item.</param>
        /// <param name="id">The id of the item.</param>
        /// <param name="parentId">The id of the menu or toolbar holding the item.</param>
        protected CommandBarItem(ushort priority, bool startsGroup, string text, Guid id, Guid parentId)
        {
            _priority = priority;
            _startsGroup = startsGroup;
            _text = text;
            _id = id;
            _parentId = parentId;
            _isVisible = true;
            _showLabel = true;
        }
        #endregion

        #region Properties
        /// <summary>Gets or sets a value indicating whether a multi command shows its items inline.</summary>
        public bool AreMultiItemsShown
        {
            get { return _areMultiItemsShown; }
            set { this.SetProperty(ref _areMultiItemsShown, value, "AreMultiItemsShown"); }
        }

        /// <summary>Gets or sets a value indicating whether each item of a multi command starts a group.</summary>
        public bool EachItemStartsGroup
        {
            get { return _eachItemStartsGroup; }
            set { this.SetProperty(ref _eachItemStartsGroup, value, "EachItemStartsGroup"); }
        }

        /// <summary>Gets the id of the item.</summary>
        public Guid Id
        {
            get { return _id; }
            protected set { this.SetProperty(ref _id, value, "Id"); }
        }

        /// <summary>Gets or sets a value indicating whether the item is shown.</summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { this.SetProperty(ref _isVisible, value, "IsVisible"); }
        }

        /// <summary>Gets the id of the menu or toolbar holding the item.</summary>
        public Guid ParentId
        {
            get { return _parentId; }
            protected set { this.SetProperty(ref _parentId, value, "ParentId"); }
        }

        /// <summary>Gets or sets the priority of the item among its siblings.</summary>
        public ushort Priority
        {
            get { return _priority; }
            set { this.SetProperty(ref _priority, value, "Priority"); }
        }

        /// <summary>Gets or sets a value indicating whether a filter shows its count.</summary>
        public bool ShowFilterCount
        {
            get { return _showFilterCount; }
            set { this.SetProperty(ref _showFilterCount, value, "ShowFilterCount"); }
        }

        /// <summary>Gets or sets a value indicating whether a combo or search shows its label.</summary>
        public bool ShowLabel
        {
            get { return _showLabel; }
            set { this.SetProperty(ref _showLabel, value, "ShowLabel"); }
        }

        /// <summary>Gets or sets a value indicating whether a separator comes before the item.</summary>
        public bool StartsGroup
        {
            get { return _startsGroup; }
            set { this.SetProperty(ref _startsGroup, value, "StartsGroup"); }
        }

        /// <summary>Gets or sets the text shown for the item.</summary>
        public string Text
        {
            get { return _text; }
            set { this.SetProperty(ref _text, value, "Text"); }
        }

        /// <summary>Gets or sets the width of a combo or search box; 0 for the default.</summary>
        public int Width
        {
            get { return _width; }
            set { this.SetProperty(ref _width, value, "Width"); }
        }
        #endregion
    } // LORVIVIO.Editor.CommandBarItem {Class}

    /// <summary>
    /// A menu: a command bar item whose children are shown as a drop-down.
    /// </summary>
    public class CommandMenu : CommandBarItem
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CommandMenu"/> class.
        /// </summary>
        public CommandMenu(ushort priority, bool startsGroup, string text, Guid id, Guid parentId)
            : base(priority, startsGroup, text, id, parentId)
        {
        }
        #endregion
    } // LORVIVIO.Editor.CommandMenu {Class}

    /// <summary>
    /// A toolbar placed in a band of the toolbar tray.
    /// </summary>
    public class CommandToolBar : CommandBarItem
    {
        #region Fields
        private int _band;
        private int _bandIndex;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new toolbar in the main toolbar tray.
        /// </summary>
        public CommandToolBar(int band, int bandIndex, string text, Guid id)
            : this(band, bandIndex, text, id, SolvitraCommandManager.ToolBarTrayId)
        {
        }

        /// <summary>
        /// Initialises a new toolbar in the specified toolbar tray.
        /// </summary>
        public CommandToolBar(int band, int bandIndex, string text, Guid id, Guid parentId)
            : base(0, false, text, id, parentId)
        {
            _band = band;
            _bandIndex = bandIndex;
        }
        #endregion

        #region Properties
        /// <summary>Gets or sets the band of the tray the toolbar sits in.</summary>
        public int Band
        {
            get { return _band; }
            set { this.SetProperty(ref _band, value, "Band"); }
        }

        /// <summary>Gets or sets the position of the toolbar in its band.</summary>
        public int BandIndex
        {
            get { return _bandIndex; }
            set { this.SetProperty(ref _bandIndex, value, "BandIndex"); }
        }
        #endregion
    } // LORVIVIO.Editor.CommandToolBar {Class}

    /// <summary>
    /// A command placed in a menu or toolbar.
    /// </summary>
    public class CommandInstance : CommandBarItem
    {
        #region Fields
        private SolvitraRoutedCommand _command;
        private CommandItemDisplayStyle _displayStyle;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CommandInstance"/> class.
        /// </summary>
        public CommandInstance(
            SolvitraRoutedCommand command, ushort priority, bool startsGroup, string text, Guid id, Guid parentId)
            : base(priority, startsGroup, text ?? command?.Text, id, parentId)
        {
            _command = command;
        }
        #endregion

        #region Properties
        /// <summary>Gets the command the instance runs.</summary>
        public SolvitraRoutedCommand Command
        {
            get { return _command; }
            internal set { this.SetProperty(ref _command, value, "Command"); }
        }

        /// <summary>Gets or sets how the instance is drawn.</summary>
        public CommandItemDisplayStyle DisplayStyle
        {
            get { return _displayStyle; }
            set { this.SetProperty(ref _displayStyle, value, "DisplayStyle"); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Changes the text of the instance (when the command's text is changed at run time).
        /// </summary>
        public void UpdateTextValue(string text)
        {
            this.Text = text;
        }
        #endregion
    } // LORVIVIO.Editor.CommandInstance {Class}

    /// <summary>
    /// The display settings a command instance is created with.
    /// </summary>
    public class CommandInstanceCreationArgs
    {
        public bool AreMultiItemsShown { get; set; }

        public CommandItemDisplayStyle DisplayStyle { get; set; }

        public bool EachItemStartsGroup { get; set; }

        public bool ShowFilterCount { get; set; }

        public bool ShowLabel { get; set; } = true;

        public int Width { get; set; }
    } // LORVIVIO.Editor.CommandInstanceCreationArgs {Class}
} // LORVIVIO.Editor {Namespace}
