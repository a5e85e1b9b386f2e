using System;

namespace LORVIVIO.Pipeline.Automation.Common
{
    /// <summary>
    /// Roles a server task or a worker can take; a worker's capability is a combination of these.
    /// </summary>
    [Flags]
    public enum CapabilityType : long
    {
        None = 0,
        MapExport = 1L << 0,
        MapExportNetwork = 1L << 1,
        MapBuilder = 1L << 2,
        ProcessBuilder = 1L << 3,
        CutsceneExport = 1L << 4,
        CutsceneExportNetwork = 1L << 5,
        TestCapability = 1L << 6,
        CutscenePackage = 1L << 7,
        MapGTXDTask = 1L << 8,
        CodeBuilder = 1L << 9,
        Integrator = 1L << 10,
        CodeBuilder2 = 1L << 11,
        ScriptBuilder = 1L << 12,
        SmokeTester = 1L << 13,
        CommandRunner = 1L << 14,
        DatabaseManager = 1L << 15,
        CutsceneRpfBuilder = 1L << 16,
        CutSceneRPFBuilder = CutsceneRpfBuilder,
        FrameCapture = 1L << 17,
        CutsceneScripter = 1L << 18,
        FaceAnimationProcessor = 1L << 19,
        SchedulingTest = 1L << 20,
        // The smoke tester's server task and job processor name the same role.
        SmokeTest = SmokeTester,
        SmokeTestServer = SmokeTester,
        BuildCode = 1L << 23,
        CreateCutscenes = 1L << 24,
        Cutscene = 1L << 25,
        CutsceneConvert = 1L << 26,
        DetectFrameCaptureData = 1L << 27,
        EXTERNAL_DATA_COLLATOR = 1L << 28,
        // The map export and asset builder job processors name their jobs' roles.
        ExportMapData = MapExport,
        ExportZips = 1L << 30,
        ExportZipsRPF = 1L << 31,
        CreateMergedMapZip = 1L << 32,
        IvAddDefinesTask = 1L << 33,
        MetadataConvert = 1L << 34,
        RunProcessBuilder = ProcessBuilder,
        /// <summary>
        /// A task whose jobs any worker may take.
        /// </summary>
        AnySuitableMachine = 1L << 36,
    }
} // LORVIVIO.Pipeline.Automation.Common namespace
