namespace LORVIVIO.Configuration
{
    using LORVIVIO.Platform;

    /// <summary>
    /// Defines a platform target.
    /// </summary>
    public interface ITarget : ICanImportEnvironment, IHasEnvironment
    {
        /// <summary>
        /// The branch that this target is attached to.
        /// </summary>
        IBranch Branch { get; }

        /// <summary>
        /// 
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// 
        /// </summary>
        string NonFinalResourcePath { get; }

        /// <summary>
        /// 
        /// </summary>
        Platform Platform { get; }

        /// <summary>
        /// 
        /// </summary>
        string ResourcePath { get; }

        /// <summary>
        /// 
        /// </summary>
        string ShaderPath { get; }

        /// <summary>
        /// 
        /// </summary>
        string ShaderExtension { get; }

        /// <summary>
        /// Like the project's version, returns true when the path is rooted and fills the prefix
        /// through the out parameter.
        /// </summary>
        bool IsRootedPath(string path, out string prefix);
        /// <summary>
        /// These getters hand back per-target tool paths and argument strings for local or
        /// distributed (XGE) conversion.
        /// </summary>
        string GetRagebuilderExecutable();
        string GetRagebuilderConvertXGEArguments();
        string GetRagebuilderConvertXGEScript();
        string GetRagebuilderScriptDirectory();
        string GetRagebuilderConvertLocalArguments();
    }
}
