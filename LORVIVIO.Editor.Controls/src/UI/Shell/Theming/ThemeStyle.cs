/*
 * A named theme style whose style resources are built lazily. The first read of Resources calls
 * CreateResources and caches the result for later reads. A null result is not cached, so
 * CreateResources is called again on the next read.
 */
namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public abstract class ThemeStyle
    {
        private ThemeStyleResources _resources;

        public abstract string Name { get; }
        
        internal abstract ThemeStyleResources CreateResources();

        internal ThemeStyleResources Resources => GetResources();
        
        private ThemeStyleResources EnsureResourcesAreCreated()
        {
            if (_resources == null)
            {
                _resources = CreateResources();
            }

            return _resources;
        }

        private ThemeStyleResources GetResources()
        {
            return EnsureResourcesAreCreated();
        }
    }
}
