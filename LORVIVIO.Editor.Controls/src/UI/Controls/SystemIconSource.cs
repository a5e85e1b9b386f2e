using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Defines an icon source that uses enumerated icons from the 'System' icon set as a source.
	/// </summary>
	public class SystemIconSource : SetIconSource<SystemIcon>
    {
		/// <summary>
		/// Initialises a new instance of the <see cref="SystemIconSource"/> class.
		/// </summary>
		public SystemIconSource()
        {
        }

		/// <summary>
		/// Initialises a new instance of the <see cref="SystemIconSource"/> class with the specified
		/// source set.
		/// </summary>
		/// <param name="value">
		/// The icon the icon resource is retrieved from.
		/// </param>
		public SystemIconSource(SystemIcon value)
			: base(value)
		{
		}
    }
}
