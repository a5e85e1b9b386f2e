using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.View;

namespace LORVIVIO.Editor.Controls.Customisation
{

    /// <summary>
    /// Represents a command that can be placed into a menu.
    /// </summary>
    public class CommandViewModel : NotifyPropertyChangedBase, ITreeDisplayItem
    {
        #region Fields
        /// <summary>
        /// The private reference to the command bar item object this object
        /// wraps.
        /// </summary>
        private CommandBarItem _commandBarItem;

        /// <summary>
        /// The private container this object is held by.
        /// </summary>
        private CommandContainerViewModel _container;

        /// <summary>
        /// The private identifier for this command.
        /// </summary>
        private Guid _id;

        /// <summary>
        /// A value indicating whether this object should be displayed in the ui.
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// The private command bar text for this object.
        /// </summary>
        private string _text;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandViewModel"/> class.
        /// </summary>
        /// <param name="text">
        /// The text for the command.
        /// </param>
        /// <param name="id">
        /// The identifier for this item.
        /// </param>
        public CommandViewModel(String text, Guid id)
        {
            // Standalone entries keep their own text and visibility because no command bar item
            // backs them, so renaming or hiding one is never recorded as a modification.
            _text = text;
            _id = id;
            _container = null;
            _isVisible = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandViewModel"/> class.
        /// </summary>
        /// <param name="item">
        /// The command bar item this option represents.
        /// </param>
        /// <param name="container">
        /// The container that holds this object.
        /// </param>
        public CommandViewModel(CommandBarItem item, CommandContainerViewModel container)
        {
            // The item must not be null, since its Id is read straight away and Priority, Text and
            // IsVisible all read from it.
            _commandBarItem = item;
            _id = item.Id;
            // This constructor leaves _isVisible false, but the IsVisible getter never reads the
            // field while a command bar item is present.
            _container = container;
            // The weak event manager keeps a long-lived command bar item from holding this view
            // model alive. Passing an empty property name subscribes to every property change on
            // the item.
            PropertyChangedEventManager.AddHandler(
                item, ItemChanged, String.Empty);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the command underneath.
        /// </summary>
        public CommandBarItem CommandBarItem
        {
            get { return _commandBarItem; }
        }

        /// <summary>
        /// Gets the container that this option is held within.
        /// </summary>
        public CommandContainerViewModel Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Gets the default expanded icon for this object.
        /// </summary>
        public BitmapSource ExpandedIcon
        {
            get { return CommonIcons.Paste; }
        }

        /// <summary>
        /// Gets a value indicating whether this object has been modified.
        /// </summary>
        public bool IsModified
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the font style of the display item text.
        /// </summary>
        public System.Windows.FontStyle FontStyle
        {
            get { return System.Windows.FontStyles.Normal; }
        }

        /// <summary>
        /// Gets the font weight of the display item text.
        /// </summary>
        public System.Windows.FontWeight FontWeight
        {
            get { return System.Windows.FontWeights.Normal; }
        }

        /// <summary>
        /// Gets the default collapsed icon for this object.
        /// </summary>
        public BitmapSource Icon
        {
            get { return CommonIcons.ClosedFolder; }
        }

        /// <summary>
        /// Gets the identifier for this command.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has children that the
        /// user can view.
        /// </summary>
        public virtual bool IsExpandable
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object should be displayed in
        /// the ui.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // With no wrapped item the local flag is the only source; otherwise the item's own
                // value is used so every view of the same command agrees.
                if (_commandBarItem == null)
                {
                    return _isVisible;
                }
                return _commandBarItem.IsVisible;
            }
            set
            {
                if (_commandBarItem != null)
                {
                    // Assigning the current value again does nothing, so no empty modification is
                    // recorded.
                    if (_commandBarItem.IsVisible != value)
                    {
                        // The old value is captured as a string before the item is changed,
                        // because the modification record stores values as text. For example,
                        // hiding a visible command records "True".
                        String oldValue = _commandBarItem.IsVisible.ToString();
                        _commandBarItem.IsVisible = value;
                        // No change notification is raised here; it comes back through ItemChanged
                        // once the item reports its own IsVisible change.
                        RegisterModification(ModificationField.Visibility, oldValue);
                    }
                }
                else
                {
                    SetProperty(ref _isVisible, value);
                }
            }
        }

        /// <summary>
        /// Gets the overlay icon for this object.
        /// </summary>
        public BitmapSource OverlayIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a value indicating the priority of this command.
        /// </summary>
        public UInt16 Priority
        {
            // This throws when the object was built from text and an id only, because no command
            // bar item exists then.
            get { return _commandBarItem.Priority; }
        }

        /// <summary>
        /// Gets the state icon for this object.
        /// </summary>
        public BitmapSource StateIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the tool tip text for the state icon.
        /// </summary>
        public String StateToolTipText
        {
            get { return null; }
        }

        /// <summary>
        /// Gets or sets the text that is displayed for this command.
        /// </summary>
        public String Text
        {
            get
            {
                if (_commandBarItem == null)
                {
                    return _text;
                }
                return _commandBarItem.Text;
            }
            set
            {
                if (_commandBarItem != null)
                {
                    // An unchanged text is skipped, so repeated assignments from binding do not
                    // pile up modification records.
                    if (_commandBarItem.Text != value)
                    {
                        // The old text is read before the assignment, since afterwards the item
                        // only holds the new value.
                        String oldValue = _commandBarItem.Text;
                        _commandBarItem.Text = value;
                        RegisterModification(ModificationField.Text, oldValue);
                    }
                }
                else
                {
                    SetProperty(ref _text, value);
                }
            }
        }

        /// <summary>
        /// Gets the tool tip for this item.
        /// </summary>
        public String ToolTip
        {
            get { return null; }
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Registers a modification on the parent command bar item that takes place
        /// on this custom object.
        /// </summary>
        /// <param name="field">
        /// The field that has been modified.
        /// </param>
        /// <param name="oldValue">
        /// The previous value of the field.
        /// </param>
        protected void RegisterModification(ModificationField field, String oldValue)
        {
            // Only the setters call this, and only when a command bar item is present, so the item
            // passed here is never null from those paths.
            SolvitraCommandManager.RegisterModification(_commandBarItem, field, oldValue);
        }

        /// <summary>
        /// The event handler for whenever a property on the command bar item
        /// changes.
        /// </summary>
        /// <param name="sender">
        /// The sender that triggered the event.
        /// </param>
        /// <param name="e">
        /// The event arguments for the event.
        /// </param>
        private void ItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // The item's property names are passed on unchanged, which relies on this class
            // exposing Text and IsVisible under the same names as the item.
            NotifyPropertyChanged(e.PropertyName);
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Customisation.CommandViewModel {Class}
}
