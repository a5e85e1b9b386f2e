using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Configuration.Implementation
{

    /// <summary>
    /// Private environment class; a stack of key:value pair dictionaries.
    /// </summary>
    internal class Environment :
        LORVIVIO.Base.IEnvironment,
        System.Collections.Generic.IEnumerable<KeyValuePair<string, string>>
    {
        #region Member Data

        /// <summary>
        /// Environment variable stack.
        /// </summary>
        private Stack<Dictionary<string, string>> _variables;

        /// <summary>
        /// Key prefixes that ReverseSubst gives up in favour of the unprefixed variable when both
        /// name the same path.
        /// </summary>
        private readonly string[] _reverseSubstFixupPrefixes = { "$(core_", "$(tu_or_core_" };

        #endregion // Member Data

        #region Constructor(s)

        /// <summary>
        /// Initialising constructor.
        /// </summary>
        public Environment()
        {
            // The stack always holds at least one dictionary; every Peek in this class depends on
            // that.
            this._variables = new Stack<Dictionary<string, string>>();
            this._variables.Push(new Dictionary<string, string>());
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public Environment(IEnvironment environment)
            : this()
        {
            foreach (KeyValuePair<string, string> kvp in environment)
            {
                // Strips the "$(" and ")" that stored keys carry, since Add rejects "$(" and
                // applies the brackets itself: "$(root)" becomes "root". Brace keys such as
                // "${root}" keep the brace form.
                if (kvp.Key.StartsWith("${") && kvp.Key.EndsWith("}"))
                {
                    this.Add(kvp.Key.Substring(2, kvp.Key.Length - 3), kvp.Value, EnvironmentBracketType.NoParenthesis);
                    continue;
                }
                string key = kvp.Key.TrimStart(new[] { '$' }).TrimStart(new[] { '(' }).TrimEnd(new[] { ')' });
                this.Add(key, kvp.Value);
            }
        }

        /// <summary>
        /// Construct an environment from an <see cref="ICanImportEnvironment"/>
        /// object.
        /// </summary>
        public Environment(ICanImportEnvironment configObject)
            : this()
        {
            // Chaining to the default constructor makes sure the base layer exists before Import
            // adds to it.
            configObject.Import(this);
        }
        #endregion // Constructor(s)

        /// <summary>
        /// Number of environments on the stack.
        /// </summary>
        public int Depth
        {
            get 
            {
                Debug.Assert((this._variables.Count >= 1), "Internal error: variable stack is empty!!");
                return (this._variables.Count);
            }
        }


        #region Indexer

        /// <summary>
        /// Get variable value by key.
        /// </summary>
        /// <param name="key">Key string.</param>
        /// <returns>Value string from environment.</returns>
        public string this[string key]
        {
            get
            {
                Dictionary<string, string> environment = this._variables.Peek();
                // Reads the top layer only. The key must be in its stored bracketed form, such as
                // "$(root)"; an exact match is tried first, then the lower-cased key. A missing key
                // throws KeyNotFoundException.
                if (environment.ContainsKey(key))
                {
                    return (environment[key]);
                }
                return (environment[key.ToLower()]);
            }
        }

        #endregion

        #region IEnvironment Implementation

        /// <summary>
        /// Add environment variable with value.
        /// </summary>
        /// <param name="variable">Key string.</param>
        /// <param name="value">Value string.</param>
        public void Add(string variable, string value)
        {
            // The three-argument overload only asserts, so nulls are rejected here.
            if (null == variable) { throw (new ArgumentNullException("variable")); }
            if (null == value) { throw (new ArgumentNullException("value")); }

            this.Add(variable, value, EnvironmentBracketType.Normal);
        }

		/// <summary>
		/// Add environment variable with value using specified bracket types
		/// </summary>
		/// <param name="variable">Variable name to add</param>
		/// <param name="value">Variable value to add</param>
		/// <param name="bracket">Bracket syntax to use with the variable name</param>
		public void Add(string variable, string value, EnvironmentBracketType bracket = EnvironmentBracketType.Normal)
		{
			Debug.Assert(this._variables != null && this._variables.Count > 0, "Invalid internal state - cannot add.");
			// The assert runs only in debug builds; the throw below makes release builds reject
			// the same input.
			Debug.Assert(!variable.StartsWith("$("), "Do not use the $() syntax for variables.  Automatically applied.");
			if (variable.StartsWith("$("))
			{
				throw (new ArgumentException("Do not use the $() syntax for variables.  Automatically applied."));
			}

			Dictionary<string, string> environment = this._variables.Peek();
			string lookupKey = string.Empty;

			switch (bracket)
			{
				case EnvironmentBracketType.NoParenthesis:
					// Braces are doubled to escape them in the format string: "root" gives
					// "${root}".
					lookupKey = string.Format("${{{0}}}", variable);
					break;

				case EnvironmentBracketType.Normal:
				default:
					// "root" gives "$(root)"; any other bracket value also gets this form.
					lookupKey = string.Format("$({0})", variable);
					break;
			}

			// Adds or overwrites in the top layer only, so the change is lost when that layer is
			// popped.
			if (!environment.ContainsKey(lookupKey))
			{
				environment.Add(lookupKey, value);
			}
			else
			{
				environment[lookupKey] = value;
			}
		}

        /// <summary>
        /// Lookup an environment variable value by key.
        /// </summary>
        /// <param name="variable">Key string.</param>
        /// <returns>Value string from environment.</returns>
        public string Lookup(string variable)
        {
            return (this[variable]);
        }

        /// <summary>
        /// Subsitute environment variables in string.
        /// </summary>
        /// <param name="value">Value to substitute variables in.</param>
        /// <returns>Substituted string.</returns>
        public string Subst(string value)
        {
            // Null and empty both yield an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return (String.Empty);
            }

            string result = value;
            bool hasReplaced = false;
            int passes = this._variables.Peek().Count;

            // Repeats until a pass changes nothing, so values that contain other variables expand
            // fully. With $(a)="$(b)\x" and $(b)="c:", "$(a)" gives "c:\x". One pass per variable
            // expands the longest chain, so a value that refers back to its own key, directly or
            // through others, stops there with that key left in the result.
            // Matching is case-sensitive and uses only the top layer.
            do
            {
                hasReplaced = false;
                foreach (KeyValuePair<string, string> key_value in this._variables.Peek())
                {
                    if (result.Contains(key_value.Key))
                    {
                        result = result.Replace(key_value.Key, key_value.Value);
                        hasReplaced = true;
                    }
                }

                if (!hasReplaced)
                {
                    break;
                }

            } while (hasReplaced && --passes > 0);

            return (result);
        }

        /// <summary>
        /// Substitute disk paths with environment variables in string.
        /// </summary>
        /// <param name="value">Value to replace variables in.</param>
        /// <returns>Value string with substituted variables.</returns>
        /// <remarks>
        /// The variable set is sanitised to not have invalid path characters.  This method 
        /// can throw if the Path.IsRooted or Path.GetFullPath method fail, which will generally
        /// only happen if you pass an Environment that is seriously corrupt[ed].
        /// </remarks>
        public string ReverseSubst(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return (String.Empty);
            }

            // In-situ work - do not alter the parameter.
            string result = value;

            try
            {
                // Build a list of variables and store fullpaths if they are sane; we 
                // sort them later by that criteria.
                List<KeyValuePair<string, string>> variableDirectories = new List<KeyValuePair<string, string>>();
                foreach (KeyValuePair<string, string> key_value in this._variables.Peek())
                {
                    // Each value is expanded first, so a variable defined through others still
                    // yields a comparable path.
                    string substitutedPath = this.Subst(key_value.Value);
                    bool isRooted;
                    try
                    {
                        // An ArgumentException from invalid path characters only excludes that
                        // variable instead of failing the whole call.
                        isRooted = Path.IsPathRooted(substitutedPath);
                    }
                    catch (ArgumentException)
                    {
                        isRooted = false;
                    }

                    if (isRooted)
                    {
                        // Only rooted values become candidates; relative or plain text values are
                        // never substituted back.
                        variableDirectories.Add(new KeyValuePair<string, string>(key_value.Key, Path.GetFullPath(substitutedPath)));
                    }
                }

                // Sort the environment variables list by their substituted path length, longest first.
                variableDirectories.Sort(delegate(KeyValuePair<string, string> first, KeyValuePair<string, string> second)
                                        {
                                            // Longest path first, so the most specific directory
                                            // wins. With $(a)="c:\p" and $(b)="c:\p\q", "c:\p\q\f"
                                            // becomes "$(b)\f" rather than "$(a)\q\f". Equal
                                            // lengths are then ordered by path, which keeps
                                            // identical paths adjacent for the prefix fixup.
                                            int value = second.Value.Length.CompareTo(first.Value.Length);
                                            if (value != 0) return value;
                                         
                                            // Afterwards sort alphabetically.
                                            return first.Value.CompareTo(second.Value);
                                        });

                // Attempt to sanitise input.
                if ((value[0] != '$') || (value[1] != '{' && value[1] != '('))
                {
                    // Input not starting with "$(" or "${" is made a full path so it compares with
                    // the full paths gathered above. A relative input resolves against the current
                    // directory. A lone "$" fails on the second index and surfaces as
                    // EnvironmentException.
                    result = Path.GetFullPath(value);
                }

                // Substitute longest paths with their environment variable.
                bool hasReplaced = false;
                do
                {
                    hasReplaced = false;
                    for (int n = 0; n < variableDirectories.Count; ++n)
                    {
                        KeyValuePair<string, string> key_value = variableDirectories[n];
                        // An empty path would prefix every input, so it is passed over.
                        if (String.IsNullOrEmpty(key_value.Value))
                        {
                            continue;
                        }

                        // Only a leading directory is replaced, compared without case. After a
                        // replacement the result starts with the variable, so shorter entries stop
                        // matching.
                        if (!result.StartsWith(key_value.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            continue; // Skip; directory value doesn't start with the variable value.
                        }

                        // Keys containing "RS_ASSETS" are never written back; another variable
                        // with the same or a shorter path is used instead.
                        if (key_value.Key.Contains("RS_ASSETS"))
                        {
                            continue; // Skip; we'll match with something else.
                        }

                        // Need to do some fixup to ensure String.Replace picks the correct variable when 
                        // there are equivalent replacements available.  We do this by walking the dictionary
                        // ahead, taking the first/last key names if they have the correct prefixes.
                        string replacementKey = key_value.Key;
                        // When a key such as "$(core_art)" starts with a fixup prefix, the
                        // following entries with the same path are scanned for "$(art)", which is
                        // the key minus its prefix. If it is found, that key is written instead.
                        // This relies on the sort placing equal paths next to each other.
                        foreach (string prefix in this._reverseSubstFixupPrefixes)
                        {
                            if (key_value.Key.StartsWith(prefix))
                            {
                                int index = 1;
                                string match = String.Format("$({0}", key_value.Key.Substring(prefix.Length));
                                while (((n + index) < (variableDirectories.Count)) &&
                                    variableDirectories[n + index].Value.Equals(key_value.Value, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (variableDirectories[n + index].Key == match)
                                    {
                                        replacementKey = match;
                                    }

                                    ++index;
                                }

                                // Moves past the equal-path entries just scanned. The result no
                                // longer starts with that path, so they could not match anyway.
                                n += (index - 1); // Skip indices we've already covered.
                            }
                        }
                        
                        result = result.Replace(key_value.Value, replacementKey, StringComparison.OrdinalIgnoreCase);
                        hasReplaced = true;
                    }

                    if (!hasReplaced)
                    {
                        break;
                    }
                } while (hasReplaced);
            }
            catch (Exception ex)
            {
                // Any failure, including one from GetFullPath, is reported as EnvironmentException
                // with the cause kept as inner exception.
                throw (new EnvironmentException("Exception running ReverseSubst.", ex));
            }

            return (result);
        }

        /// <summary>
        /// Returns if the specified value has any environment variables that 
        /// could require substitution.
        /// </summary>
        /// <param name="value">Value to check for variables.</param>
        public bool RequiresSubst(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return (false);
            }
            // Only looks for an opening marker; it does not check that a matching variable exists.
            return (value.Contains("$(") || value.Contains("${"));
        }

        /// <summary>
        /// Reset the environment state; popping any stacked environments.
        /// </summary>
        public void Reset()
        {
            // Unlike Clear, this drops every layer and leaves one empty base.
            this._variables = new Stack<Dictionary<string, string>>();
            this._variables.Push(new Dictionary<string, string>());
        }

        /// <summary>
        /// Clear the environment of all variables.
        /// </summary>
        public void Clear()
        {
            // Only the top layer is emptied; lower layers keep their variables and come back after
            // Pop.
            Dictionary<string, string> environment = this._variables.Peek();
            environment.Clear();
        }

        /// <summary>
        /// Push new anvironment onto the stack.
        /// </summary>
        public void Push()
        {
            Debug.Assert(this._variables != null && this._variables.Count > 0, "Invalid internal state - cannot push.");
            Dictionary<string, string> environment = this._variables.Peek();
            // The new layer starts as a copy of the current one, so existing variables stay
            // visible while later changes stay in the new layer until Pop.
            this._variables.Push(new Dictionary<string, string>(environment));
        }

        /// <summary>
        /// Pop environment from stack.
        /// </summary>
        public bool Pop()
        {
            Debug.Assert(this._variables != null && this._variables.Count > 1, "Attempting to pop the last environment on the stack.");

            // The base layer is never removed; release builds get false instead of an exception.
            if (1 == _variables.Count)
            {
                // Do not pop the bottom environment - invalid.
                return (false);
            }
            else
            {
                this._variables.Pop();
                return (true);
            }
        }

        #endregion // IEnvironment Implementation

        #region IEnumerable<T> Implementation

        /// <summary>
        /// Yields only the top layer, with keys in their bracketed form. The top dictionary is
        /// taken on the first MoveNext, and adding to it during enumeration throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            Dictionary<string, string> environment = this._variables.Peek();
            foreach (KeyValuePair<string, string> kvp in environment)
            {
                yield return kvp;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }

        #endregion // IEnumerable<T> Implementation
    }

} // LORVIVIO.Configuration namespace
