using System;
using System.Diagnostics;
using System.Xml;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// A command instance the user added to a menu or toolbar. It is saved with the user's
    /// command customisations by the name of its command, and is shown once a definition for a
    /// command of that name is registered.
    /// </summary>
    internal sealed class UserCreatedCommandInstance : CommandInstance, IUserCreatedCommandBarItem
    {
        #region Fields
        private string _commandName;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the command of the specified definition.
        /// </summary>
        public UserCreatedCommandInstance(CommandDefinition definition, ushort priority, Guid parentId)
            : base(definition.Command, priority, false, definition.Command.Text, Guid.NewGuid(), parentId)
        {
            _commandName = definition.Command.Name;
        }

        /// <summary>
        /// Initialises a new instance from the attributes written by
        /// <see cref="SerialiseCommand"/>; its command is set once resolved.
        /// </summary>
        public UserCreatedCommandInstance(XmlReader reader, IFormatProvider provider)
            : base(null, 0, false, String.Empty, Guid.Empty, Guid.Empty)
        {
            Guid id;
            if (Guid.TryParseExact(reader.GetAttribute("id") ?? String.Empty, "D", out id))
            {
                this.Id = id;
            }

            if (Guid.TryParseExact(reader.GetAttribute("parent") ?? String.Empty, "D", out id))
            {
                this.ParentId = id;
            }

            ushort priority;
            if (UInt16.TryParse(reader.GetAttribute("priority"), System.Globalization.NumberStyles.Integer, provider, out priority))
            {
                this.Priority = priority;
            }

            _commandName = reader.GetAttribute("command");
            Debug.Assert(_commandName != null, "Failed to parse a user created command parameter.");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the name of the command the instance runs.
        /// </summary>
        public string CommandName
        {
            get { return _commandName; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the instance's attributes.
        /// </summary>
        public void SerialiseCommand(XmlWriter writer, IFormatProvider provider)
        {
            writer.WriteAttributeString("id", this.Id.ToString("D").ToUpperInvariant());
            writer.WriteAttributeString("parent", this.ParentId.ToString("D").ToUpperInvariant());
            writer.WriteAttributeString("priority", this.Priority.ToString(provider));
            writer.WriteAttributeString("command", _commandName);
        }

        /// <summary>
        /// Sets the command once a definition with the saved name is registered.
        /// </summary>
        public void SetCommand(SolvitraRoutedCommand command)
        {
            this.Command = command;
            _commandName = command.Name;
            if (String.IsNullOrEmpty(this.Text))
            {
                this.Text = command.Text;
            }
        }
        #endregion
    } // LORVIVIO.Editor.UserCreatedCommandInstance {Class}

    /// <summary>
    /// The instance shown for one item of a multi command whose items are shown inline.
    /// </summary>
    internal sealed class MultiCommandItemInstance : CommandInstance, ICommandWithParameter
    {
        #region Fields
        private readonly IMultiCommandItem _item;
        #endregion

        #region Constructors
        public MultiCommandItemInstance(CommandInstance instance, IMultiCommandItem item)
            : base(instance.Command, instance.Priority, false, item.Text, Guid.Empty, instance.Id)
        {
            _item = item;
        }
        #endregion

        #region Properties
        public object CommandParameter
        {
            get { return _item.GetCommandParameter(); }
        }
        #endregion
    } // LORVIVIO.Editor.MultiCommandItemInstance {Class}

    /// <summary>
    /// The definition shown for one item of a multi command: the item's text, icon and toggle
    /// state over its parent's command.
    /// </summary>
    internal sealed class MultiCommandItemDefinition : CommandDefinition, ICommandWithToggle, ICommandWithParameter
    {
        #region Fields
        private readonly IMultiCommandItem _item;
        private readonly MultiCommand _parent;
        #endregion

        #region Constructors
        public MultiCommandItemDefinition(IMultiCommandItem item, MultiCommand parent)
        {
            _item = item;
            _parent = parent;
        }
        #endregion

        #region Properties
        public override SolvitraRoutedCommand Command
        {
            get { return _parent?.Command ?? _item.ParentDefinition?.Command; }
        }

        public object CommandParameter
        {
            get { return _item.GetCommandParameter(); }
        }

        public override string Description
        {
            get { return _item.Description; }
        }

        public override System.Windows.Media.Imaging.BitmapSource Icon
        {
            get { return _item.Icon; }
        }

        public bool IsToggled
        {
            get
            {
                return _item.IsToggled;
            }

            set
            {
                if (_item.IsToggled != value)
                {
                    _item.IsToggled = value;
                    this.NotifyPropertyChanged("IsToggled");
                }
            }
        }

        /// <summary>
        /// Gets the moniker of the item's image.
        /// </summary>
        public LORVIVIO.Editor.Imaging.ImageMoniker Moniker
        {
            get { return (_item as ICommandWithMoniker)?.Moniker ?? default(LORVIVIO.Editor.Imaging.ImageMoniker); }
        }

        /// <summary>
        /// Gets a value indicating whether the item's image is given by a moniker.
        /// </summary>
        public bool UsingMoniker
        {
            get { return _item is ICommandWithMoniker; }
        }
        #endregion
    } // LORVIVIO.Editor.MultiCommandItemDefinition {Class}
}
