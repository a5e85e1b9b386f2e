/*
 * A slider for one HSV channel that keeps its own SelectedHsvColour alongside the inherited RGBA
 * SelectedColour; bindings are attached to the HSV property. A slider move writes the channel into
 * SelectedHsvColour, and its change callback pushes the result to SelectedColour inside a
 * BeginUpdate/FinishUpdate pair. A SelectedColour change from outside is converted to HSV unless
 * an update is in progress. Hue uses a range of 0–360, while saturation and value are shown as
 * 0–100 and stored as 0–1.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;

using WpfColourUtilities = LORVIVIO.Editor.UI.Media.ColourUtilities;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    [DebuggerDisplay("\\{ChannelType = {ChannelType}, ChannelValue={ChannelValue}\\}")]
    public class RsHsvColourChannelSlider
        : RsColourChannelSlider
    {
        #region Properties & Associated Enumerators
        /// <summary>
        /// The identifier for the <see cref="ChannelType"/> property.
        /// </summary>
        public static readonly DependencyProperty ChannelTypeProperty;
        
        /// <summary>
        /// The identifier for the <see cref="SelectedHsvColour"/> property.
        /// </summary>
        public static readonly DependencyProperty SelectedHsvColourProperty;

        /// <summary>
        /// Changing the channel type runs the base OnChannelTypeChanged.
        /// </summary>
        private static readonly DependencyProperty<RsHsvColourChannelSlider, HsvChannelType> _channelType;

        private static readonly DependencyProperty<RsHsvColourChannelSlider, HsvColour> _selectedHsvColour;
        #endregion Properties & Associated Enumerators

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsHsvColourChannelSlider"/> class.
        /// </summary>
        static RsHsvColourChannelSlider()
        {
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _channelType,
                "ChannelType",
                HsvChannelType.Hue,
                new PropertyChangedDelegate(OnChannelTypeChanged));
            ChannelTypeProperty = _channelType.Property;

            // The default is HsvColour(0, 0, 0).
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _selectedHsvColour,
                "SelectedHsvColour",
                new HsvColour(0, 0, 0),
                new PropertyChangedDelegate(OnSelectedHsvColourChanged));
            SelectedHsvColourProperty = _selectedHsvColour.Property;
        }
        #endregion Constructors

        #region Properties & Associated Enumerators
        public HsvChannelType ChannelType
        {
            get { return _channelType.GetValue(this); }
            set { _channelType.SetValue(this, value); }
        }

        public HsvColour SelectedHsvColour
        {
            get { return _selectedHsvColour.GetValue(this); }
            set { _selectedHsvColour.SetValue(this, value); }
        }

        public enum HsvChannelType
        {
            Hue,

            Saturation,

            Value
        }
        #endregion Properties & Associated Enumerators

        #region Methods
        /// <summary>
        /// The binding lives on SelectedHsvColour, so it is cleared and set there rather than on
        /// SelectedColour.
        /// </summary>
        public override void ClearSelectedColourBinding()
        {
            BindingOperations.ClearBinding(this, SelectedHsvColourProperty);
        }

        public override void SetSelectedColourBinding(Binding binding)
        {
            SetBinding(SelectedHsvColourProperty, binding);
        }

        /// <summary>
        /// UpdateRgbaColour sets SelectedColour while an update is in progress, which brings the
        /// change back here. The guard stops that round trip from overwriting the HSV value that
        /// was just set.
        /// </summary>
        protected override void OnSelectedColourChanged(Color oldValue, Color newValue)
        {
            if (IsPerformingUpdate())
            {
                return;
            }

            SelectedHsvColour = newValue.ToHsvColour();
        }

        protected override void UpdateBrush()
        {
            Color? startColour = null;
            Color? endColour = null;
            HsvColour hsv = SelectedHsvColour;
            switch (ChannelType)
            {
                case HsvChannelType.Hue:
                    LinearGradientBrush spectrumBrush = new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0),
                        EndPoint = new Point(1, 0)
                    };

                    // The hue track shows the whole spectrum, whatever the current colour is. The
                    // last stop would sit at (n−1)/n, about 0.92 for 12 entries, so it is moved to
                    // 1 to fill the width.
                    var spectrumList = WpfColourUtilities.GenerateHsvSpectrum(30);
                    double step = 1.0 / spectrumList.Count;
                    int count = 0;
                    for (; count < spectrumList.Count; count++)
                    {
                        spectrumBrush.GradientStops.Add(new GradientStop(spectrumList[count], count * step));
                    }

                    spectrumBrush.GradientStops[count - 1].Offset = 1;
                    Brush = spectrumBrush;
                    return;

                // Saturation runs from grey to full at the current hue and value, drawn opaque.
                case HsvChannelType.Saturation:
                    startColour = WpfColourUtilities.RgbaFromHsv(hsv.H, 0, hsv.V, 0xFF);
                    endColour = WpfColourUtilities.RgbaFromHsv(hsv.H, 1, hsv.V, 0xFF);
                    break;

                case HsvChannelType.Value:
                    startColour = WpfColourUtilities.RgbaFromHsv(hsv.H, hsv.S, 0, 0xFF);
                    endColour = WpfColourUtilities.RgbaFromHsv(hsv.H, hsv.S, 1, 0xFF);
                    break;

                default:
                    throw new InvalidOperationException("Unhandled ChannelType in UpdateBrush.");
            }

            // Only the saturation and value cases reach this point; hue returns earlier.
            if (startColour.HasValue && endColour.HasValue)
            {
                LinearGradientBrush brush = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0)
                };

                brush.GradientStops.Add(new GradientStop(startColour.Value, 0));
                brush.GradientStops.Add(new GradientStop(endColour.Value, 1));
                Brush = brush;
            }
        }

        /// <summary>
        /// Hue takes ChannelValue as-is, while saturation and value are divided by 100, so a slider
        /// at 50 gives 0.5.
        /// </summary>
        protected override void UpdateColour()
        {
            HsvColour hsvColour = SelectedHsvColour;

            switch (ChannelType)
            {
                case HsvChannelType.Hue:
                    hsvColour.H = ChannelValue;
                    break;

                case HsvChannelType.Saturation:
                    hsvColour.S = ChannelValue / 100.0;
                    break;

                case HsvChannelType.Value:
                    hsvColour.V = ChannelValue / 100.0;
                    break;
            }

            // Set this last so that we only have to set the property once if something
            // else hasn't already.
            if (SelectedHsvColour != hsvColour)
            {
                // Assigning only on a real change avoids running OnSelectedHsvColourChanged for
                // nothing.
                SelectedHsvColour = hsvColour;
            }
        }

        /// <summary>
        /// Hue covers 0–360 degrees; saturation and value cover 0–100 percent.
        /// </summary>
        protected override void UpdateLimits()
        {
            MinimumValue = 0;
            switch (ChannelType)
            {
                case HsvChannelType.Hue:
                    MaximumValue = 360;
                    break;

                case HsvChannelType.Saturation:
                case HsvChannelType.Value:
                    MaximumValue = 100;
                    break;
            }
        }

        /// <summary>
        /// Rounds away from zero, so S = 0.125 shows as 13 and a hue of 359.5 shows as 360.
        /// ChannelValue is written only when the value differs.
        /// </summary>
        protected override void UpdateValue()
        {
            HsvColour hsvColour = SelectedHsvColour;
            int newValue = ChannelValue;
            switch (ChannelType)
            {
                case HsvChannelType.Hue:
                    newValue = (int)Math.Round(hsvColour.H, MidpointRounding.AwayFromZero);
                    break;

                case HsvChannelType.Saturation:
                    newValue = (int)Math.Round((hsvColour.S * 100), MidpointRounding.AwayFromZero);
                    break;

                case HsvChannelType.Value:
                    newValue = (int)Math.Round((hsvColour.V * 100), MidpointRounding.AwayFromZero);
                    break;
            }

            if (ChannelValue != newValue)
            {
                ChannelValue = newValue;
            }
        }

        /// <summary>
        /// Refreshes the slider from the new HSV value, then pushes the matching RGBA colour.
        /// </summary>
        private static void OnSelectedHsvColourChanged(DependencyObject source)
        {
            RsHsvColourChannelSlider slider = (RsHsvColourChannelSlider)source;
            slider.UpdateColourInternal();
            slider.UpdateRgbaColour();
        }

        /// <summary>
        /// Keeps the current alpha. Begin and Finish are called only when no update is already
        /// running, so a nested call never ends an outer update early.
        /// </summary>
        private void UpdateRgbaColour()
        {
            bool wasPerformingUpdate = IsPerformingUpdate();
            Color colour = SelectedHsvColour.ToRgbaColour(SelectedColour.A);
            if (!SelectedColour.Equals(colour))
            {
                if (wasPerformingUpdate == false)
                {
                    BeginUpdate();
                }

                SetSelectedColourValue(colour);

                if (wasPerformingUpdate == false)
                {
                    FinishUpdate();
                }
            }
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives.RsHsvColourChannelSlider
}
