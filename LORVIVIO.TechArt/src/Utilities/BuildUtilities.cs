namespace LORVIVIO.TechArt.Utilities
{
    public static class BuildUtilities
    {
        public static bool IsDebug
        {
#if DEBUG
            get { return (true); }
#else
            get { return (false); }
#endif
        }

        public static bool IsRelease
        {
#if DEBUG
            get { return (false); }
#else
            get { return (true); }
#endif
        }
    }
}
