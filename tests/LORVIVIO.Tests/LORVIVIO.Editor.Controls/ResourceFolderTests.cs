using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using LORVIVIO.Editor.UI.Media.Imaging;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// The icon resources found under a folder of an assembly's compiled resources.
    /// </summary>
    public class ResourceFolderTests
    {
        [Fact]
        public void IconsAreFoundUnderATurkishCulture()
        {
            // The compiled resource names are lower case; the folder path must be lowered the
            // same way whatever the culture, or the capital I of "Icons" no longer matches.
            // The pack scheme is registered by the packaging classes, as WPF does at start.
            Assert.NotNull(System.IO.Packaging.PackUriHelper.UriSchemePack);
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                ResourceFolder folder = (ResourceFolder)Activator.CreateInstance(
                    typeof(ResourceFolder),
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new object[] { typeof(ResourceFolder).Assembly, "/UI/Resources/Icons" },
                    null);

                Assert.NotEmpty(folder.GetResources());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
