/*
 * Lists the studio icons, each bound through IconResources to a folder
 * 'UI/Resources/Icons/Studio/<name>/', and every member passes false as the attribute's second
 * argument.
 */
using LORVIVIO.Base.Collections;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Defines the list of studio icons that are available.
    /// </summary>
    public enum StudioIcon
    {
        /// <summary>
        /// India is first, with implicit value 0; Toronto, last, has 8.
        /// </summary>
        [IconResources("UI/Resources/Icons/Studio/India/", false)]
        India,

        [IconResources("UI/Resources/Icons/Studio/Leeds/", false)]
        Leeds,

        [IconResources("UI/Resources/Icons/Studio/Lincoln/", false)]
        Lincoln,

        [IconResources("UI/Resources/Icons/Studio/London/", false)]
        London,

        [IconResources("UI/Resources/Icons/Studio/NewEngland/", false)]
        NewEngland,

        [IconResources("UI/Resources/Icons/Studio/NewYork/", false)]
        NewYork,

        [IconResources("UI/Resources/Icons/Studio/North/", false)]
        North,

        [IconResources("UI/Resources/Icons/Studio/SanDiego/", false)]
        SanDiego,

        /// <summary>
        /// A studio added after Toronto takes value 9 and leaves existing values unchanged.
        /// </summary>
        [IconResources("UI/Resources/Icons/Studio/Toronto/", false)]
        Toronto
    }
}
