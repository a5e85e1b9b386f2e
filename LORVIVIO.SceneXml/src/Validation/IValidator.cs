namespace LORVIVIO.SceneXml.Validation
{
    using System.Collections.Generic;

    #region IValidator
    /// <summary>
    /// Basic interface for SceneObject validators 
    /// </summary>
    public interface IValidator
    {
        #region Properties
        /// <summary>
        /// Enables/Disables the validator
        /// </summary>
        bool Enabled { get;  }

        /// <summary>
        /// Error dictionary (key is scene object (container only if container and only container is corrupt
        /// value is List<string>
        /// </summary>
        Dictionary<ObjectDef, List<string>> Errors { get; }

        /// <summary>
        /// Warning dictionary (key is scene object (container only if container and only container is corrupt
        /// value is List<string>
        /// </summary>
        Dictionary<ObjectDef, List<string>> Warnings { get; }
        #endregion
    }
    #endregion
}
