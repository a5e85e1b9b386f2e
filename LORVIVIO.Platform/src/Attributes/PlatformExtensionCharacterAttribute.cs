using System;

namespace LORVIVIO.Platform.Attributes
{
    /// <summary>
    /// Determines what extension radix a platform has.
    /// </summary>
    public class PlatformExtensionCharacterAttribute : Attribute
    {
        public PlatformExtensionCharacterAttribute(char character)
        {
            // Stored as given; no characters are filtered.
            ExtensionCharacter = character;
        }

        public char ExtensionCharacter { get; private set; }
    }
}
