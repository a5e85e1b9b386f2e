/*
 * Looks up strings in this assembly's ErrorStringTable resources for the current UI culture, with
 * or without format arguments. Both GetString overloads turn a blank id into a marker, then call
 * TryToGetString, which converts resource lookup exceptions into marker strings paired with a
 * failure flag. One ResourceManager, built when the class is first initialised, serves every
 * lookup.
 */
using System;
using System.Globalization;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Extensions;
using System.Resources;

namespace LORVIVIO.Editor.Controls.Resources
{

    /// <summary>
    /// Provides safe lookups into the error string table resources.
    /// </summary>
    internal static class ErrorStringTable
    {
        #region Member Variables
        /// <summary>
        /// Built once during type initialisation and shared by every lookup.
        /// </summary>
        private static ResourceManager _manager = InitialiseManager();
        #endregion

        #region Property Wrappers
        /// <summary>
        /// Retrieves the string specified by the key using the current UI culture.
        /// </summary>
        /// <param name="id">Resource identifier.</param>
        /// <returns>Resolved string.</returns>
        public static string GetString(string id)
        {
            // Blank or whitespace ids get a marker and never reach the resource manager.
            if (String.IsNullOrWhiteSpace(id))
            {
                return "INVALID_RESOURCE_ID";
            }

            // Returns Value whether or not the lookup succeeded, so a failure shows up as marker
            // text, e.g. "RESOURCE_'X'_MISSING" for id "X".
            return TryToGetString(id, CultureInfo.CurrentUICulture).Value;
        }

        /// <summary>
        /// Formats a particular string based on the current UI culture.
        /// </summary>
        /// <param name="id">Resource identifier.</param>
        /// <param name="args">The format arguments.</param>
        /// <returns>Formatted string.</returns>
        public static string GetString(string id, params object[] args)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                return "INVALID_RESOURCE_ID";
            }

            TryResult<string> result = TryToGetString(id, CultureInfo.CurrentUICulture);
            // A failed lookup returns its marker as it is, without applying args.
            if (!result.Success)
            {
                return result.Value;
            }
            try
            {
                // A placeholder beyond the arguments given, e.g. "{1}" with one argument, throws
                // FormatException, which is caught below.
                return result.Value.FormatCurrentUI(args);
            }
            catch (ArgumentNullException)
            {
                return "LOADING_'{0}'_RESOURCE_FAILED".FormatCurrent(id);
            }
            catch (FormatException)
            {
                return "INVALID_FORMAT_ON_'{0}'_RESOURCE".FormatCurrent(id);
            }
        }

        private static ResourceManager InitialiseManager()
        {
            // The resource base name is the namespace plus ".ErrorStringTable".
            string resourceFile = typeof(ErrorStringTable).Namespace + ".ErrorStringTable";
            return new ResourceManager(resourceFile, typeof(ErrorStringTable).Assembly);
        }

        private static TryResult<string> TryToGetString(string id, CultureInfo cultureInfo)
        {
            try
            {
                // ResourceManager.GetString returns null for a name not in the table, and that
                // still counts as success.
                string value = _manager.GetString(id, cultureInfo);
                return new TryResult<string>(value, true);
            }
            catch (ArgumentNullException)
            {
                return new TryResult<string>("INVALID_RESOURCE_ID", false);
            }
            catch (InvalidOperationException)
            {
                // ResourceManager raises this when the named resource is not a string.
                string details = "LOADING_'{0}'_RESOURCE_FAILED".FormatCurrent(id);
                return new TryResult<string>(details, false);
            }
            catch (MissingManifestResourceException)
            {
                // Both missing-resource exceptions map to the same marker.
                string details = "RESOURCE_'{0}'_MISSING".FormatCurrent(id);
                return new TryResult<string>(details, false);
            }
            catch (MissingSatelliteAssemblyException)
            {
                string details = "RESOURCE_'{0}'_MISSING".FormatCurrent(id);
                return new TryResult<string>(details, false);
            }
        }
        #endregion // Property Wrappers
    } // LORVIVIO.Editor.Controls.Resources.ErrorStringTable
} // LORVIVIO.Editor.Resources
