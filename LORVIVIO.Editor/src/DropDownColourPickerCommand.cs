using System;
using System.Windows.Media;
using System.Xml;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines the command for executing colour operations and as context for the executed method.
    /// </summary>
    public class DropDownColourPickerCommand : CommandDefinition,
        ICommandWithParameter,
        ICommandWithColor
    {
        #region Fields
        /// <summary>
        /// The solvitra routed command that this command represents.
        /// </summary>
        private SolvitraRoutedCommand _command;

        /// <summary>
        /// The colour associated with this command.
        /// </summary>
        private Color _color;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DropDownColourPickerCommand"/> class.
        /// </summary>
        /// <param name="command">The routed command that this command is implementing.</param>
        /// <param name="color">The initial colour to set this command to.</param>
        public DropDownColourPickerCommand(SolvitraRoutedCommand command, Color color)
        {
            _command = command;
            _color = color;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets colour associated with this command.
        /// </summary>
        public Color Color
        {
            get
            {
                return this._color;
            }

            set
            {
                // OnColorChanged runs only when SetProperty reports a real change, so assigning
                // the current colour fires no change callback.
                if (this.SetProperty<Color>(ref this._color, value, "Color"))
                {
                    this.OnColorChanged();
                }
            }
        }

        /// <summary>
        /// Gets the solvitra command that represents this command.
        /// </summary>
        public override SolvitraRoutedCommand Command
        {
            get { return this._command; }
        }

        /// <summary>
        /// Gets the command parameter object associated with this command.
        /// </summary>
        public virtual object CommandParameter
        {
            // Always null here; derived classes can override it to supply a parameter.
            get { return null; }
        }

        /// <summary>
        /// Explicit implementation routes the interface member through the virtual property, so
        /// overrides apply to interface callers too.
        /// </summary>
        object ICommandWithParameter.CommandParameter
        {
            get { return this.CommandParameter; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Deserialises the state of this command from the specified XML stream.
        /// </summary>
        /// <param name="reader">The XML stream to deserialise from.</param>
        /// <param name="provider">The format provider to use.</param>
        /// <returns>True if the state has actually changed; otherwise, false.</returns>
        public override bool DeserialiseState(XmlReader reader, IFormatProvider provider)
        {
            // Accepts any string ColorConverter understands, such as "#AARRGGBB" or a colour name;
            // a missing attribute or an unrecognised string makes ConvertFromString throw.
            var color = (Color)ColorConverter.ConvertFromString(reader.GetAttribute("color"));
            // Equal colours report no change, so loading identical state neither fires
            // OnColorChanged nor returns true.
            if (this.Color != color)
            {
                this.Color = color;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serialises the state of this command to the specified XML stream.
        /// </summary>
        /// <param name="writer">The XML stream to save to.</param>
        /// <param name="provider">The format provider to use.</param>
        public override void SerialiseState(XmlWriter writer, IFormatProvider provider)
        {
            Color currentColor = this.Color;
            // Writes the channels in A, R, G, B order, as ColorConverter reads an 8-digit "#"
            // string in DeserialiseState.
            writer.WriteAttributeString(
                "color",
                String.Format(
                "#{0:X2}{1:X2}{2:X2}{3:X2}",
                currentColor.A,
                currentColor.R,
                currentColor.G,
                currentColor.B).ToString(provider));
        }

        /// <summary>
        /// A method that is called whenever the colour property has been changed.
        /// </summary>
        protected virtual void OnColorChanged()
        {
        }
        #endregion
    }
}
