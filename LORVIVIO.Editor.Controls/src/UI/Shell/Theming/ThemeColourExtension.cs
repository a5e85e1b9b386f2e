/*
 * A markup extension that binds a property to one theme resource. It builds a ThemeColourBinding
 * for Id and lets that binding attach itself to the target. When Proxy is set, the value follows
 * the proxy's theme; otherwise it follows the target's own ActualTheme. The static
 * GetThemeResourceId goes the other way and recovers which resource id a property is bound to.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public class ThemeColourExtension : MarkupExtension
    {
        #region Constructors
        public ThemeColourExtension()
        {
        }

        public ThemeColourExtension(ThemeResourceId id)
        {
            Id = id;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Maps Id to the constructor's "id" argument, so markup can give it positionally.
        /// </summary>
        [ConstructorArgument("id")]
        public ThemeResourceId Id { get; set; }

        public ActualThemeProxy Proxy { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Returns false with NotSet when the property has no binding or its binding is not a
        /// ThemeColourBinding, for example a plain Binding or a MultiBinding.
        /// </summary>
        public static bool GetThemeResourceId(
            DependencyObject target,
            DependencyProperty dp,
            out ThemeResourceId id)
        {
            ThemeColourBinding binding =
                BindingOperations.GetBinding(target, dp) as ThemeColourBinding;
            if (binding != null)
            {
                id = binding.Id;
                return true;
            }

            id = ThemeResourceId.NotSet;
            return false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Binding.ProvideValue gives a BindingExpression for a real dependency-property target
            // and returns the binding itself in templates and setters.
            return CreateBinding().ProvideValue(serviceProvider);
        }

        private Binding CreateBinding()
        {
            // A set Proxy takes precedence over binding to the target element itself.
            if (Proxy != null)
            {
                return ThemeColourBinding.CreateProxyBinding(Id, Proxy);
            }

            return ThemeColourBinding.CreateRelativeSelfBinding(Id);
        }
        #endregion // Methods
    } // ThemeColourExtension
} // LORVIVIO.Editor.UI.Shell.Theming
