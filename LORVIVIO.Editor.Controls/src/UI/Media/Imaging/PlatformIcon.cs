/*
 * Lists the platform icons, each bound through IconResources to a folder
 * 'UI/Resources/Icons/Platform/<name>/' plus a boolean second argument.
 */
using LORVIVIO.Base.Collections;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Defines the list of platform icons that are available.
    /// </summary>
    public enum PlatformIcon
    {
        [IconResources("UI/Resources/Icons/Platform/Android/", false)]
        Android,

        /// <summary>
        /// Apple is one of only two members, with PlayStation, that pass true as the second
        /// argument; the rest pass false.
        /// </summary>
        [IconResources("UI/Resources/Icons/Platform/Apple/", true)]
        Apple,

        [IconResources("UI/Resources/Icons/Platform/Linux/", false)]
        Linux,

        [IconResources("UI/Resources/Icons/Platform/PlayStation/", true)]
        PlayStation,

        [IconResources("UI/Resources/Icons/Platform/Switch/", false)]
        Switch,

        [IconResources("UI/Resources/Icons/Platform/Windows/", false)]
        Windows,

        [IconResources("UI/Resources/Icons/Platform/Xbox/", false)]
        Xbox,

        [IconResources("UI/Resources/Icons/Platform/Yeti/", false)]
        Yeti
    }
}
