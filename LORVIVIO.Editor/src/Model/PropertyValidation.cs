/*
 * Holds one validation result for a named property: a single error string and a single warning
 * string, plus an optional location, all fixed at construction because every property exposes only
 * a getter.
 */
namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// An object for giving the user feedback (warnings and errors) about the
    /// validation of a property in an object.
    /// </summary>
    public class PropertyValidation
    {
        #region Private Members

        private string _name;
        private string _error;
        private string _warning;
        private ValidationLocation _location;

        #endregion

        #region Constructor
        /// <summary>
        /// Leaves the location at its default value; callers that need a location use the
        /// four-argument overload.
        /// </summary>
        public PropertyValidation(string name, string error, string warning)
        {
            _name = name;
            _error = error;
            _warning = warning;
        }

        public PropertyValidation(string name, string error, string warning, ValidationLocation location)
        {
            _name = name;
            _error = error;
            _warning = warning;
            _location = location;
        }
        #endregion

        #region Public Members

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Carries a single message, unlike the lists EntityValidation keeps for a whole entity.
        /// </summary>
        public string Error
        {
            get { return _error; }
        }

        public string Warning
        {
            get { return _warning; }
        }

        public ValidationLocation Location
        {
            get { return _location; }
        }

        #endregion
    }
}
