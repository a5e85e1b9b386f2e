/*
 * Attribute wrapping one platform string set by the constructor. No AttributeUsage is declared, so
 * any target is allowed.
 */
using System;

namespace LORVIVIO.Platform.Attributes
{
    public class GamePlatformStringAttribute : Attribute
    {
        public GamePlatformStringAttribute(String platform)
        {
            GamePlatform = platform;
        }

        public String GamePlatform
        {
            get;
            private set;
        }
    }

} // LORVIVIO.Platform.Attributes namespace
