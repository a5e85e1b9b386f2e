/*
 * Presents a docking view's title. Once bound, its Content and ContentTemplate follow the view's
 * TitleContent and TitleContentTemplate one way, and removing the bindings lets it be bound to
 * another view later.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    internal class RsViewTitleContentPresenter : ContentControl
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsViewTitleContentPresenter"/>
        /// </summary>
        internal RsViewTitleContentPresenter()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Source is set directly, so these bindings do not depend on DataContext. Calling this
        /// again replaces both bindings with ones to the new view.
        /// </summary>
        public void BindToView(RsDockingView view)
        {
            Binding contentBinding = new Binding("TitleContent")
            {
                Source = view,
                Mode = BindingMode.OneWay
            };

            Binding templateBinding = new Binding("TitleContentTemplate")
            {
                Source = view,
                Mode = BindingMode.OneWay
            };

            this.SetBinding(ContentControl.ContentProperty, contentBinding);
            this.SetBinding(ContentControl.ContentTemplateProperty, templateBinding);
        }

        /// <summary>
        /// Clears both bindings, so Content and ContentTemplate fall back to their unbound values
        /// and no longer track the former view.
        /// </summary>
        public void RemoveBindingsToView()
        {
            BindingOperations.ClearBinding(this, ContentProperty);
            BindingOperations.ClearBinding(this, ContentTemplateProperty);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Controls.RsViewTitleContentPresenter {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
