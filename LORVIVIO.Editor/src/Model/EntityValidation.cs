using System.Collections.Generic;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// An object for giving the user feedback (collection of warnings and errors) about the
    /// validation of an entity (object or property inside an object)
    /// </summary>
    public class EntityValidation
    {
        #region Private Members

        /// <summary>
        /// The errors and warnings lists are created in every constructor and never replaced, so
        /// callers can add to them without a null check.
        /// </summary>
        private List<string> _errors;
        private List<string> _warnings;
        /// <summary>
        /// This field stays null when the parameterless constructor is used.
        /// </summary>
        private ValidationLocation _location;

        #endregion

        #region Constructor

        public EntityValidation()
        {
            _errors = new List<string>();
            _warnings = new List<string>();
        }

        public EntityValidation(ValidationLocation location)
        {
            _errors = new List<string>();
            _warnings = new List<string>();
            _location = location;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// This returns the live list rather than a copy, so entries added by callers become part
        /// of this validation.
        /// </summary>
        public List<string> Errors
        {
            get { return _errors; }
        }

        public List<string> Warnings
        {
            get { return _warnings; }
        }

        public ValidationLocation Location
        {
            get { return _location; }
        }

        #endregion
    }
}
