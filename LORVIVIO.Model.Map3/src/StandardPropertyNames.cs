using System;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Names of the map model properties that raise change notifications.
    /// </summary>
    public static class StandardPropertyNames
    {
        public const String ChildEntities = "ChildEntities";
        public const String FragmentCount = "FragmentCount";
        public const String IsCloth = "IsCloth";
        public const String Portals = "Portals";
        public const String Rooms = "Rooms";
    } // StandardPropertyNames
} // LORVIVIO.Model.Map3 namespace
