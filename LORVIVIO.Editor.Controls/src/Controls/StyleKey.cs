/*
 * Builds a ComponentResourceKey whose owning type is the generic argument T, paired with the given
 * resource id.
 */
namespace LORVIVIO.Editor.Controls
{
    public class StyleKey<T> : System.Windows.ComponentResourceKey
    {
        public StyleKey(string resourceId)
            : base(typeof(T), resourceId)
        {
        }
    } // LORVIVIO.Editor.Controls.StyleKey -> System.Windows.ComponentResourceKey
} // LORVIVIO.Editor.Controls {Namespace}
