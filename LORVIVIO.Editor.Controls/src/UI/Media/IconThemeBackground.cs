namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a type that contains an instance of a icon theme background color.
    /// </summary>
    public readonly struct IconThemeBackground
    {
        /// <summary>
        /// Gets the icon theme background with a transparent value.
        /// </summary>
        public static readonly IconThemeBackground Transparent = new IconThemeBackground(true);

        /// <summary>
        /// Initializes a new instance of the <see cref="IconThemeBackground"/> struct to a fixed
        /// background color.
        /// </summary>
        /// <param name="red">
        /// The background color red component.
        /// </param>
        /// <param name="green">
        /// The background color green component.
        /// </param>
        /// <param name="blue">
        /// The background color blue component.
        /// </param>
        private IconThemeBackground(byte red, byte green, byte blue)
        {
            IsTransparent = false;
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IconThemeBackground"/> struct to
        /// transparent.
        /// </summary>
        /// <param name="transparent">
        /// Dummy parameter to be used only for setting it to transparency since the major constructor
        /// doesn't support a true or false argument.
        /// </param>
        private IconThemeBackground(bool transparent)
        {
            // Transparent stores RGB 0, 0, 0 alongside the flag.
            IsTransparent = transparent;
            Red = 0;
            Green = 0;
            Blue = 0;
        }

        /// <summary>
        /// Gets a value indicating whether this background is transparent or not.
        /// </summary>
        public bool IsTransparent { get; }

        /// <summary>
        /// Gets the background color red component.
        /// </summary>
        public byte Red { get; }

        /// <summary>
        /// Gets the background color green component.
        /// </summary>
        public byte Green { get; }

        /// <summary>
        /// Gets the background color blue component.
        /// </summary>
        public byte Blue { get; }

        /// <summary>
        /// Determines whether two <see cref="IconThemeBackground"/> instances are not equal.
        /// </summary>
        /// <param name="a">
        /// The first instance to compare.
        /// </param>
        /// <param name="b">
        /// The second instance to compare.
        /// </param>
        /// <returns>
        /// A boolean value indicating whether the specified instances are not equal to each other.
        /// </returns>
        public static bool operator !=(in IconThemeBackground a, in IconThemeBackground b)
        {
            // Both operators use the same RGB-only comparison as the private Equals.
            return !Equals(a, b);
        }

        /// <summary>
        /// Determines whether two <see cref="IconThemeBackground" /> instances are equal.
        /// </summary>
        /// <param name="a">
        /// The first instance to compare.
        /// </param>
        /// <param name="b">
        /// The second instance to compare.
        /// </param>
        /// <returns>
        /// A boolean value indicating whether the specified instances are equal to each other.
        /// </returns>
        public static bool operator ==(in IconThemeBackground a, in IconThemeBackground b)
        {
            return Equals(a, b);
        }

        /// <summary>
        /// Creates an icon theme background with the specified RGB color.
        /// </summary>
        /// <param name="red">
        /// The background color red component.
        /// </param>
        /// <param name="green">
        /// The background color green component.
        /// </param>
        /// <param name="blue">
        /// The background color blue component.
        /// </param>
        /// <returns>
        /// A new <see cref="IconThemeBackground"/> instance that represents the specified RGB
        /// color.
        /// </returns>
        public static IconThemeBackground FromRGB(byte red, byte green, byte blue)
        {
            return new IconThemeBackground(red, green, blue);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">
        /// The <see cref="object" /> to compare with this instance.
        /// </param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="object" /> is equal to this instance;
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Null and values of any other type compare unequal.
            if (obj is IconThemeBackground background)
            {
                return Equals(this, background);
            }

            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data
        /// structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash uses the same integer as equality, so equal instances always hash alike.
            return this.ToInteger().GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // For example, FromRGB(0x12, 0x34, 0x56) prints "0xFF123456", and Transparent prints
            // "0xFF000000", the same as black.
            return $"0x{this.ToInteger():X8}";
        }

        /// <summary>
        /// Determines whether two <see cref="IconThemeBackground" /> instances are
        /// equal to each other.
        /// </summary>
        /// <param name="a">
        /// The first instance to compare.
        /// </param>
        /// <param name="b">
        /// The second instance to compare.
        /// </param>
        /// <returns>
        /// A boolean value indicating whether the specified instances are equal to each other.
        /// </returns>
        private static bool Equals(in IconThemeBackground a, in IconThemeBackground b)
        {
            // Only the RGB components are compared; IsTransparent is not included, so Transparent
            // compares equal to FromRGB(0, 0, 0).
            return a.ToInteger() == b.ToInteger();
        }

        /// <summary>
        /// Gets the unsigned integer representation of this structure.
        /// </summary>
        /// <returns>
        /// The unsigned value of this structure.
        /// </returns>
        private uint ToInteger()
        {
            // The top byte is always 0xFF. For example, R 1, G 2, B 3 gives 0xFF010203.
            return 0xFF000000U | ((uint)this.Red << 16) | ((uint)this.Green << 8) | this.Blue;
        }
    }
} // LORVIVIO.Editor.UI.Media
