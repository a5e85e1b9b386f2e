/*
 * Payload of ThemeManager.ThemeChanged: the theme just applied, the dictionary that was current
 * before and the newly built one. Handlers can use these to swap the old merged dictionary for the
 * new one. OldResources is null the first time theming is enabled.
 */
using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    internal class ThemeChangedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// The previous dictionary is the second argument, although the property order puts it
        /// after NewTheme.
        /// </summary>
        public ThemeChangedEventArgs(Theme theme, ResourceDictionary old, ResourceDictionary resources)
        {
            this.OldResources = old;
            this.NewTheme = theme;
            this.Resources = resources;
        }
        #endregion // Constructors

        #region Properties
        public Theme NewTheme { get; }

        public ResourceDictionary OldResources { get; }

        public ResourceDictionary Resources { get; }
        #endregion // Properties
    }
}
