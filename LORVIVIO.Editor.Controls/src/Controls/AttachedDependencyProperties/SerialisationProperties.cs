using System;
using System.Diagnostics.Contracts;
using System.Windows;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    /// <summary>
    /// Provides attached dependency properties used for serialising the layout.
    /// </summary>
    public static class SerialisationProperties
    {
        /// <summary>
        /// Identifies the <see cref="Serialise"/> attached dependency property
        /// </summary>
        public static readonly DependencyProperty SerialiseProperty =
            DependencyProperty.RegisterAttached(
            "Serialise",
            typeof(bool),
            typeof(SerialisationProperties),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="SerialiseUid"/> attached dependency property
        /// </summary>
        public static readonly DependencyProperty SerialiseUidProperty =
            DependencyProperty.RegisterAttached(
            "SerialiseUid",
            typeof(string),
            typeof(SerialisationProperties),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Defaults to true, so widths are kept unless an element opts out. The Serialise flag, by
        /// contrast, defaults to false.
        /// </summary>
        public static readonly DependencyProperty SerialiseWidthProperty =
            DependencyProperty.RegisterAttached("SerialiseWidth",
                typeof(bool),
                typeof(SerialisationProperties),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets a value indicating whether the specified object should be serialised.
        /// </summary>
        /// <param name="obj">
        /// The object to get the value for.
        /// </param>
        /// <returns>
        /// true if the specified object should be serialised; otherwise, false.
        /// </returns>
        public static bool GetSerialise(DependencyObject obj)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            return (bool)obj.GetValue(SerialiseProperty);
        }

        /// <summary>
        /// Gets a uid value that is used when serialising the identifier for the specified
        /// object.
        /// </summary>
        /// <param name="obj">
        /// The object to get the value for.
        /// </param>
        /// <returns>
        /// The uid that should be used for serialising the identifier for the specified
        /// object.
        /// </returns>
        public static string GetSerialiseUid(DependencyObject obj)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            return (string)obj.GetValue(SerialiseUidProperty);
        }

        /// <summary>
        /// Gets whether the width of the specified object is kept when the layout is serialised. It
        /// is true unless set otherwise.
        /// </summary>
        public static bool GetSerialiseWidth(DependencyObject obj)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            return (bool)obj.GetValue(SerialiseWidthProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the specified object should be serialised.
        /// </summary>
        /// <param name="obj">
        /// The object to set the value for.
        /// </param>
        /// <param name="value">
        /// The value to set.
        /// </param>
        public static void SetSerialise(DependencyObject obj, bool value)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            obj.SetValue(SerialiseProperty, value);
        }

        /// <summary>
        /// Sets a uid value that is used when serialising the identifier for the specified
        /// object.
        /// </summary>
        /// <param name="obj">
        /// The object to get the value for.
        /// </param>
        /// <param name="value">
        /// The uid that should be used for serialising the identifier for the specified
        /// object.
        /// </param>
        public static void SetSerialiseUid(DependencyObject obj, string value)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            obj.SetValue(SerialiseUidProperty, value);
        }

        /// <summary>
        /// Sets whether the width of the specified object is kept when the layout is serialised.
        /// </summary>
        public static void SetSerialiseWidth(DependencyObject obj, bool value)
        {
            Contract.Requires<ArgumentNullException>(obj != null);
            obj.SetValue(SerialiseWidthProperty, value);
        }
    } // LORVIVIO.Editor.Controls.AttachedDependencyProperties.SerialisationProperties {Static Class}
} // LORVIVIO.Editor.Controls.AttachedDependencyProperties {Namespace}
