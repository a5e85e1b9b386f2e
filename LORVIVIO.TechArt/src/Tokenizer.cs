/*
 * Keeps a case-insensitive map from token names to text and converts strings between the $(name)
 * form and their values. Constructors seed the map from configuration, project and branch
 * settings, from branch environment entries, or from plain dictionaries. Later additions go
 * through AddToken, which rejects null values and any mapping that would let a token expand back
 * into itself. Detokenize expands tokens repeatedly until none that it knows remain, and
 * ProcessProperties applies it across an object's public properties by reflection. Tokenize does
 * the reverse, swapping known values for their token form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Utilities;

namespace LORVIVIO.TechArt
{

    public class Tokenizer : IReadOnlyTokenizer
    {
        #region Public token constants

        /// <summary>
        /// Token names are used as dictionary keys and written in text as $(name). Lookups ignore
        /// case because the map uses OrdinalIgnoreCase.
        /// </summary>
        public const string APPLICATIONS_ROOT_PATH = "applications_root_path";
        public const string ART_ASSETS_ROOT_PATH = "art_assets_root_path";
        public const string WILDWEST_ROOT_PATH = "wildwest_root_path";

        /// <summary> Token representing the opened branch's art directory. </summary>
        public const string BRANCH_ART_PATH_TOKEN = "branch_art_path";

        /// <summary> Token representing the opened branch's assets directory. </summary>
        public const string BRANCH_ASSETS_PATH_TOKEN = "branch_assets_path";

        /// <summary> Token representing the opened branch's build directory. </summary>
        public const string BRANCH_BUILD_PATH_TOKEN = "branch_build_path";

        /// <summary> Token representing the opened branch's export directory. </summary>
        public const string BRANCH_EXPORT_PATH_TOKEN = "branch_export_path";

        /// <summary> Token representing the opened branch's metadata directory. </summary>
        public const string BRANCH_METADATA_PATH_TOKEN = "branch_metadata_path";

        /// <summary> Token representing the opened branch's name. </summary>
        public const string BRANCH_NAME_TOKEN = "branch_name";

        /// <summary> Token representing the name of the core project. </summary>
        public const string CORE_PROJECT_NAME_TOKEN = "core_project_name";

        /// <summary> Token representing the root path of the core project. </summary>
        public const string CORE_PROJECT_ROOT_PATH_TOKEN = "core_project_root_path";

        /// <summary> Token representing the current time. </summary>
        public const string DATETIME_NOW_TOKEN = "datetime_now";

        /// <summary> Token representing the opened project's cached directory. </summary>
        public const string PROJECT_CACHE_PATH_TOKEN = "project_cache_path";

        /// <summary> Token representing the opened project's name. </summary>
        public const string PROJECT_NAME_TOKEN = "project_name";

        /// <summary> Token representing the opened project's root directory. </summary>
        public const string PROJECT_ROOT_PATH_TOKEN = "project_root_path";

        /// <summary> Token representing the tools bin path. </summary>
        public const string TOOLS_BIN_PATH_TOKEN = "tools_bin_path";

        /// <summary> Token representing the tools logs path. </summary>
        public const string TOOLS_LOGS_PATH_TOKEN = "tools_logs_path";

        /// <summary> Token representing the current tools branch name. </summary>
        public const string TOOLS_NAME_TOKEN = "tools_name";

        /// <summary> Token representing the tools root path. </summary>
        public const string TOOLS_ROOT_PATH_TOKEN = "tools_root_path";

        /// <summary> Token representing the tools temp directory. </summary>
        public const string TOOLS_TEMP_PATH_TOKEN = "tools_temp_path";

        /// <summary> Token representing the current user's email address. </summary>
        public const string USER_MAIL_TOKEN = "user_email";

        /// <summary> Token representing the current user. </summary>
        public const string USER_NAME_TOKEN = "user_name";

        /// <summary> Token representing the current user's temp directory. </summary>
        public const string USER_TEMP_PATH_TOKEN = "user_temp_path";

        /// <summary>
        /// Two names for the same folder: the configuration constructor sets both to
        /// LocalApplicationData.
        /// </summary>
        public const string OLD_WINDOWS_LOCAL_APP_DATA_PATH_TOKEN = "local_app_data";
        public const string WINDOWS_LOCAL_APP_DATA_PATH_TOKEN = "windows_local_app_data_path";
        public const string WINDOWS_USER_PROFILE_PATH_TOKEN = "windows_user_profile_path";

        /// <summary>
        /// Index of the capture group in the bracket pattern that holds the bare token name.
        /// </summary>
        private const int TOKEN_NAME_GROUP_IDX = 1;

        #endregion // Public token constants

        #region Exceptions

        /// <summary>
        /// Thrown by Detokenize when tokens are still present after expansion and excess tokens are
        /// not allowed. Tokens lists each leftover name once, ignoring case.
        /// </summary>
        public class ExcessTokensException : Exception
        {
            public readonly IReadOnlyCollection<System.String> Tokens;
            internal ExcessTokensException(HashSet<System.String> tokens)
                : base("Failed to detokenize. Remaining tokens[" + String.Join(", ", tokens) + "]")
            {
                Tokens = tokens;
            }
        }

        /// <summary>
        ///     Thrown when a token cannot be added due to cyclical token mapping.
        /// </summary>
        public class DetokenizationCycleException : Exception
        {
            /// <summary>
            /// Internal, so code outside this assembly can catch it but not create it.
            /// </summary>
            internal DetokenizationCycleException(System.String message)
                : base(message)
            {
            }
        }

        #endregion // Exceptions

        #region Instance Variables

        /// <summary>
        /// Keys compare ignoring case, so adding "Project_Name" overwrites "project_name". Values
        /// that the configuration constructor writes go in directly and may be null, while every
        /// value added through AddToken is non-null.
        /// </summary>
        private readonly Dictionary<System.String, System.String> _tokens;

        /// <summary>
        /// Returns the live map itself as a read-only view, so later AddToken and RemoveToken calls
        /// show through it.
        /// </summary>
        public IReadOnlyDictionary<System.String, System.String> Tokens
        {
            get { return (_tokens); }
        }

        /// <summary>
        /// Matches $( followed by one or more word characters and ), and captures the name.
        /// "$(project_name)\x" captures "project_name", while "$(my-token)" does not match because
        /// a hyphen is not a word character.
        /// </summary>
        private readonly Regex _tokenBracketsRegex = new Regex(@"\$\((\w+)\)", RegexOptions.Compiled);

        #endregion // Instance Variables

        #region Constructors

        /// <summary>
        /// The fixed seed set is written straight into the dictionary, bypassing AddToken. A null
        /// config, project or branch therefore leaves the matching tokens null rather than
        /// throwing; the null-conditional chain short-circuits, so config?.CurrentToolsBranch.Name
        /// is null when config is null. Branch environment entries are added afterwards through
        /// AddToken, so they override any seeded token with the same name.
        /// </summary>
        public Tokenizer(LORVIVIO.Configuration.IConfig config, LORVIVIO.Configuration.IProject project, IBranch branch, bool techArtTokens = true, bool toolsTokens = true)
        {
            _tokens = new Dictionary<System.String, System.String>(StringComparer.OrdinalIgnoreCase);

            if (techArtTokens)
            {
                _tokens[ART_ASSETS_ROOT_PATH] = "x:\\art_assets";
                _tokens[APPLICATIONS_ROOT_PATH] = "x:\\applications";
                _tokens[WILDWEST_ROOT_PATH] = "x:\\wildwest";

                _tokens[USER_NAME_TOKEN] = config?.Username;
                _tokens[USER_MAIL_TOKEN] = config?.EmailAddress;
                _tokens[USER_TEMP_PATH_TOKEN] = Path.GetTempPath();

                _tokens[TOOLS_NAME_TOKEN] = config?.CurrentToolsBranch.Name;
                _tokens[TOOLS_ROOT_PATH_TOKEN] = PathUtilities.NormalizePath(config?.CurrentToolsBranch.ToolsRootDirectory, false);
                _tokens[TOOLS_LOGS_PATH_TOKEN] = PathUtilities.NormalizePath(config?.CurrentToolsBranch.ToolsLogsDirectory, false);
                _tokens[TOOLS_BIN_PATH_TOKEN] = PathUtilities.NormalizePath(config?.CurrentToolsBranch.ToolsBinDirectory, false);
                _tokens[TOOLS_TEMP_PATH_TOKEN] = PathUtilities.NormalizePath(config?.ToolsTempDirectory, false);

                _tokens[PROJECT_NAME_TOKEN] = project?.Name;
                _tokens[PROJECT_ROOT_PATH_TOKEN] = PathUtilities.NormalizePath(project?.RootDirectory, false);
                _tokens[PROJECT_CACHE_PATH_TOKEN] = project?.CacheDirectory;

                _tokens[BRANCH_NAME_TOKEN] = branch?.Name;

                _tokens[CORE_PROJECT_NAME_TOKEN] = config?.Project.Name;
                _tokens[CORE_PROJECT_ROOT_PATH_TOKEN] = PathUtilities.NormalizePath(config?.Project.RootDirectory, false);

                _tokens[BRANCH_ART_PATH_TOKEN] = PathUtilities.NormalizePath(branch?.Art, false);
                _tokens[BRANCH_ASSETS_PATH_TOKEN] = PathUtilities.NormalizePath(branch?.Assets, false);
                _tokens[BRANCH_BUILD_PATH_TOKEN] = PathUtilities.NormalizePath(branch?.Build, false);
                _tokens[BRANCH_EXPORT_PATH_TOKEN] = PathUtilities.NormalizePath(branch?.Export, false);
                _tokens[BRANCH_METADATA_PATH_TOKEN] = PathUtilities.NormalizePath(branch?.Metadata, false);

                _tokens[WINDOWS_USER_PROFILE_PATH_TOKEN] = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                _tokens[WINDOWS_LOCAL_APP_DATA_PATH_TOKEN] = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                _tokens[OLD_WINDOWS_LOCAL_APP_DATA_PATH_TOKEN] = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // The time is captured once and formatted for the current culture, so
                // $(datetime_now) keeps the construction time for the life of this instance.
                _tokens[DATETIME_NOW_TOKEN] = DateTime.Now.ToString(CultureInfo.CurrentCulture);
            }

            // Skipped when branch is null. Keys may be bare or in bracket form, and "$(build_dir)"
            // is stored as "build_dir". A null environment value makes AddToken throw
            // ArgumentNullException, and a cyclic value throws DetokenizationCycleException, which
            // ends construction.
            if (toolsTokens && branch != null)
            {
                foreach (var keyValuePair in branch.Environment)
                {
                    var tokenName = keyValuePair.Key;
                    if (_tokenBracketsRegex.IsMatch(tokenName))
                    {
                        // Takes the first bracketed name found anywhere in the key, so "x$(a)y" is
                        // stored as "a".
                        tokenName = _tokenBracketsRegex.Match(keyValuePair.Key).Groups[TOKEN_NAME_GROUP_IDX].Value;
                    }
                    AddToken(tokenName, keyValuePair.Value);
                }
            }
        }

        public Tokenizer(CommandOptions commandOptions)
            : this(commandOptions.Config, commandOptions.Project, commandOptions.Branch, techArtTokens: true, toolsTokens: true)
        {

        }

        /// <summary>
        /// A null key throws. Removing a name that is not present does nothing, and matching
        /// ignores case.
        /// </summary>
        public void RemoveToken(string tokenKey)
        {
            if (tokenKey == null)
            {
                throw new ArgumentNullException(nameof(tokenKey));
            }

            _tokens.Remove(tokenKey);
        }

        public Tokenizer()
        {
            _tokens = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Merges the dictionaries in order through AddToken, so a later dictionary overwrites an
        /// earlier key. Keys and values are converted with ToString, so a null value throws
        /// NullReferenceException before AddToken sees it.
        /// </summary>
        public Tokenizer(params IDictionary[] dictionaries)
            : this()
        {
            foreach (var dictionary in dictionaries)
            {
                foreach (var key in dictionary.Keys)
                {
                    AddToken(key.ToString(), dictionary[key].ToString());
                }
            }
        }

        public Tokenizer(IConfigProvider configProvider)
            : this(configProvider.Config, configProvider.Project, configProvider.Branch, true, true)
        {

        }

        #endregion // Constructors

        #region Public Methods

        /// <exception cref="ArgumentNullException">When an invalid key or value is passed.</exception>
        /// <exception cref="DetokenizationCycleException">When a token is added that would cause a cycle in detokenizer.</exception>
        public void AddToken(String tokenKey, String tokenValue)
        {
            // An empty value is allowed; only a null value is rejected below. The key is not
            // checked against the name pattern, so a key containing characters outside \w is
            // stored but can never be matched by Detokenize.
            if (String.IsNullOrEmpty(tokenKey))
            {
                throw new ArgumentNullException("tokenKey", "Cannot add token because key is null or empty");
            }

            if (tokenValue == null)
            {
                throw new ArgumentNullException("tokenValue", "Cannot add token [" + tokenKey + "] because value is null");
            }

            // The check runs before the store, so a rejected token leaves the map unchanged.
            if (WillCauseDetokenizationCycle(tokenKey, tokenValue))
            {
                throw new DetokenizationCycleException("Cannot add token [" + tokenKey + "] with value [" + tokenValue + "] as it would cause an infinite cycle.");
            }

            // Overwrites any existing value under the same name, ignoring case.
            _tokens[tokenKey] = tokenValue;
        }

        /// <summary>
        /// Each entry goes through AddToken in turn, so a failure part-way leaves the earlier
        /// entries added.
        /// </summary>
        public void AddTokens<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> dictionary)
        {
            foreach (var key in dictionary.Keys)
            {
                AddToken(key.ToString(), dictionary[key].ToString());
            }
        }

        public void AddTokens(params KeyValuePair<String, String>[] additionalTokens)
        {
            foreach (KeyValuePair<String, String> token in additionalTokens)
            {
                AddToken(token.Key, token.Value);
            }
        }

        /// <summary>
        /// Copies through AddToken, so a null value in the other map throws ArgumentNullException.
        /// Such a value is possible when the other map came from the configuration constructor.
        /// </summary>
        public void AddTokens(Tokenizer otherTokenizer)
        {
            foreach (var token in otherTokenizer.Tokens)
            {
                AddToken(token.Key, token.Value);
            }
        }

        /// <summary>
        /// Expands $(name) references in input, looping because a value may itself contain tokens.
        /// Unknown tokens stay as literal text, and unless allowExcessTokens is set, any that
        /// remain cause ExcessTokensException.
        /// </summary>
        public String Detokenize(String input, bool allowExcessTokens = false)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input", "Cannot detokenize input because it is null.");
            }

            String output = input;
            Boolean isDetokenized;
            // Each pass replaces every known token present and repeats until a pass changes
            // nothing. With a = "$(b)\x" and b = "root", "$(a)" becomes "$(b)\x" and then
            // "root\x", and the third pass finds nothing known and stops. The cycle check in
            // AddToken keeps mappings added through it from looping here.
            do
            {
                isDetokenized = false;
                // Reset each pass, so a name is expanded at most once per pass. Other occurrences
                // of that name are already covered by the case-insensitive replace or are handled
                // in the next pass.
                HashSet<System.String> detokenizedTokens = new HashSet<string>();
                foreach (Match match in _tokenBracketsRegex.Matches(output))
                {
                    String tokenName = match.Groups[TOKEN_NAME_GROUP_IDX].Value;
                    if (!detokenizedTokens.Contains(tokenName) && _tokens.ContainsKey(tokenName))
                    {
                        // Replaces every occurrence of this exact bracket text, ignoring case. A
                        // null value, possible for seeded tokens, becomes an empty string.
                        output = Regex.Replace(output, Regex.Escape(match.Value), _tokens[tokenName] ?? String.Empty, RegexOptions.IgnoreCase);
                        isDetokenized = true;
                        detokenizedTokens.Add(tokenName);
                    }
                }
            } while (isDetokenized);

            if (!allowExcessTokens)
            {
                // Collected ignoring case, so "$(A)" and "$(a)" are reported once.
                HashSet<String> remainingTokens = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
                foreach (Match match in _tokenBracketsRegex.Matches(output))
                {
                    remainingTokens.Add(match.Groups[TOKEN_NAME_GROUP_IDX].Value);
                }

                if (remainingTokens.Any())
                {
                    throw new ExcessTokensException(remainingTokens);
                }
            }

            return output;
        }

        /// <summary>
        /// Detokenizes strings reachable from the public properties of target and writes the
        /// results back in place. A value-type target returns at once, and a null target throws
        /// NullReferenceException when GetType is called.
        /// </summary>
        public void ProcessProperties(Object target, bool allowExcessTokens = false)
        {
            if (!target.GetType().IsClass)
            {
                return;
            }

            PropertyInfo[] properties = target.GetType().GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                // A property declared as a list or dictionary interface is taken by its value's
                // type, so it is walked like one declared by its class.
                Type declaredType = prop.PropertyType.IsGenericType ? prop.PropertyType.GetGenericTypeDefinition() : prop.PropertyType;
                // Only these four interface types cause the value to be read here. For any other
                // declared type, the declared type decides the branch below.
                Object heldValue = declaredType == typeof(IList<>) || declaredType == typeof(IDictionary<,>) || declaredType == typeof(IList) || declaredType == typeof(IDictionary) ? prop.GetValue(target) : null;
                Type propertyType = heldValue != null ? heldValue.GetType() : prop.PropertyType;

                // Skips value-typed properties such as numbers, enums and structs, since only
                // class-typed values are walked.
                if (!propertyType.IsClass)
                {
                    continue;
                }

                // Uses the declared type, and a string is rewritten only through a setter.
                // Read-only, null and empty strings are left alone.
                if (prop.PropertyType == typeof(System.String))
                {
                    if (!prop.CanWrite)
                    {
                        continue;
                    }

                    System.String propertyText = prop.GetValue(target) as System.String;
                    if (String.IsNullOrEmpty(propertyText))
                    {
                        continue;
                    }

                    propertyText = Detokenize(propertyText, allowExcessTokens);
                    prop.SetValue(target, propertyText);
                }
                else if (propertyType.GetInterfaces().Contains(typeof(IList<System.String>)))
                {
                    // This branch is checked before the plain IList branch, which a List<string>
                    // also satisfies. The order keeps string elements replaced in place instead of
                    // being passed to ProcessProperties as objects.
                    IList<System.String> strList = prop.GetValue(target) as IList<System.String>;
                    if (strList == null)
                    {
                        continue;
                    }

                    for (int idx = 0; idx < strList.Count; idx++)
                    {
                        // A null element reaches Detokenize and throws ArgumentNullException.
                        strList[idx] = Detokenize(strList[idx], allowExcessTokens);
                    }
                }
                else if (propertyType.GetInterfaces().Contains(typeof(IList)))
                {
                    IList tokenableList = prop.GetValue(target) as IList;
                    if (tokenableList == null)
                    {
                        continue;
                    }

                    // Elements are walked, not replaced, so an element that is itself a string is
                    // left unchanged here.
                    foreach (Object element in tokenableList)
                    {
                        if (element != null)
                        {
                            ProcessProperties(element, allowExcessTokens);
                        }
                    }
                }
                else if (propertyType.GetInterfaces().Contains(typeof(IDictionary)))
                {
                    IDictionary tokenableDictionary = prop.GetValue(target) as IDictionary;
                    if (tokenableDictionary == null)
                    {
                        continue;
                    }

                    // Keys are copied out first because assigning through the indexer while
                    // enumerating Keys would invalidate the enumerator. Copying into a String
                    // array expects string keys.
                    String[] keys = new String[tokenableDictionary.Keys.Count];
                    tokenableDictionary.Keys.CopyTo(keys, 0);
                    foreach (String key in keys)
                    {
                        // String values are replaced in place, other non-null values are walked
                        // recursively, and null values are skipped.
                        if (tokenableDictionary[key] is String)
                        {
                            tokenableDictionary[key] = Detokenize((String)tokenableDictionary[key], allowExcessTokens);
                        }
                        else if (tokenableDictionary[key] != null)
                        {
                            ProcessProperties(tokenableDictionary[key], allowExcessTokens);
                        }
                    }
                }
                else
                {
                    // Any other class-typed property is read and walked recursively, descending
                    // into nested objects.
                    Object propertyValue = prop.GetValue(target);
                    if (propertyValue == null)
                    {
                        continue;
                    }
                    ProcessProperties(propertyValue, allowExcessTokens);
                }
            } // foreach (PropertyInfo prop in ..)
        }

        /// <summary>
        /// Reverses Detokenize by swapping literal values for their $(name) form. Null and empty
        /// values are skipped, since an empty value would match everywhere. Longest values go first
        /// so that a longer path wins over a shorter one it contains. With project_root_path "x:\p"
        /// and branch_art_path "x:\p\art", "x:\p\art\a.png" becomes "$(branch_art_path)\a.png"
        /// rather than "$(project_root_path)\art\a.png".
        /// </summary>
        public String Tokenize(String input)
        {
            String output = input;
            foreach (KeyValuePair<String, String> dictionaryEntry in _tokens.Where(token => !String.IsNullOrEmpty(token.Value)).OrderByDescending(token => token.Value.Length))
            {
                var plainTokenForm = ($"$({dictionaryEntry.Key})");
                output = output.ReplaceIgnoreCase(dictionaryEntry.Value, plainTokenForm);
            }
            return output;
        }

        /// <summary>
        /// Walks the token references in a proposed value depth-first, carrying the chain of keys
        /// already on the path. Any reference to a key on the chain is a cycle, including the new
        /// key itself, as in a = "$(a)". Each recursive call gets its own copy of the chain, so
        /// routes a -&gt; b -&gt; d and a -&gt; c -&gt; d that meet at d are not taken as a cycle.
        /// Names not yet in the map end that route.
        /// </summary>
        private Boolean WillCauseDetokenizationCycle(string tokenKey, string tokenValue, HashSet<string> seenTokens = null)
        {
            if (tokenValue == null)
            {
                return false;
            }

            if (seenTokens == null)
            {
                seenTokens = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }

            seenTokens.Add(tokenKey);

            foreach (Match match in _tokenBracketsRegex.Matches(tokenValue))
            {
                var tokenName = match.Groups[TOKEN_NAME_GROUP_IDX].Value;
                if (seenTokens.Contains(tokenName))
                {
                    return true;
                }

                // Example: with b = "$(a)" already stored, adding a = "$(b)" starts with {a} and
                // finds b. It recurses into "$(a)" with {a, b}, finds a on the chain, and returns
                // true.
                if (_tokens.ContainsKey(tokenName) && WillCauseDetokenizationCycle(tokenName, _tokens[tokenName], new HashSet<string>(seenTokens, StringComparer.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion // Public Methods
    }

} // LORVIVIO.TechArt namespace
