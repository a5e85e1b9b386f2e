using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a number in the range of [Minimum,Maximum] of a Progress bar 
    /// to its corresponding length over a track length defined by the TrackSize property 
    /// of the Progress track.
    /// </summary>
    public sealed class ProgressValueConverter : ValueConverter<ProgressBar, Double, Double, Double>
    {
        #region Methods
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="progressBar">The progressbar that this value is being converted for.</param>
        /// <param name="trackSize">The length of the parent track element.</param>
        /// <param name="value">A value representing where the progress should be currently at.</param>
        /// <param name="parameter">A converter parameter.</param>
        /// <param name="culture">The culture that the value is being converted for.</param>
        /// <returns>A double value that is the correct size based on the current progress.</returns>
        protected override Double Convert(ProgressBar progressBar, Double trackSize, Double value, Object parameter, CultureInfo culture)
        {
            Double maximum = progressBar.Maximum;
            Double minimum = progressBar.Minimum;

            // An indeterminate bar fills the whole track. An empty or inverted range does too,
            // which also avoids dividing by zero when Maximum equals Minimum.
            if (progressBar.IsIndeterminate || maximum <= minimum)
            {
                return trackSize;
            }

            // With range 0 to 200, value 50 and a track of 300, the length is 75. It is not
            // clamped, so values outside the range give negative or oversized lengths.
            return ((value - minimum) / (maximum - minimum)) * trackSize;
        }
        #endregion // Methods
    } // ProgressValueConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
