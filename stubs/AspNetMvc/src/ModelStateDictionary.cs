// Stands in for ASP.NET MVC's ModelStateDictionary, ModelState and ModelError: model errors keyed by field name
// ("" for the whole model).
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Mvc
{
    /// <summary>
    /// An error found in a model value.
    /// </summary>
    public class ModelError
    {
        public ModelError(string errorMessage)
        {
            this.ErrorMessage = errorMessage ?? string.Empty;
        }

        public string ErrorMessage { get; private set; }
    }

    /// <summary>
    /// The errors of one model value.
    /// </summary>
    public class ModelState
    {
        private readonly List<ModelError> _errors = new List<ModelError>();

        public IList<ModelError> Errors { get { return _errors; } }
    }

    /// <summary>
    /// Errors found in the model of a request.
    /// </summary>
    public class ModelStateDictionary
    {
        private readonly Dictionary<string, ModelState> _states = new Dictionary<string, ModelState>(StringComparer.OrdinalIgnoreCase);

        /// <summary>True while no error has been added.</summary>
        public bool IsValid
        {
            get { return _states.Values.All(state => state.Errors.Count == 0); }
        }

        public void AddModelError(string key, string errorMessage)
        {
            ModelState state;
            if (!_states.TryGetValue(key, out state))
            {
                state = new ModelState();
                _states.Add(key, state);
            }
            state.Errors.Add(new ModelError(errorMessage));
        }

        /// <summary>The state recorded under a key; null when nothing was recorded.</summary>
        public ModelState this[string key]
        {
            get
            {
                ModelState state;
                return _states.TryGetValue(key, out state) ? state : null;
            }
        }
    }
}
