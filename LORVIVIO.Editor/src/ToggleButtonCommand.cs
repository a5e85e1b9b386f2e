using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a button command that can be toggled on and off.
    /// </summary>
    public class ToggleButtonCommand : ButtonCommand, ICommandWithToggle
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="IsToggled"/> property.
        /// </summary>
        private bool _isToggled;

        /// <summary>
        /// The private field used for the <see cref="ToggledIcon"/> property.
        /// </summary>
        private BitmapSource _toggledIcon;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ToggleButtonCommand"/> class.
        /// </summary>
        /// <param name="command">
        /// The routed command to create the item command for.
        /// </param>
        /// <param name="isToggled">
        /// A value specifying whether the toggle button should show its initial state as on or off.
        /// </param>
        public ToggleButtonCommand(SolvitraRoutedCommand command, bool isToggled)
            : base(command)
        {
            // Assigned to the field directly, so the initial state raises no IsToggled or Icon
            // notification and does not call OnIsToggledChanged.
            _isToggled = isToggled;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the icon resource that is currently used for this definition.
        /// </summary>
        public override BitmapSource Icon
        {
            get
            {
                // The toggled icon applies only while toggled and only if one is set. Otherwise
                // the base icon is shown in both states.
                if (IsToggled && this.ToggledIcon != null)
                {
                    return this.ToggledIcon;
                }

                return base.Icon;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this definition is currently toggled.
        /// </summary>
        public bool IsToggled
        {
            get { return _isToggled; }
            set
            {
                // Icon depends on IsToggled, so it is re-announced after a change.
                // OnIsToggledChanged runs after both notifications.
                if (this.SetProperty(ref _isToggled, value, "IsToggled"))
                {
                    NotifyPropertyChanged("Icon");
                    OnIsToggledChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the bitmap that should be displayed with this command when the toggle
        /// value is set to true.
        /// </summary>
        public BitmapSource ToggledIcon
        {
            get { return _toggledIcon; }
            set
            {
                // Icon is notified as well, because it returns ToggledIcon while toggled.
                this.SetProperty(
                    ref _toggledIcon, value, new String[] { "ToggledIcon", "Icon" });
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Deserialises the state of the command from the specified xml reader so that it resembles
        /// that from the last serialisation event.
        /// </summary>
        /// <param name="reader">
        /// The xml reader that is currently deserialising the object.
        /// </param>
        /// <param name="provider">
        /// The format provider that concerns the culture for the deserialisation.
        /// </param>
        /// <returns>
        /// True if the deserialisation completed successfully; otherwise, false. 
        /// </returns>
        public override bool DeserialiseState(XmlReader reader, IFormatProvider provider)
        {
            bool state;
            // A missing or unparsable attribute leaves the state unchanged and returns false.
            // Boolean.TryParse ignores case and the provider.
            if (Boolean.TryParse(reader.GetAttribute("toggled"), out state))
            {
                // Returns true only when the state actually changed, so reading back the current
                // value also reports false.
                if (this.IsToggled != state)
                {
                    this.IsToggled = state;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Serialises the state of this command so that it can be visually be serialised back
        /// with the same state.
        /// </summary>
        /// <param name="writer">
        /// The xml writer to serialise the state to.
        /// </param>
        /// <param name="provider">
        /// The format provider that concerns the culture for the serialisation.
        /// </param>
        public override void SerialiseState(XmlWriter writer, IFormatProvider provider)
        {
            // Boolean.ToString ignores the provider and writes True or False, which
            // DeserialiseState reads back.
            writer.WriteAttributeString("toggled", this.IsToggled.ToString(provider));
        }

        /// <summary>
        /// Called when the value of the <see cref="IsToggled"/> property is changed.
        /// </summary>
        protected virtual void OnIsToggledChanged()
        {
        }
        #endregion
    }
}
