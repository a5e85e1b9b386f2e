using System;

namespace LORVIVIO.Pipeline.Automation.Common.Triggers
{
    /// <summary>
    /// Tokens a changelist description may carry ("#Token=value") to steer the jobs it triggers.
    /// </summary>
    public enum BuildToken
    {
        AnimationName,
        BranchChangelist,
        Buildtokentesting,
        ChangelistNumber,
        CutSceneName,
        CutSceneNameForShotgun,
        Cutscene,
        ERRCAPBUILD,
        FaceAnimation,
        GAMEARGS,
        SceneAnimDictionaryChangelist,
        SceneSceneScriptDataChangelist,
        SceneVGLFileChangelist,
        SceneXMLPathVersionChangelist,
    }
} // LORVIVIO.Pipeline.Automation.Common.Triggers namespace
