using System;
using System.Windows;
using LORVIVIO.Configuration;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Represents a available theme value that is built in to the theme system.
    /// </summary>
    public enum BaseTheme
    {
        /// <summary>                                                                                                
        /// The theme that represents a light looking gui.                                                           
        /// </summary>                                                                                               
        Light = 0,

        /// <summary>                                                                                                
        /// The theme that represents a dark looking gui.                                                            
        /// </summary>                                                                                               
        Dark = 1,
    } // LORVIVIO.Editor.UI.Shell.Theming.BaseTheme {Enum}
} // LORVIVIO.Editor.UI.Shell.Theming namespace
