namespace LORVIVIO.SceneXml.Validation
{
    using System.Collections.Generic;

    #region IObjectDefValidator
    /// <summary>
    /// Validator that is ran for each scene object def
    /// </summary>
    public abstract class IObjectDefValidator : IValidator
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
        /// interface method for validating the scene object def that you need to override
        /// </summary>
        /// <param name="obj">object to validate on</param>
        /// <returns>true if valid; false otherwise</returns>
        public abstract bool Validate(ObjectDef obj, Scene scene, ValidatorOptions options);
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Default constructor (required)
        /// </summary>
        public IObjectDefValidator()
        {
            // These maps are shared by every Validate call on this instance, so when it runs once
            // per object, messages for all objects build up here under their own keys and are
            // never cleared.
            Errors = new Dictionary<ObjectDef, List<string>>();
            // The same object can appear as a key in both Errors and Warnings; a key only appears
            // once something has been added for it, so an empty map means nothing was reported.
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
}
