using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Launcher.MinimalConfig
{
    /// <summary>
    /// Environment actually backed by a config object.
    /// </summary>
    internal class EnvironmentMinimal : IEnvironment
    {
        #region Properties
        /// <summary>
        /// Access environment variables by name.
        /// </summary>
        public String this[String key]
        {
            get
            {
                // The key is in its stored "$(name)" form; an exact match is tried first, then the
                // lowercased key. A missing key throws KeyNotFoundException.
                Dictionary<String, String> variables = _variables.Peek();
                return ( variables.ContainsKey(key) ? variables[key] : variables[key.ToLower()] );
            }
        }
        #endregion // Properties

        #region Control Methods
        public EnvironmentMinimal()
        {
            // Runs before Import so the config object can Add into a ready mapping.
            Reset();
        }

        public EnvironmentMinimal(ICanImportEnvironment configObject)
            : this()
        {
            configObject.Import(this);
        }
        #endregion // Control Methods

        #region IEnvironment Interface Methods
        public void Add(String variable, String value)
        {
            Add(variable, value, EnvironmentBracketType.Normal);
        }

        public void Add(String variable, String value, EnvironmentBracketType bracket)
        {
            if (String.IsNullOrEmpty(variable))
                throw new ArgumentNullException("variable");

            Dictionary<String, String> envVariables = _variables.Peek();

            // Stored under the full "$(name)" marker so Subst can replace it literally; an
            // existing entry is overwritten.
            String name = String.Format("$({0})", variable);
            if (envVariables.ContainsKey(name))
            {
                envVariables[name] = value;
            }
            else
            {
                envVariables.Add(name, value);
            }
        }

        public void Clear()
        {
            _variables.Peek().Clear();
        }

        public IEnumerator<KeyValuePair<String, String>> GetEnumerator()
        {
            foreach (KeyValuePair<String, String> kvp in _variables.Peek())
                yield return (kvp);
        }

        public String Lookup(String variable)
        {
            return (this[variable]);
        }

        public bool RequiresSubst(String value)
        {
            if (String.IsNullOrEmpty(value))
                return (false);

            return (value.Contains("$("));
        }

        public void Reset()
        {
            // Every member reads the top of this stack, so it must always hold one mapping or Peek
            // throws.
            _variables = new Stack<Dictionary<string, string>>();
            _variables.Push(new Dictionary<String, String>());
        }

        public String Subst(String value)
        {
            if (String.IsNullOrEmpty(value))
                return (String.Empty);

            String result = value;
            int passes = _variables.Peek().Count;
            while (RequiresSubst(result) && passes-- > 0)
            {
                String previous = result;
                Dictionary<String, String> variables = _variables.Peek();
                // Values may themselves contain markers, so passes repeat until no "$(" remains or
                // a pass changes nothing. With a = "$(b)\bin" and b = "C:", "$(a)" becomes
                // "C:\bin" within two passes; unknown markers stay as they are. One pass per
                // variable expands the longest chain, so a variable that names itself, directly
                // or through others, stops there with its marker left in.
                foreach (KeyValuePair<String, String> kvp in variables)
                    result = result.Replace(kvp.Key, kvp.Value);

                // No change?
                if (result == previous)
                    break;
            }
            return (result);
        }

        /// <summary>
        /// Replaces the longest variable value found at the start of the path with the variable's
        /// marker; values are compared without regard to case or slash direction.
        /// </summary>
        public String ReverseSubst(String value)
        {
            if (String.IsNullOrEmpty(value))
                return (String.Empty);

            String normalised = value.Replace('/', '\\');
            KeyValuePair<String, String> best = _variables.Peek()
                .Where(kvp => !String.IsNullOrEmpty(kvp.Value) &&
                    normalised.StartsWith(kvp.Value.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(kvp => kvp.Value.Length)
                .FirstOrDefault();
            if (best.Key == null)
                return (value);

            return (best.Key + value.Substring(best.Value.Length));
        }

        public void Push()
        {
            _variables.Push(new Dictionary<String, String>(_variables.Peek()));
        }

        public bool Pop()
        {
            if (_variables.Count <= 1)
                return (false);

            _variables.Pop();
            return (true);
        }
        #endregion // IEnvironment Interface Methods

        #region IEnumerable Interface Methods
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }
        #endregion // IEnumerable Interface Methods

        #region Private Data
        /// <summary>
        /// Stack of variable mappings.
        /// </summary>
        private Stack<Dictionary<String, String>> _variables;
        #endregion // Private Data
    }

} // LORVIVIO.TechArt.Launcher.MinimalConfig namespace
