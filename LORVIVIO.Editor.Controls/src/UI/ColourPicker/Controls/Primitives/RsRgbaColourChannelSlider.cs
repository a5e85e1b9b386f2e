/*
 * A slider for one byte channel of SelectedColour. UpdateValue reads the chosen channel into
 * ChannelValue. UpdateColour writes ChannelValue back into that channel, keeping the other three.
 * UpdateBrush draws a horizontal gradient of that channel from 0 to 255 with the others held at
 * their current values. Every channel uses the 0–255 range.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    [DebuggerDisplay("\\{ChannelType = {ChannelType}, ChannelValue={ChannelValue}\\}")]
    public class RsRgbaColourChannelSlider
        : RsColourChannelSlider
    {
        #region Properties & Associated Enumerators
        /// <summary>
        /// The identifier for the <see cref="ChannelType"/> property.
        /// </summary>
        public static readonly DependencyProperty ChannelTypeProperty;

        /// <summary>
        /// Changing the channel type runs the base OnChannelTypeChanged.
        /// </summary>
        private static readonly DependencyProperty<RsRgbaColourChannelSlider, RgbaChannelType> _channelType;
        #endregion Properties & Associated Enumerators

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsRgbaColourChannelSlider"/> class.
        /// </summary>
        static RsRgbaColourChannelSlider()
        {
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _channelType,
                "ChannelType",
                RgbaChannelType.Red,
                new PropertyChangedDelegate(OnChannelTypeChanged));
            ChannelTypeProperty = _channelType.Property;
        }
        #endregion Constructors

        #region Properties & Associated Enumerators
        public RgbaChannelType ChannelType
        {
            get { return _channelType.GetValue(this); }
            set { _channelType.SetValue(this, value); }
        }

        public enum RgbaChannelType
        {
            Red,

            Green,

            Blue,

            Alpha
        }
        #endregion Properties & Associated Enumerators

        #region Methods
        /// <summary>
        /// The red, green and blue tracks use FromRgb, so they are drawn opaque whatever the
        /// current alpha is. The alpha track runs from fully transparent to fully opaque in the
        /// current RGB.
        /// </summary>
        protected override void UpdateBrush()
        {
            Color currColour = SelectedColour;
            Color start, end;
            switch (ChannelType)
            {
                case RgbaChannelType.Red:
                    start = Color.FromRgb(0, currColour.G, currColour.B);
                    end = Color.FromRgb(0xFF, currColour.G, currColour.B);
                    break;
                case RgbaChannelType.Green:
                    start = Color.FromRgb(currColour.R, 0, currColour.B);
                    end = Color.FromRgb(currColour.R, 0xFF, currColour.B);
                    break;
                case RgbaChannelType.Blue:
                    start = Color.FromRgb(currColour.R, currColour.G, 0);
                    end = Color.FromRgb(currColour.R, currColour.G, 0xFF);
                    break;
                case RgbaChannelType.Alpha:
                    start = Color.FromArgb(0, currColour.R, currColour.G, currColour.B);
                    end = Color.FromArgb(0xFF, currColour.R, currColour.G, currColour.B);
                    break;
                default:
                    throw new InvalidOperationException("Unhandled ChannelType in UpdateBrush.");
            }

            LinearGradientBrush brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };

            brush.GradientStops.Add(new GradientStop(start, 0));
            brush.GradientStops.Add(new GradientStop(end, 1));
            Brush = brush;
        }

        protected override void UpdateColour()
        {
            Color currColour = SelectedColour;
            // Relies on UpdateLimits keeping ChannelValue within 0–255, so the byte cast keeps the
            // value as it is, for example 128 stays 128.
            byte chanValue = (byte)ChannelValue;
            switch (ChannelType)
            {
                case RgbaChannelType.Red:
                    currColour = Color.FromArgb(currColour.A, chanValue, currColour.G, currColour.B);
                    break;
                case RgbaChannelType.Green:
                    currColour = Color.FromArgb(currColour.A, currColour.R, chanValue, currColour.B);
                    break;
                case RgbaChannelType.Blue:
                    currColour = Color.FromArgb(currColour.A, currColour.R, currColour.G, chanValue);
                    break;
                case RgbaChannelType.Alpha:
                    currColour = Color.FromArgb(chanValue, currColour.R, currColour.G, currColour.B);
                    break;
            }

            // Setting only on a real change keeps an unchanged slider from raising a colour
            // change.
            if (!SelectedColour.Equals(currColour))
            {
                SetSelectedColourValue(currColour);
            }
        }

        protected override void UpdateLimits()
        {
            MinimumValue = 0;
            // All four channels are bytes, so they share one range.
            MaximumValue = 0xFF;
        }

        protected override void UpdateValue()
        {
            // Starting from the current value means a channel type outside the switch leaves
            // ChannelValue untouched.
            int newValue = ChannelValue;
            switch (ChannelType)
            {
                case RgbaChannelType.Red:
                    {
                        newValue = SelectedColour.R;
                        break;
                    }

                case RgbaChannelType.Green:
                    {
                        newValue = SelectedColour.G;
                        break;
                    }

                case RgbaChannelType.Blue:
                    {
                        newValue = SelectedColour.B;
                        break;
                    }

                case RgbaChannelType.Alpha:
                    {
                        newValue = SelectedColour.A;
                        break;
                    }
            }

            if (ChannelValue != newValue)
            {
                ChannelValue = newValue;
            }
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives.RsRgbaColourChannelSlider
}
