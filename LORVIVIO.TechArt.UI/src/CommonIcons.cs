/*
 * Exposes shared bitmap icons as static read-only properties, each filled by passing a relative
 * resource path to AssemblyImage.Resolve in a static initializer. All of these initializers run
 * once, no later than the first access to any icon, so the cost of resolving every image, and any
 * exception Resolve raises, comes at that first access rather than at the icon that caused it. The
 * colour-pick path is also a public constant, so cursor code can open the same file as a raw
 * resource stream.
 */
using System.Windows.Media.Imaging;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Specifies shared icons used throughout the app
    /// </summary>
    public static class CommonIcons
    {
        #region Properties

        /// <summary>
        /// Account is the only icon here whose file name is not square, at 120x160.
        /// </summary>
        public static BitmapSource Account { get; } = AssemblyImage.Resolve("Resource/account/120x160.png");
        /// <summary>
        /// Canceled16 resolves the same file as Faulted16, and Canceled24 the same file as
        /// Faulted24, so these two states show the same picture.
        /// </summary>
        public static BitmapSource Canceled16 { get; } = AssemblyImage.Resolve("Resource/faulted16.png");
        public static BitmapSource Canceled24 { get; } = AssemblyImage.Resolve("Resource/faulted24.png");
        /// <summary>
        /// Reading the constant declared further down is fine despite the textual order, because a
        /// const is fixed at compile time and is not set by the static initializers.
        /// </summary>
        public static BitmapSource ColorPick24 { get; } = AssemblyImage.Resolve(COLOR_PICK_RESOURCE_PATH);
        public static BitmapSource Completed16 { get; } = AssemblyImage.Resolve("Resource/completed16.png");
        public static BitmapSource Completed24 { get; } = AssemblyImage.Resolve("Resource/completed24.png");
        public static BitmapSource Email16 { get; } = AssemblyImage.Resolve("Resource/email/16x16.png");
        public static BitmapSource Explorer16 { get; } = AssemblyImage.Resolve("Resource/explorer/16x16.png");
        public static BitmapSource Explorer24 { get; } = AssemblyImage.Resolve("Resource/explorer/24x24.png");
        public static BitmapSource Faulted16 { get; } = AssemblyImage.Resolve("Resource/faulted16.png");
        public static BitmapSource Faulted24 { get; } = AssemblyImage.Resolve("Resource/faulted24.png");
        public static BitmapSource Hidden24 { get; } = AssemblyImage.Resolve("Resource/hidden/24x24.png");
        public static BitmapSource P4V16 { get; } = AssemblyImage.Resolve("Resource/p4v/16x16.png");
        public static BitmapSource Paint16 { get; } = AssemblyImage.Resolve("Resource/paint/16x16.png");
        public static BitmapSource PriorityHigh16 { get; } = AssemblyImage.Resolve("Resource/priority_high/16x16.png");
        public static BitmapSource PriorityHigh24 { get; } = AssemblyImage.Resolve("Resource/priority_high/24x24.png");
        public static BitmapSource PriorityHighest16 { get; } = AssemblyImage.Resolve("Resource/priority_highest/16x16.png");
        public static BitmapSource PriorityLow16 { get; } = AssemblyImage.Resolve("Resource/priority_low/16x16.png");
        public static BitmapSource PriorityLowest16 { get; } = AssemblyImage.Resolve("Resource/priority_lowest/16x16.png");
        public static BitmapSource PriorityNormal16 { get; } = AssemblyImage.Resolve("Resource/priority_normal/16x16.png");
        /// <summary>
        /// Flat files carry the size as a name suffix, as in processing16.png, while folder icons
        /// use a WIDTHxHEIGHT file name such as 16x16.png; a new size for an existing icon should
        /// follow that icon's layout.
        /// </summary>
        public static BitmapSource Processing16 { get; } = AssemblyImage.Resolve("Resource/processing16.png");
        public static BitmapSource Processing24 { get; } = AssemblyImage.Resolve("Resource/processing24.png");
        public static BitmapSource Queued16 { get; } = AssemblyImage.Resolve("Resource/queued16.png");
        public static BitmapSource Queued24 { get; } = AssemblyImage.Resolve("Resource/queued24.png");
        public static BitmapSource Solvitra24 { get; } = AssemblyImage.Resolve("Resource/solvitra/24x24.png");
        public static BitmapSource SemiVisible24 { get; } = AssemblyImage.Resolve("Resource/semi_visible/24x24.png");
        public static BitmapSource Swarm16 { get; } = AssemblyImage.Resolve("Resource/swarm/16x16.png");
        public static BitmapSource TriggerSubmittedChangelist16 { get; } = AssemblyImage.Resolve("Resource/trigger_submitted_changelist/16x16.png");
        public static BitmapSource TriggerTime16 { get; } = AssemblyImage.Resolve("Resource/trigger_time/16x16.png");
        public static BitmapSource TriggerUser16 { get; } = AssemblyImage.Resolve("Resource/trigger_user/16x16.png");
        public static BitmapSource Visible24 { get; } = AssemblyImage.Resolve("Resource/visible/24x24.png");
        public static BitmapSource Houdini24 { get; } = AssemblyImage.Resolve("Resource/houdini/24x24.png");
        public static BitmapSource Houdini16 { get; } = AssemblyImage.Resolve("Resource/houdini/16x16.png");
        public static BitmapSource Pause16 { get; } = AssemblyImage.Resolve("Resource/pause/16x16.png");
        public static BitmapSource TerrainManager24 { get; } = AssemblyImage.Resolve("Resource/terrain_manager/24x24.png");
        /// <summary>
        /// Lock is the only icon offered at 16, 24 and 32 pixels.
        /// </summary>
        public static BitmapSource Lock16 { get; } = AssemblyImage.Resolve("Resource/lock/16x16.png");
        public static BitmapSource Lock24 { get; } = AssemblyImage.Resolve("Resource/lock/24x24.png");
        public static BitmapSource Lock32 { get; } = AssemblyImage.Resolve("Resource/lock/32x32.png");
        public static BitmapSource ErrorDisabled16 { get; } = AssemblyImage.Resolve("Resource/error_disabled/16x16.png");
        public static BitmapSource GenericAsset48 { get; } = AssemblyImage.Resolve("Resource/genericAsset48.png");
        public static BitmapSource MultipleItems48 { get; } = AssemblyImage.Resolve("Resource/multiple48.png");
        public static BitmapSource NoSelection48 { get; } = AssemblyImage.Resolve("Resource/noSelection48.png");
        #endregion

        #region Constants
        /// <summary>
        /// Kept as a public const so CommonCursors can load this file with
        /// Application.GetResourceStream; reading it there does not run this class's icon
        /// initializers, because a const value is compiled into the caller.
        /// </summary>
        public const string COLOR_PICK_RESOURCE_PATH = "Resource/colorPicker/24x24.png";
        #endregion
    }
}
