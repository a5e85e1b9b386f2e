/*
 * Enumeration naming each tools application, from AnimationToolkit through MaterialPresetEditor.
 */
namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public enum SolvitraApplication
    {
        /// <summary>
        /// Values are implicit, counting up from zero in declaration order, so inserting a member
        /// shifts the value of every later one.
        /// </summary>
        AnimationToolkit,
        AnimSceneEditor,
        ApplicationLauncher,
        AssetBrowser,
        AutomationMonitor,
        BuildManager,
        CharacterRollover,
        ClipEditor,
        ContentTreeWizard,
        DialogueStar,
        GameLauncher,
        HashComputer,
        Installer,
        LogHistory,
        MapEditor,
        MapViewer,
        MeshViewer,
        MaterialToolkit,
        MetadataEditor,
        ParentTXDEditor,
        PBRTool,
        PlayMission,
        PlayAnimation,
        PlayCutscene,
        Rag,
        ResourceViewer,
        RpfComparer,
        RpfViewer,
        ShortcutMenu,
        SysTray,
        TargetManager,
        Teleport,
        ToolsService,
        UniversalLogViewer,
        UserPermissionsEditor,
        VaultVisualClient,
        /// <summary>
        /// Members from here on break alphabetical order; appending at the end keeps existing
        /// numeric values stable.
        /// </summary>
        MaxDLCWizard,
        RagebuilderUnitTests,
        DLCContentPackWizard,
        MaterialPresetEditor
    } // SolvitraApplication
} // LORVIVIO.Configuration
