/*
 * Supplies icons from a ResourceFolder. On the first request it builds an IconResourceGroup from
 * the folder and caches it. Later requests for any theme and size reuse that cached group.
 * Changing Folder or AllowThemeInversion drops the cache and invalidates the icon resources, so
 * the next request rebuilds the group from the current folder.
 */
using System.Windows;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    public class FolderIconSource : IconSource
    {
        public static readonly DependencyProperty AllowThemeInversionProperty;
        public static readonly DependencyProperty FolderProperty;

        private static readonly DependencyProperty<FolderIconSource, bool> _allowThemeInversion;
        private static readonly DependencyProperty<FolderIconSource, ResourceFolder> _folder;

        /// <summary>
        /// A null value means the cached group has not been built yet, or has been discarded since
        /// the last change.
        /// </summary>
        private IconResourceGroup _group;

        static FolderIconSource()
        {
            // Both properties share one change callback, so a change to either one resets the
            // cached group.
            _allowThemeInversion.Initialise(nameof(AllowThemeInversion), true, OnVisualPropertyChanged);
            AllowThemeInversionProperty = _allowThemeInversion.Property;
            _folder.Initialise(nameof(Folder), OnVisualPropertyChanged);
            FolderProperty = _folder.Property;
        }

        public bool AllowThemeInversion
        {
            get { return _allowThemeInversion.GetValue(this); }
            set { _allowThemeInversion.SetValue(this, value); }
        }

        public ResourceFolder Folder
        {
            get { return _folder.GetValue(this); }
            set { _folder.SetValue(this, value); }
        }

        public override IconResource GetIconResource(BaseTheme theme, int size)
        {
            // With no Folder set, the method returns null and leaves the cache empty. A call made
            // after Folder is assigned then builds the group.
            if (_group == null)
            {
                ResourceFolder folder = Folder;
                if (folder == null)
                {
                    return null;
                }

                _group = folder.CreateIconResourceGroup();
            }

            return _group.GetResource(theme, size);
        }

        public override bool IsThemeInversionAllowed()
        {
            return AllowThemeInversion;
        }

        private static void OnVisualPropertyChanged(DependencyObject source)
        {
            ((FolderIconSource)source).OnVisualPropertyChanged();
        }

        private void OnVisualPropertyChanged()
        {
            // The cache is cleared before invalidating, so any icon request that follows sees the
            // new Folder instead of the old group.
            _group = null;
            InvalidateIconResources();
        }
    }
}
