/*
 * Lists the message icons (error, info, question, warning), each bound through IconResources to a
 * folder under 'UI/Resources/Icons/System/', with false passed as the second argument for all
 * four.
 */
using LORVIVIO.Base.Collections;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Defines the list of system icons that are available.
    /// </summary>
    public enum SystemIcon
    {
        [IconResources("UI/Resources/Icons/System/MessageError/", false)]
        MessageError,

        [IconResources("UI/Resources/Icons/System/MessageInfo/", false)]
        MessageInfo,

        [IconResources("UI/Resources/Icons/System/MessageQuestion/", false)]
        MessageQuestion,

        [IconResources("UI/Resources/Icons/System/MessageWarning/", false)]
        MessageWarning
    }
}
