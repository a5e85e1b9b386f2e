using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents the base layout that is the ancestor for all layout types that can be
    /// filled.
    /// </summary>
    [ContentProperty("Root")]
    public abstract class LayoutBase : DependencyObject
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="Root"/> property.
        /// </summary>
        public static readonly DependencyProperty RootProperty;

        private static readonly DependencyProperty<LayoutBase, LayoutItem> _root;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="LayoutBase"/> class.
        /// </summary>
        static LayoutBase()
        {
            DependencyPropertyInitialiseExtensions.Initialise(ref _root, nameof(Root));

            RootProperty = _root.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutBase"/> class.
        /// </summary>
        /// <param name="predefined">
        /// A value indicating whether this is a predefined layout. This is set in the
        /// constructor as a user layout can not be predefined on any level as we need to
        /// know for sure if it can be removed by the user or not.
        /// </param>
        internal LayoutBase(bool predefined)
        {
            this.Predefined = predefined;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutBase"/> class.
        /// </summary>
        protected LayoutBase()
        {
            this.Predefined = false;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this is a predefined layout. This is set in the
        /// constructor as a user layout can not be predefined on any level as we need to
        /// know for sure if it can be removed by the user or not.
        /// </summary>
        public bool Predefined { get; }

        /// <summary>
        /// Gets or sets the root of this layout.
        /// </summary>
        public LayoutItem Root
        {
            get { return _root.GetValue(this); }
            set { _root.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gets the floating layouts that belong to this layout.
        /// </summary>
        /// <returns>
        /// An array of the floating layouts of this layout.
        /// </returns>
        internal abstract FloatingLayout[] GetFloatingLayouts();

        /// <summary>
        /// Returns a resolved version of this layout.
        /// </summary>
        /// <returns>
        /// A new layout base instance that represents a resolved version of this
        /// layout.
        /// </returns>
        internal LayoutBase Resolve()
        {
            return new ResolvedLayout(this);
        }
        #endregion Methods

        #region Helper Classes
        /// <summary>
        /// A snapshot of a layout with bookmarks resolved. It shares one identifier set across the
        /// root and all floating roots, so an id already used in the main tree can affect how the
        /// same id resolves in a floating window.
        /// </summary>
        private class ResolvedLayout : LayoutBase
        {
            #region Fields
            private readonly List<FloatingLayout> _floatingLayouts;
            #endregion Fields

            #region Constructors
            public ResolvedLayout(LayoutBase layout)
            {
                HashSet<string> identifiers = new HashSet<string>();
                // Root is dereferenced without a null check, so Resolve needs a layout whose Root
                // is set.
                this.Root = layout.Root.Resolve(null, identifiers);
                _floatingLayouts = new List<FloatingLayout>();
                foreach (FloatingLayout floating in layout.GetFloatingLayouts() ?? new FloatingLayout[0])
                {
                    // Floating roots that resolve to null are dropped. The kept ones are copied
                    // with their original position and size.
                    LayoutItem item = floating.Root.Resolve(null, identifiers);
                    if (item != null)
                    {
                        _floatingLayouts.Add(new FloatingLayout()
                        {
                            Height = floating.Height,
                            Left = floating.Left,
                            Root = item,
                            Top = floating.Top,
                            Width = floating.Width
                        });
                    }
                }
            }
            #endregion Constructors

            #region Methods
            internal override FloatingLayout[] GetFloatingLayouts()
            {
                return _floatingLayouts.ToArray();
            }
            #endregion Methods
        }
        #endregion Helper Classes
    }
}
