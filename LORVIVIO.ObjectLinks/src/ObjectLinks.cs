/*
 * Integer-backed enums that describe object links: the link channel, a platform category,
 * combinable status bits, a meta type and a three-way search option. There are no methods or
 * state, and every member's number is set explicitly.
 */
using System;
using LORVIVIO.ObjectLinks;

namespace LORVIVIO.ObjectLinks
{
    /// <summary>
    /// Channel links types - tinclude drawable lod, hd subs etc.
    /// </summary>
    public enum LinkChannel : int
    {
        /// <summary>
        /// Channels are numbered 0 through 7 with no gaps, and each carries a display-name
        /// attribute string.
        /// </summary>
        [LORVIVIO.Base.Attributes.FieldDisplayName("Scene_LOD")]
        LinkChannelSceneLod = 0,
        [LORVIVIO.Base.Attributes.FieldDisplayName("Drawable_LOD")]
        LinkChannelDrawableLod = 1,
        [LORVIVIO.Base.Attributes.FieldDisplayName("Render_Sim")]
        LinkChannelRenderSim = 2,
        [LORVIVIO.Base.Attributes.FieldDisplayName("Cloth_Collision")]
        LinkChannelClothCollision = 3,
        [LORVIVIO.Base.Attributes.FieldDisplayName("Unused!")]
        LinkChannelUnused = 4,
        [LORVIVIO.Base.Attributes.FieldDisplayName("CombinerMesh")]
        LinkChannelCombinerMesh = 5,
        [LORVIVIO.Base.Attributes.FieldDisplayName("ShadowMesh")]
        LinkChannelShadowMesh = 6,
        [LORVIVIO.Base.Attributes.FieldDisplayName("CustomHelperLink")]
        LinkChannelCustomHelper = 7
    };

    public enum LinkChannelCategory : int
    {
        LinkChannelCatNone = 0,
        LinkChannelCatPS3 = 1,
        LinkChannelCatXBOX = 2,
        LinkChannelCatPC = 3
    }

    /// <summary>
    /// Each value is a distinct power of two, so statuses combine in one int; for example,
    /// LinkStatusUnresolved | LinkStatusNoAsset gives 3, and LinkStatusNone (0) means no bits are
    /// set.
    /// </summary>
    [FlagsAttribute]
    public enum LinkStatusFlags : int
    {
        LinkStatusNone = 0,
        LinkStatusUnresolved = 1,
        LinkStatusNoAsset = 2,
        LinkStatusTargetChanged = 4,
        LilnkStatusCorrupt = 8,
        LinkStatusResolved = 16,
        LinkStatusWasCached = 32,
        LinkStatusSrcUnresolved = 64,
        /// <summary>
        /// The requested operation has been carried out.
        /// </summary>
        Done = 128,
    }

    public enum MetaTypes : int
    {
        MetaTypeLinks = 0
    }

    /// <summary>
    /// Three cases instead of a bool, with Either as a third option beside AsChild and AsParent.
    /// </summary>
    public enum SearchTroolean : int
    {
        AsChild = 0,
        AsParent = 1,
        Either = 2
    }
}
