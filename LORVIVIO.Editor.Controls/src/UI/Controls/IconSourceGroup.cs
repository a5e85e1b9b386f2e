using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a group of icon sources from which the best optimized source is used.
    /// </summary>
    [ContentProperty("Sources")]
    public class IconSourceGroup : IconSource
    {
        #region Properties
        /// <summary>
        /// The attached property representing the size a given icon source is optimized
        /// for.
        /// </summary>
        public static readonly DependencyProperty OptimizedSizeProperty;

        /// <summary>
        /// The attached property representing the theme a given icon source is optimized
        /// for.
        /// </summary>
        public static readonly DependencyProperty OptimizedThemeProperty;
        #endregion // Properties

        #region Fields
        /// <summary>
        /// Typed wrappers behind the public attached properties; the static constructor assigns
        /// both.
        /// </summary>
        private static readonly DependencyProperty<IconSourceGroup, int> _optimizedSize;
        private static readonly DependencyProperty<IconSourceGroup, BaseTheme> _optimizedTheme;

        /// <summary>
        /// Private field containing the currently selected icon source.
        /// </summary>
        private IconSource _source;

        /// <summary>
        /// Created lazily by Sources and subscribed at that point. It stays null until Sources is
        /// first read.
        /// </summary>
        private IconSourceCollection _sources;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="IconSourceGroup"/> class.
        /// </summary>
        static IconSourceGroup()
        {
            // The typed wrapper is created first so that its Property can be published in the
            // public field straight after.
            DependencyPropertyInitialiseExtensions.Initialise<IconSourceGroup, BaseTheme>(
                ref _optimizedTheme,
                "OptimizedTheme",
                new PropertyChangedDelegate<BaseTheme>(OnOptimizedThemeChanged),
                PropertyOptions.Attached);
            OptimizedThemeProperty = _optimizedTheme.Property;

            DependencyPropertyInitialiseExtensions.Initialise<IconSourceGroup, int>(
                ref _optimizedSize,
                "OptimizedSize",
                new PropertyChangedDelegate<int>(OnOptimizedSizeChanged),
                PropertyOptions.Attached);
            OptimizedSizeProperty = _optimizedSize.Property;
        }

        public IconSourceGroup()
        {
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the collection containing the icon sources.
        /// </summary>
        public IconSourceCollection Sources
        {
            get
            {
                if (_sources == null)
                {
                    CreateSourceCollection();
                }

                return _sources;
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Retrives the given target objects, attached to
        /// <see cref="OptimizedSizeProperty"/>.
        /// </summary>
        public static int GetOptimizedSize(DependencyObject target) =>
            _optimizedSize.GetValue(target);

        /// <summary>
        /// Retrieves the value for the given target of the attached
        /// <see cref="OptimizedThemeProperty"/>.
        /// </summary>
        public static BaseTheme GetOptimizedTheme(DependencyObject target) =>
            _optimizedTheme.GetValue(target);

        /// <summary>
        /// Sets the value for the given target of the attached
        /// <see cref="OptimizedSizeProperty"/>.
        /// </summary>
        public static void SetOptimizedSize(DependencyObject target, int value) =>
             _optimizedSize.SetValue(target, value);

        /// <summary>
        /// Sets the value for the given target of the attached
        /// <see cref="OptimizedThemeProperty"/>.
        /// </summary>
        public static void SetOptimizedTheme(DependencyObject target, BaseTheme value) =>
            _optimizedTheme.SetValue(target, value);

        /// <summary>
        /// When implemented in a derived class, gets the icon to use from this source.
        /// </summary>
        /// <param name="theme">
        /// The style that is current applied to the application.
        /// </param>
        /// <param name="size">
        /// The desired width and height of the icon.
        /// </param>
        /// <returns>
        /// The icon resource use from this source.
        /// </returns>
        public override IconResource GetIconResource(BaseTheme theme, int size)
        {
            // Each child source is wrapped with the size and theme set locally on it. An inner
            // IconResourceGroup then chooses among them, and the chosen wrapper gives back the
            // child source it came from.
            IconResourceList list = CreateListFromSources(theme, size);
            SourceOptimizedResource resource = GetResource(list, theme, size);

            // Passing null when nothing matched unsubscribes from the previously selected source,
            // so this group stops reacting to its visual changes.
            ResolveSource(resource?.Source);

            return resource;
        }

        /// <summary>
        /// Determines if theme inversion is allowed for the underlying icon.
        /// </summary>
        /// <returns>
        /// True if inversion is allowed for the underlying icon; otherwise, false.
        /// </returns>
        public override bool IsThemeInversionAllowed()
        {
            // False until GetIconResource has selected a source.
            return _source != null && _source.IsThemeInversionAllowed();
        }

        private static SourceOptimizedResource GetResource(
            IconResourceList resources, BaseTheme theme, int size)
        {
            var innerGroup = new IconResourceGroup(resources.ToArray());
            // The list holds only SourceOptimizedResource instances, so the cast fails only when
            // the group returns null.
            return innerGroup.GetResource(theme, size) as SourceOptimizedResource;
        }

        /// <summary>
        /// Called when the new value of the
        /// <see cref="OptimizedSizeProperty" /> dependency property changes.
        /// Fires the optimization changed event on the given source object.
        /// </summary>
        /// <param name="source">
        /// The object whose <see cref="OptimizedSizeProperty" /> dependency property has
        /// changed.
        /// </param>
        /// <param name="oldValue">
        /// The start value the property had.
        /// </param>
        /// <param name="newValue">
        /// The new value the property is now set to.
        /// </param>
        private static void OnOptimizedSizeChanged(
            DependencyObject source, int oldValue, int newValue)
        {
            (source as IconSource)?.FireOptimizationsChangedEvent();
        }

        /// <summary>
        /// Called when the new value of the
        /// <see cref="OptimizedThemeProperty" /> dependency property changes.
        /// Fires the optimization changed event on the given source object.
        /// </summary>
        /// <param name="source">
        /// The object whose <see cref="OptimizedThemeProperty" /> dependency property has
        /// changed.
        /// </param>
        /// <param name="oldValue">
        /// The start value the property had.
        /// </param>
        /// <param name="newValue">
        /// The new value the property is now set to.
        /// </param>
        private static void OnOptimizedThemeChanged(
            DependencyObject source, BaseTheme oldValue, BaseTheme newValue)
        {
            (source as IconSource)?.FireOptimizationsChangedEvent();
        }

        /// <summary>
        /// The field is used rather than Sources so that a lookup never creates the collection. A
        /// null collection yields an empty list.
        /// </summary>
        private IconResourceList CreateListFromSources(BaseTheme theme, int size)
        {
            IconResourceList list = new IconResourceList();
            list.Add(_sources, theme, size);
            return list;
        }

        /// <summary>
        /// Creates the source collection to store the icon sources in and have it wired up
        /// to the relevant event methods.
        /// </summary>
        private void CreateSourceCollection()
        {
            _sources = new IconSourceCollection();
            _sources.SourceOptimizationsChanged += this.OnSourceOptimizationsChanged;
        }

        /// <summary>
        /// Called when the selected icon source becomes invalid and needs to be refreshed.
        /// </summary>
        /// <param name="sender">
        /// The object that fired the event.
        /// </param>
        /// <param name="e">
        /// The event parameters that detail what the event was and how it needs to be
        /// handled.
        /// </param>
        private void OnSelectedSourceInvalidated(object sender, EventArgs e)
        {
            this.InvalidateIconResources();
        }

        /// <summary>
        /// Called when the optimizations for the icon sources in this group have changed
        /// and these optimization also need to be fired.
        /// </summary>
        /// <param name="sender">
        /// The object that fired the event.
        /// </param>
        /// <param name="e">
        /// The event parameters that detail what the event was and how it needs to be
        /// handled.
        /// </param>
        private void OnSourceOptimizationsChanged(object sender, EventArgs e)
        {
            this.InvalidateIconResources();
        }

        /// <summary>
        /// Moves the VisualInvalidated subscription from the old selection to the new one, so only
        /// the selected source can invalidate this group.
        /// </summary>
        private void ResolveSource(IconSource source)
        {
            if (_source != null)
            {
                _source.VisualInvalidated -= this.OnSelectedSourceInvalidated;
            }

            _source = source;
            if (_source != null)
            {
                _source.VisualInvalidated += this.OnSelectedSourceInvalidated;
            }
        }
        #endregion // Methods

        #region Classes
        private class IconResourceList
        {
            #region Fields
            private readonly List<IconResource> _list;
            #endregion // Fields

            #region Constructors
            public IconResourceList()
            {
                _list = new List<IconResource>();
            }
            #endregion // Constructors

            #region Methods
            public void Add(IconSourceCollection collection, BaseTheme theme, int size)
            {
                if (collection != null)
                {
                    foreach (IconSource source in collection)
                    {
                        Add(source, theme, size);
                    }
                }
            }

            public IconResource[] ToArray()
            {
                return _list.ToArray();
            }

            private void Add(IconResource resource)
            {
                if (resource != null)
                {
                    _list.Add(resource);
                }
            }

            private void Add(IconSource source, BaseTheme theme, int size)
            {
                IconResource resource = source.GetIconResource(theme, size);
                // No wrapper is added when the source returns a null resource.
                if (resource != null)
                {
                    Add(new SourceOptimizedResource(resource, source));
                }
            }
            #endregion // Methods
        } // IconSourceGroup.IconResourceList {Class}

        private class SourceOptimizedResource : IconResource
        {
            #region Fields
            private readonly IconResource _inner;
            #endregion // Fields

            #region Constructors
            public SourceOptimizedResource(IconResource inner, IconSource source)
            {
                _inner = inner;
                Source = source;
                // Only locally set values count as optimizations. Default or inherited values
                // leave the wrapper unoptimized for size or theme.
                SetOptimization(GetOptimizedSize(source));
                SetOptimization(GetOptimizedTheme(source));
            }
            #endregion // Constructors

            #region Properties
            public IconSource Source { get; }
            #endregion // Properties

            #region Methods
            public override Task<IconFrame> GetIconFrame(
                IconStore store, IconParameters parameters)
            {
                return _inner.GetIconFrame(store, parameters);
            }

            private static int? GetOptimizedSize(IconSource source)
            {
                // UnsetValue means no local value, so null here means not optimized for any size.
                object value = source.ReadLocalValue(IconSourceGroup.OptimizedSizeProperty);
                if (value == DependencyProperty.UnsetValue)
                {
                    return null;
                }

                return (int)value;
            }

            private static BaseTheme? GetOptimizedTheme(IconSource source)
            {
                object value = source.ReadLocalValue(IconSourceGroup.OptimizedThemeProperty);
                if (value == DependencyProperty.UnsetValue)
                {
                    return null;
                }

                return (BaseTheme)value;
            }
            #endregion // Methods
        } // IconSourceGroup.SourceOptimizedResource {Class}
        #endregion // Classes
    } // LORVIVIO.Editor.UI.Controls.IconSourceGroup {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
