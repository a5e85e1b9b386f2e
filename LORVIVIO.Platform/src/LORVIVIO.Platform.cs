/*
 * Declares two integer-backed data-contract enums, one labelling file kinds and one labelling game
 * build configurations, with each member's metadata held in attributes. FileType gives each kind a
 * fixed number. Most kinds also get a regex over the extension, usually with an optional leading
 * dot and often with \w standing for one leading character. They also get one or more extension
 * pairs, and some get a resource flag with Zlib compression. GameBuildType gives each
 * configuration a display name and a live-edit flag. Members marked with EnumMemberAttribute and
 * no Value are serialized by name, so renaming one changes stored data, while renumbering changes
 * anything cast to or from int.
 */
namespace LORVIVIO.Platform {
    
    
    /// <summary>
    /// Numbering is explicit and does not follow declaration order. Navmesh is declared second but
    /// holds 69, so Enum.GetValues, which sorts by value, lists it last. Each number from 0 to 69
    /// is used exactly once, so a new member needs 70 or higher. Existing numbers must stay fixed
    /// wherever they are stored as ints.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public enum FileType : int {
        
        /// <summary>
        /// Tracing "^\\.?\\wbd$" against ".ibd": the optional dot matches, 'i' fills \w, "bd"
        /// matches literally, and the string ends; "ibd" without the dot also matches, while "ibdx"
        /// fails on the $ anchor. The first FileTypeExtension argument is a concrete extension this
        /// pattern accepts. The second writes the same extension with '?' in the place where the
        /// pattern has \w.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wbd$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ibd", "?bd")]
        BoundsDictionary = 0,
        
        /// <summary>
        /// Navmesh has the same three-attribute shape as BoundsDictionary: pattern "^\\.?\\wnv$",
        /// resource flag with Zlib, and the pair "inv"/"?nv". Its number sits outside the 0–68 run.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wnv$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("inv", "?nv")]
        Navmesh = 69,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wbn$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ibn", "?bn")]
        BoundsFile = 1,
        
