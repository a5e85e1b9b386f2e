using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// A routed UI command that also carries the category, description and image shown for it
    /// in menus, toolbars and the command customisation window.
    /// </summary>
    public class SolvitraRoutedCommand : RoutedUICommand
    {
        #region Fields
        private readonly string _category;
        private readonly string _description;
        private readonly BitmapSource _icon;
        private readonly ImageMoniker? _moniker;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new command without an icon.
        /// </summary>
        /// <param name="name">The name (and text) of the command.</param>
        /// <param name="ownerType">The type that registers the command.</param>
        /// <param name="gestures">The default input gestures.</param>
        /// <param name="category">The category the command is listed under.</param>
        /// <param name="description">The description shown as tool tip.</param>
        public SolvitraRoutedCommand(
            string name, Type ownerType, InputGestureCollection gestures, string category, string description)
            : this(name, ownerType, gestures, category, description, null)
        {
        }

        /// <summary>
        /// Initialises a new command with an icon.
        /// </summary>
        /// <param name="name">The name (and text) of the command.</param>
        /// <param name="ownerType">The type that registers the command.</param>
        /// <param name="gestures">The default input gestures.</param>
        /// <param name="category">The category the command is listed under.</param>
        /// <param name="description">The description shown as tool tip.</param>
        /// <param name="icon">The icon, or null.</param>
        public SolvitraRoutedCommand(
            string name, Type ownerType, InputGestureCollection gestures, string category, string description, BitmapSource icon)
            : base(name, name, ownerType, gestures)
        {
            _category = category;
            _description = description;
            _icon = icon;
        }

        /// <summary>
        /// Initialises a new command whose image is given by a moniker.
        /// </summary>
        private SolvitraRoutedCommand(CommandCreationArgs args)
            : base(args.Name, args.Name, args.Owner, args.Gestures)
        {
            _category = args.Category;
            _description = args.Description;
            _moniker = args.Moniker;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the category the command is listed under.
        /// </summary>
        public string Category
        {
            get { return _category; }
        }

        /// <summary>
        /// Gets the description shown as the command's tool tip.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Gets the icon of the command, or null.
        /// </summary>
        public BitmapSource Icon
        {
            get { return _icon; }
        }

        /// <summary>
        /// Gets the moniker of the command's image; only meaningful when
        /// <see cref="UsingMoniker"/> is true.
        /// </summary>
        public ImageMoniker Moniker
        {
            get { return _moniker.GetValueOrDefault(); }
        }

        /// <summary>
        /// Gets a value indicating whether the command's image is given by a moniker.
        /// </summary>
        public bool UsingMoniker
        {
            get { return _moniker.HasValue; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a command from the specified creation arguments.
        /// </summary>
        /// <param name="args">The name, owner, gestures, category, description and moniker.</param>
        /// <returns>The new command.</returns>
        public static SolvitraRoutedCommand Create(CommandCreationArgs args)
        {
            if (args == null)
            {
                throw new SmartArgumentNullException(() => args);
            }

            return new SolvitraRoutedCommand(args);
        }
        #endregion
    } // LORVIVIO.Editor.SolvitraRoutedCommand {Class}

    /// <summary>
    /// The values a <see cref="SolvitraRoutedCommand"/> is created from.
    /// </summary>
    public class CommandCreationArgs
    {
        #region Properties
        /// <summary>Gets or sets the category the command is listed under.</summary>
        public string Category { get; set; }

        /// <summary>Gets or sets the description of the command.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the default input gestures.</summary>
        public InputGestureCollection Gestures { get; set; }

        /// <summary>Gets or sets the moniker of the command's image.</summary>
        public ImageMoniker? Moniker { get; set; }

        /// <summary>Gets or sets the name of the command.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the type that registers the command.</summary>
        public Type Owner { get; set; }
        #endregion
    } // LORVIVIO.Editor.CommandCreationArgs {Class}
} // LORVIVIO.Editor {Namespace}
