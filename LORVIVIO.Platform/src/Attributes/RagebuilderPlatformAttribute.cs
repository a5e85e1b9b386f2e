/*
 * Attribute holding one platform string, assigned by the constructor and exposed read-only through
 * RagebuilderPlatform.
 */
using System;

namespace LORVIVIO.Platform.Attributes
{
    public class RagebuilderPlatformAttribute : Attribute
    {
        public RagebuilderPlatformAttribute(String platform)
        {
            RagebuilderPlatform = platform;
        }

        public String RagebuilderPlatform
        {
            get;
            private set;
        }
    }
}