        /// <summary>
        /// Blendshape carries no ResourceFileType attribute, while BlendshapeDictionary at 9 does.
        /// Their patterns end in "bs" and "sd", so no extension matches both.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wbs$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ibs", "?bs")]
        Blendshape = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wcd$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("icd", "?cd")]
        ClipDictionary = 3,
        
        /// <summary>
        /// DrawableDictionary, Drawable, Fragment and TextureDictionary are the only members whose
        /// FileTypeExtension takes a third argument, each starting with '+'. Fragment's third
        /// value, "+hifr", is not formed from its first value, "ift".
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wdd$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("idd", "?dd", "+hidd")]
        DrawableDictionary = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wdr$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("idr", "?dr", "+hidr")]
        Drawable = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wft$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ift", "?ft", "+hifr")]
        Fragment = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wtd$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("itd", "?td", "+hi")]
        TextureDictionary = 7,
        
        /// <summary>
        /// Because \w also matches 'r', this pattern accepts ".rld", which SceneLinkDictionary's
        /// "^\\.?rld$" accepts as well. That one extension therefore matches two members.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wld$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ild", "?ld")]
        ClothDictionary = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wsd$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("isd", "?sd")]
        BlendshapeDictionary = 9,
        
        /// <summary>
        /// Because \w also matches 'm', this pattern accepts ".mpt", the extension
        /// MaterialTemplate's "^\\.?mpt$" matches. That one extension therefore matches two
        /// members.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wpt$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ipt", "?pt")]
        VisualEffectDictionary = 10,
        
        /// <summary>
        /// Because \w also matches 'm', this pattern accepts ".med", the extension
        /// MapExtensionDictionary's "^\\.?med$" matches. That one extension therefore matches two
        /// members.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wed$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ied", "?ed")]
        ExpressionDictionary = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wfd$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ifd", "?fd")]
        FrameFilterDictionary = 12,
        
        /// <summary>
        /// The $ follows the group, so both branches must reach the end of the string. ".imt"
        /// matches through the \wmt branch and ".meta" through the literal branch. The second
        /// extension "?mt" is also named by PSO, ResourcedPsoMetadata and FragmentTuneLinkMetadata.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?(\\wmt|meta)$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("meta", "?mt")]
        Metadata = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?(\\wmf)$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("imf", "?mf")]
        Manifest = 14,
        
        /// <summary>
        /// This member stacks two FileTypeExtension attributes, "mmc" and "dep", each with null as
        /// its second argument. Reading attributes by reflection therefore returns two instances
        /// for it. The pattern accepts either extension.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("mmc", null)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("dep", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?(mmc|dep)$")]
        ManifestComponent = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?(\\wch)$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ich", "?ch")]
        Cachefile = 16,
        
        /// <summary>
        /// The pattern "^\\.pso$" has no '?' after the escaped dot, so ".pso" matches and a bare
        /// "pso" does not. The patterns for ".rsc", ".tlnk" and the Texture extensions likewise
        /// require the dot.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.pso$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("pso", "?mt")]
        PSO = 17,
        
        /// <summary>
        /// Unlike PSO, this member carries the resource flag with Zlib compression, though both
        /// name "?mt" as their second extension.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.rsc$")]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("rsc", "?mt")]
        ResourcedPsoMetadata = 18,
        
        /// <summary>
        /// The alternation accepts ".sc" and ".sco", with or without the dot, but only "sco"
        /// appears as the first FileTypeExtension argument.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?(sc|sco)$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("sco", "?sc")]
        Script = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wtyp$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ityp", "?typ")]
        ITYP = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wmap$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("imap", "?map")]
        IMAP = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("tcs", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?tcs$")]
        TexturePipelineSpecification = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("tcp", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?tcp$")]
        TexturePipelineTemplate = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("tcl", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?tcl$")]
        TexturePipelineTemplateLink = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("tpl", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?tpl$")]
        GeneratedTexturePlatformLink = 25,
        
        /// <summary>
        /// The pattern "^\\.?rpf" has no $ anchor, so any name starting with "rpf" or ".rpf"
        /// matches, ".rpfx" included. The patterns for ExportBoundFile, AnimFile, ClipFile,
        /// MotionTree, FileList, CSharpScriptObject, Texture, QuadMesh, Mesh and SecMotion likewise
        /// have no end anchor.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("rpf", "rpf")]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?rpf")]
        RagePackFile = 26,
        
        /// <summary>
        /// The second extension is "rpf", the same value RagePackFile gives, even though this
        /// member's pattern only accepts "zip".
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("zip", "rpf")]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?zip$")]
        ZipArchive = 27,
        
        /// <summary>
        /// The second argument "cut" has no '?', and the pattern accepts both "cutxml" and "cut".
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("cutxml", "cut")]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?(cutxml|cut)$")]
        CutsceneMetadata = 28,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("bnd", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?bnd")]
        ExportBoundFile = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("anim", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?anim")]
        AnimFile = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("clip", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?clip")]
        ClipFile = 31,
        
        /// <summary>
        /// File has neither a regex nor an extension attribute. The same holds for
        /// ProcessorParameterXML, SceneXML and every member from Unknown through IntermediateMap.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        File = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wvr$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ivr", "?vr")]
        VehicleRecording = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?\\wwr$")]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("iwr", "?wr")]
        WaypointRecording = 34,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("mpo", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?mpo$")]
        MaterialObject = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("mps", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?mps$")]
        MaterialSurface = 36,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("mpt", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?mpt$")]
        MaterialTemplate = 37,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("mpi", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?mpi$")]
        MaterialTemplateExport = 38,
        
        /// <summary>
        /// The pattern accepts both "imvf" and "mrf". Without $, names that merely start with
        /// either, such as ".mrfx", match too.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("imvf", "mrf")]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?(imvf|mrf)")]
        MotionTree = 39,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("node", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?node$")]
        TetrahedronNode = 40,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("ele", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?ele$")]
        TetrahedronElement = 41,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("rld", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?rld$")]
        SceneLinkDictionary = 42,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("med", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?med$")]
        MapExtensionDictionary = 43,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("occl", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?occl$")]
        Occlusion = 44,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessorParameterXML = 45,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SceneXML = 46,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("filelist", "?filelist")]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?filelist")]
        FileList = 47,
        
        /// <summary>
        /// The class [a-s|u-z] admits every lowercase letter except 't' before "cs". So ".acs"
        /// matches here, while ".tcs" matches only TexturePipelineSpecification. With no $, "cso"
        /// followed by more text also matches. AllowAdditionalPeriod(true) appears on this member
        /// alone.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("cso", "?script")]
        [LORVIVIO.Platform.Attributes.AllowAdditionalPeriod(true)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?(cso|[a-s|u-z]cs)")]
        CSharpScriptObject = 48,
        
        /// <summary>
        /// Texture lists four FileTypeExtension attributes, all with null second arguments. Its
        /// pattern needs the leading dot. ".tiff" matches through the "tif" branch, because nothing
        /// after the group has to match.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("dds", null)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("png", null)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("tif", null)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("tiff", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.(dds|png|tif|tiff)")]
        Texture = 49,
        
        /// <summary>
        /// QuadMesh has a pattern but no FileTypeExtension attribute. Mesh's "^\\.?mesh" does not
        /// accept "quad_mesh", because ^ requires "mesh" at the start.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?quad_mesh")]
        QuadMesh = 50,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("mesh", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?mesh")]
        Mesh = 51,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("taint", null)]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?taint$")]
        Tainted = 52,
        
        /// <summary>
        /// The second extension "?sm" does not fit this member's own pattern, which only accepts
        /// names starting with "sec_motion".
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("sec_motion", "?sm")]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.?sec_motion")]
        SecMotion = 53,
        
        /// <summary>
        /// This member has the resource flag with Zlib, a pattern that requires the dot, and "?mt"
        /// as its second extension, the same as PSO and Metadata.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Platform.Attributes.ResourceFileType(true, LORVIVIO.Platform.ResourceCompressionType.Zlib)]
        [LORVIVIO.Platform.Attributes.FileTypeExtension("tlnk", "?mt")]
        [LORVIVIO.Base.Attributes.RegexAttribute("^\\.tlnk$")]
        FragmentTuneLinkMetadata = 54,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 55,
        /// <summary>
        /// XML particle effect header; no extension maps to it yet.
        /// </summary>
        XMLPtxHeader = 56,
        /// <summary>
        /// Union container around another file type; no extension maps to it yet.
        /// </summary>
        FileContainer = 57,
        /// <summary>
        /// Water data file; its texture specifications are read like a drawable's.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WaterFile = 58,
        /// <summary>
        /// Map asset bound to a high-detail texture dictionary (HTD binding).
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MapHTD = 59,
        /// <summary>
        /// Map asset bound to a high-detail texture dictionary (HTN binding).
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MapHTN = 60,
        /// <summary>
        /// Map asset paired with its high-detail texture dictionary.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MapPTx = 61,
        /// <summary>
        /// Map drawable bound to a high-detail texture dictionary (dTxD binding).
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MapDNx = 62,
        /// <summary>
        /// Map pipeline zip kinds (metadata, export stream, containers, drawables, texture
        /// dictionaries) and the intermediate map; the map processors compare against these.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZipArchiveMetaData = 63,
        /// <summary>
        /// Like the rest of the 55–68 block, this member has no regex or extension attribute.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZipArchiveExportStream = 64,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZipArchiveContainers = 65,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZipArchiveDrawables = 66,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZipTXD = 67,
        /// <summary>
        /// IntermediateMap closes the contiguous run at 68. The next unused number is 70, because
        /// Navmesh holds 69.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IntermediateMap = 68,
    }
    
    /// <summary>
    /// Build configurations are numbered 0 to 18 in declaration order. CanLiveEdit is true only for
    /// Beta, BankRelease and Debug (0, 1, 2), and false for every other member.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public enum GameBuildType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Beta")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(true)]
        Beta = 0,
        
        /// <summary>
        /// The display name adds a space ("Bank Release") where the member name has none. The only
        /// other members whose display names differ from their names are the four GameTool members
        /// at 15–18.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Bank Release")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(true)]
        BankRelease = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Debug")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(true)]
        Debug = 2,
        
        /// <summary>
        /// Release is the first member with CanLiveEdit(false). Every member after it keeps false,
        /// including the LLVM and GameTool variants of the three live-editable builds.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Release")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Release = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Release_PGI")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Release_PGI = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Release_LTCG")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Release_LTCG = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("BankRelease_ASAN")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        BankRelease_ASAN = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Release_ASAN")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Release_ASAN = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Final")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Final = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Profile")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Profile = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Profile_LTCG")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Profile_LTCG = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Beta_LLVM")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Beta_LLVM = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("BankRelease_LLVM")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        BankRelease_LLVM = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Debug_LLVM")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Debug_LLVM = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Release_LLVM")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        Release_LLVM = 14,
        
        /// <summary>
        /// GameToolDebug through GameToolRelease form the last group, with display names that
        /// separate "GameTool" from the configuration by a space.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("GameTool Debug")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        GameToolDebug = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("GameTool Beta")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        GameToolBeta = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("GameTool Bank Release")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        GameToolBankRelease = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        [LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("GameTool Release")]
        [LORVIVIO.Platform.Attributes.CanLiveEdit(false)]
        GameToolRelease = 18,
    }
}
