using System.Diagnostics;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Provides parameters for creating icons.
    /// </summary>
    [DebuggerDisplay("Size = {Size}, Weight = {ThemeBackground}, Enabled = {Enabled}")]
    public partial class IconParameters
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IconParameters"/> class.
        /// </summary>
        /// <param name="size">
        /// The width and height of the icon.
        /// </param>
        public IconParameters(int size)
        {
            // Size is stored as given, with no range check; zero or negative values are accepted.
            this.Size = size;
            // Constructors that take no background default to Transparent and enabled, matching
            // RemoveBackground.
            this.ThemeBackground = IconThemeBackground.Transparent;
            this.Enabled = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IconParameters"/> class.
        /// </summary>
        /// <param name="size">
        /// The width and height of the icon.
        /// </param>
        /// <param name="themeBackground">
        /// The theme background upon which this icon will be drawn.
        /// </param>
        public IconParameters(int size, IconThemeBackground themeBackground)
        {
            this.Size = size;
            this.ThemeBackground = themeBackground;
            this.Enabled = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IconParameters"/> class.
        /// </summary>
        /// <param name="size">
        /// The width and height of the icon.
        /// </param>
        /// <param name="enabled">
        /// A value indicating whether the enabled or disabled version of the icon should be
        /// returned.
        /// </param>
        public IconParameters(int size, bool enabled)
        {
            this.Size = size;
            this.ThemeBackground = IconThemeBackground.Transparent;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IconParameters"/> class.
        /// </summary>
        /// <param name="size">
        /// The width and height of the icon.
        /// </param>
        /// <param name="themeBackground">
        /// The theme background upon which this icon will be drawn.
        /// </param>
        /// <param name="enabled">
        /// A value indicating whether the enabled or disabled version of the icon should be
        /// returned.
        /// </param>
        public IconParameters(int size, IconThemeBackground themeBackground, bool enabled)
        {
            this.Size = size;
            this.ThemeBackground = themeBackground;
            this.Enabled = enabled;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the enabled or disabled version of the icon should be
        /// returned.
        /// </summary>
        public bool Enabled { get; }

        /// <summary>
        /// Gets the width and height of the icon.
        /// </summary>
        public int Size { get; }

        /// <summary>
        /// Gets the theme background upon which this icon will be drawn.
        /// </summary>
        public IconThemeBackground ThemeBackground { get; }
        #endregion

        #region Operators
        /// <summary>
        /// Determines whether the two specified <see cref="IconParameters"/> objects are not
        /// equal.
        /// </summary>
        /// <param name="a">
        /// The first <see cref="IconParameters"/> object to compare.
        /// </param>
        /// <param name="b">
        /// The second <see cref="IconParameters"/> object to compare.
        /// </param>
        /// <returns>
        /// True if the specified <see cref="IconParameters"/> objects are not equal; otherwise,
        /// false.
        /// </returns>
        public static bool operator !=(IconParameters a, IconParameters b)
        {
            // Defined through == so the two operators cannot disagree.
            return !(a == b);
        }

        /// <summary>
        /// Determines whether the two specified <see cref="IconParameters"/> objects are equal.
        /// </summary>
        /// <param name="a">
        /// The first <see cref="IconParameters"/> object to compare.
        /// </param>
        /// <param name="b">
        /// The second <see cref="IconParameters"/> object to compare.
        /// </param>
        /// <returns>
        /// True if the specified <see cref="IconParameters"/> objects are equal; otherwise, false.
        /// </returns>
        public static bool operator ==(IconParameters a, IconParameters b)
        {
            // Null on both sides compares equal; null on one side only compares unequal.
            return Equals(a, b);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether the <see cref="IconParameters"/> object specified is equal to the
        /// current <see cref="IconParameters"/> object.
        /// </summary>
        /// <param name="obj">
        /// The object to compare with the current <see cref="IconParameters"/> object.
        /// </param>
        /// <returns>
        /// True if the specified <see cref="IconParameters"/> object is equal to the current
        /// <see cref="IconParameters"/> object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The private static overload is chosen as the closer match. A null or a
            // non-IconParameters object becomes null and so compares unequal, since this instance
            // is never null.
            return Equals(this, obj as IconParameters);
        }

        /// <summary>
        /// Gets the hash code for the current object.
        /// </summary>
        /// <returns>
        /// The hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            // bool hashes to 1 for true and 0 for false, so Size 16 enabled and Size 17 disabled
            // both give 17 before the background term. Such instances collide but still compare by
            // Equals.
            return this.Enabled.GetHashCode() ^ this.Size ^ this.ThemeBackground.GetHashCode();
        }

        /// <summary>
        /// Removed any background from this <see cref="IconParameters"/> instance.
        /// </summary>
        /// <returns>
        /// A new <see cref="IconParameters"/> instance with no theme background.
        /// </returns>
        public IconParameters RemoveBackground()
        {
            // A new instance is returned even when the background is already Transparent. The size
            // and enabled state are carried over unchanged.
            return new IconParameters(this.Size, this.Enabled);
        }

        private static bool Equals(IconParameters a, IconParameters b)
        {
            // Both comparisons cast to object so they test references; the overloaded == calls
            // back into this method and would recurse without end.
            if ((object)a == (object)b)
            {
                return true;
            }

            // Exactly one side is null here, because two nulls already matched as the same
            // reference above.
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            // Only two distinct, non-null instances reach this call.
            return EqualsCore(a, b);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Media.Imaging.IconParameters {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
