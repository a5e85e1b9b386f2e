using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Reads the strings of routed commands from a command string table: for a command id
    /// "Refresh" the entries RefreshName, RefreshCategory, RefreshDescription and
    /// RefreshKeyGestures (gestures separated by ";", such as "Ctrl+R;F5").
    /// </summary>
    public class CommandResourceManager
    {
        #region Fields
        private readonly ResourceManager _manager;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance reading the specified resource table.
        /// </summary>
        /// <param name="baseName">The full name of the resource table.</param>
        /// <param name="assembly">The assembly holding the table.</param>
        public CommandResourceManager(string baseName, Assembly assembly)
        {
            _manager = new ResourceManager(baseName, assembly);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the category of the command, or null.
        /// </summary>
        public string GetCategory(string commandId)
        {
            return this.GetString(commandId, CommandStringCategory.Category);
        }

        /// <summary>
        /// Gets the description of the command, or null.
        /// </summary>
        public string GetDescription(string commandId)
        {
            return this.GetString(commandId, CommandStringCategory.Description);
        }

        /// <summary>
        /// Gets the default key gestures of the command; entries that are not valid gestures are
        /// skipped.
        /// </summary>
        public InputGestureCollection GetGestures(string commandId)
        {
            InputGestureCollection gestures = new InputGestureCollection();
            string value = this.GetString(commandId, CommandStringCategory.KeyGestures);
            if (String.IsNullOrWhiteSpace(value))
            {
                return gestures;
            }

            KeyGestureConverter converter = new KeyGestureConverter();
            foreach (string part in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    KeyGesture gesture = converter.ConvertFromInvariantString(part.Trim()) as KeyGesture;
                    if (gesture != null)
                    {
                        gestures.Add(gesture);
                    }
                }
                catch (Exception)
                {
                    Debug.Assert(false, "Unable to create the key gesture", "{0}\n", part);
                }
            }

            return gestures;
        }

        /// <summary>
        /// Gets the name of the command; the id itself when the table has no name for it.
        /// </summary>
        public string GetName(string commandId)
        {
            return this.GetString(commandId, CommandStringCategory.Name) ?? commandId;
        }

        /// <summary>
        /// Gets the string of the specified kind for the command, or null if the table has none.
        /// </summary>
        public string GetString(string commandId, CommandStringCategory category)
        {
            try
            {
                return _manager.GetString(commandId + category.ToString(), CultureInfo.CurrentUICulture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
        #endregion
    } // LORVIVIO.Editor.CommandResourceManager {Class}

    /// <summary>
    /// Defines the kinds of string a command string table holds for each command; the entry's
    /// key is the command id followed by the kind's name.
    /// </summary>
    public enum CommandStringCategory
    {
        /// <summary>The name of the command.</summary>
        Name,

        /// <summary>The category the command is listed under.</summary>
        Category,

        /// <summary>The description of the command.</summary>
        Description,

        /// <summary>The default key gestures, separated by ";".</summary>
        KeyGestures,

        /// <summary>The tool tip of the command.</summary>
        ToolTip,

        /// <summary>The short header of the command.</summary>
        Header,

        /// <summary>The long header of the command.</summary>
        LongHeader,
    } // LORVIVIO.Editor.CommandStringCategory {Enum}
} // LORVIVIO.Editor {Namespace}
