namespace LORVIVIO.SceneXml.Validation
{
    using System;
    using System.Collections.Generic;

    #region ISceneValidator
    /// <summary>
    /// Validator that is ran once against a scene
    /// </summary>
    public abstract class ISceneValidator : IValidator
    {
        #region Properties
        /// <summary>
        /// Enables/Disables the validator
        /// </summary>
        public virtual bool Enabled { get { return true; } }

        /// <summary>
        /// Error dictionary (key is scene object (container only if container and only container is corrupt
        /// value is List<string>
        /// </summary>
        public Dictionary<ObjectDef, List<string>> Errors { get; private set; }
        
        /// <summary>
        /// Warning dictionary (key is scene object (container only if container and only container is corrupt
        /// value is List<string>
        /// </summary>
        public Dictionary<ObjectDef, List<string>> Warnings { get; private set; }
        #endregion

        #region Interface Methods
        /// <summary>
        /// interface method for validating the scene that you need to override
        /// </summary>
        /// <param name="scene">scene to validate on</param>
        /// <returns>true if valid; false otherwise</returns>
        public abstract bool Validate(Scene scene, ValidatorOptions options);
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Default constructor (required)
        /// </summary>
        public ISceneValidator()
        {
            // Both maps start empty and are created only here, since the setters are private;
            // AddError and AddWarning then add to them in place, so one instance keeps its
            // messages across calls to Validate.
            Errors = new Dictionary<ObjectDef, List<string>>();
            // Warnings are kept apart from Errors, so an object can hold entries in both, and
            // having only warnings adds no key to Errors.
            Warnings = new Dictionary<ObjectDef, List<string>>();
        }

        /// <summary>
        /// Adds an error
        /// </summary>
        protected virtual void AddError(ObjectDef obj, string error)
        {
            // if the error key doesnt exist, make a new list for it
            if (!Errors.ContainsKey(obj))
                Errors.Add(obj, new List<string>());

            // add the error to the dictionary
            Errors[obj].Add(error);
        }

        /// <summary>
        /// Adds a warning
        /// </summary>
        protected virtual void AddWarning(ObjectDef obj, string warning)
        {
            // if the warning key doesnt exist, make a new list for it
            if (!Warnings.ContainsKey(obj))
                Warnings.Add(obj, new List<string>());

            // add the warning to the dictionary
            Warnings[obj].Add(warning);
        }
        #endregion
    }
    #endregion

    #region ValidatorOptions
    /// <summary>
    /// Options are looked up by string key with the default case-sensitive comparer, and values
    /// come back as object, so a validator must cast them and handle a missing key itself.
    /// </summary>
    public class ValidatorOptions : Dictionary<String, Object>
    {
    }
    #endregion
}
