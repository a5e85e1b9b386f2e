/*
 * Shows a template-based adorner over a visual while its HasWarning attached property is true, and
 * removes it when the property turns false. Changing HasWarning runs OnHasWarningChanged, which
 * calls ShowTemplateAdorner or HideTemplateAdorner. The show path builds a TemplateAdorner from
 * the HasWarningTemplate value, adds it to the element's adorner layer and records it in a private
 * attached property. That record is the only handle the hide path uses to find and remove the
 * adorner. When no adorner layer exists yet, creation is retried on the element's Loaded event,
 * and a template change rebuilds an adorner that is already shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using LORVIVIO.Editor.Controls;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    public class HasWarning
    {
        #region Fields
        /// <summary>
        /// Private, non-bindable attached slot holding the TemplateAdorner currently shown for an
        /// element; null means none is shown. It must be set whenever an adorner is added and
        /// cleared whenever one is removed, because show and hide both decide what to do from it.
        /// </summary>
        private static readonly DependencyProperty _currentAdornerProperty;

        /// <summary>
        /// The
        /// <see cref="DependencyProperty"/>
        /// object that represents the
        /// HasWarningTemplate
        /// attached dependency property.
        /// </summary>
        public static readonly DependencyProperty HasWarningTemplateProperty;

        /// <summary>
        /// The
        /// <see cref="DependencyProperty"/>
        /// object that represents the
        /// HasWarning
        /// attached dependency property.
        /// </summary>
        public static readonly DependencyProperty HasWarningProperty;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the
        /// <see cref="HasWarning"/>
        /// static member.
        /// </summary>
        static HasWarning()
        {
            // Defaults to false, so no adorner appears until the value changes to true and
            // OnHasWarningChanged runs.
            HasWarningProperty =
                DependencyProperty.RegisterAttached(
                "HasWarning",
                typeof(bool),
                typeof(HasWarning),
                new FrameworkPropertyMetadata(
                    false,
                    OnHasWarningChanged));

            // Null by default; a change only has an effect while an adorner is shown, because
            // OnHasWarningTemplateChanged returns early otherwise.
            HasWarningTemplateProperty =
                DependencyProperty.RegisterAttached(
                "HasWarningTemplate",
                typeof(ControlTemplate),
                typeof(HasWarning),
                new FrameworkPropertyMetadata(
                    null, OnHasWarningTemplateChanged));

            _currentAdornerProperty =
                DependencyProperty.RegisterAttached(
                "HasWarningAdorner",
                typeof(TemplateAdorner),
                typeof(HasWarning),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.NotDataBindable));
        }
        #endregion

        #region Methods
        public static bool GetHasWarning(Visual obj)
        {
            if (obj == null)
            {
                throw new SmartArgumentNullException(() => obj);
            }

            return (bool)obj.GetValue(HasWarningProperty);
        }

        /// <summary>
        /// Removes the recorded adorner from the target's adorner layer and clears the record. It
        /// returns quietly for a null target, a missing layer or no recorded adorner, so calling it
        /// twice in a row is harmless.
        /// </summary>
        public static void HideTemplateAdorner(Visual target)
        {
            if (target == null)
            {
                return;
            }
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            TemplateAdorner currentAdorner = GetCurrentAdorner(target);
            if (layer == null || currentAdorner == null)
            {
                return;
            }

            currentAdorner.ClearChild();
            layer.Remove(currentAdorner);
            // Clearing the record is what lets ShowTemplateAdorner build a fresh adorner
            // afterwards.
            target.ClearValue(_currentAdornerProperty);
        }

        /// <summary>
        /// Stores the template and then calls ShowTemplateAdorner at once; ShowTemplateAdorner
        /// itself does not consult HasWarning.
        /// </summary>
        public static void SetHasWarningTemplate(Visual obj, ControlTemplate value)
        {
            if (obj == null)
            {
                throw new SmartArgumentNullException(() => obj);
            }

            obj.SetValue(HasWarningTemplateProperty, value);
            ShowTemplateAdorner(obj);
        }

        public static void SetHasWarning(Visual obj, bool value)
        {
            if (obj == null)
            {
                throw new SmartArgumentNullException(() => obj);
            }

            obj.SetValue(HasWarningProperty, value);
        }

        /// <summary>
        /// Creates an adorner from the current HasWarningTemplate and records it. Only
        /// FrameworkElements are adorned, and nothing happens while AdornerLayer.GetAdornerLayer
        /// returns null, which it does when no ancestor provides a layer, for example before the
        /// element is placed in a window.
        /// </summary>
        public static void ShowTemplateAdorner(Visual target)
        {
            FrameworkElement element = target as FrameworkElement;
            if (element == null || target == null)
            {
                return;
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            TemplateAdorner currentAdorner = GetCurrentAdorner(target);
            if (layer == null)
            {
                return;
            }
            else if (currentAdorner != null)
            {
                // An adorner is already shown: remove it, then re-enter this method so the
                // replacement is built from the template as it is now. The record is read again
                // first; if it is still set after hiding, the method returns instead of recursing.
                HideTemplateAdorner(target);
                currentAdorner = GetCurrentAdorner(target);
                if (currentAdorner != null)
                {
                    return;
                }
                else
                {
                    ShowTemplateAdorner(target);
                    return;
                }
            }

            ControlTemplate adornerTemplate =
                GetHasWarningTemplate(target);
            currentAdorner = new TemplateAdorner(element, adornerTemplate);
            layer.Add(currentAdorner);
            target.SetValue(_currentAdornerProperty, currentAdorner);
        }

        private static TemplateAdorner GetCurrentAdorner(Visual obj)
        {
            if (obj == null)
            {
                throw new SmartArgumentNullException(() => obj);
            }

            return obj.GetValue(_currentAdornerProperty) as TemplateAdorner;
        }

        private static ControlTemplate GetHasWarningTemplate(Visual obj)
        {
            if (obj == null)
            {
                throw new SmartArgumentNullException(() => obj);
            }

            return obj.GetValue(HasWarningTemplateProperty) as ControlTemplate;
        }

        private static void OnHasWarningTemplateChanged(
            DependencyObject s,
            DependencyPropertyChangedEventArgs e)
        {
            Visual visual = s as Visual;
            if (visual == null)
            {
                return;
            }

            // Only an adorner already on screen is rebuilt; if none is shown, the new template is
            // simply stored and used the next time ShowTemplateAdorner runs.
            TemplateAdorner adorner = GetCurrentAdorner(visual);
            if (adorner == null)
            {
                return;
            }

            // Update Template
            HideTemplateAdorner(visual);
            ShowTemplateAdorner(visual);
            // While a template is set, each Loaded of the element rebuilds the adorner through
            // OnElementLoaded; clearing the template removes that handler.
            if (e.NewValue != null)
            {
                FrameworkElement frameworkElement = visual as FrameworkElement;
                if (frameworkElement != null)
                {
                    frameworkElement.Loaded += OnElementLoaded;
                }
            }
            else
            {
                FrameworkElement frameworkElement = visual as FrameworkElement;
                if (frameworkElement != null)
                {
                    frameworkElement.Loaded -= OnElementLoaded;
                }
            }
        }

        /// <summary>
        /// Rebuilds a shown adorner each time the element loads, so the adorner is recreated in
        /// whatever adorner layer the element has after loading again.
        /// </summary>
        private static void OnElementLoaded(object s, RoutedEventArgs e)
        {
            Visual visual = s as Visual;
            if (visual == null)
            {
                return;
            }

            TemplateAdorner adorner = GetCurrentAdorner(visual);
            if (adorner == null)
            {
                return;
            }

            // Force Refresh
            HideTemplateAdorner(visual);
            ShowTemplateAdorner(visual);
        }

        /// <summary>
        /// Shows the adorner once the element loads, when HasWarning was set before an adorner
        /// layer existed.
        /// </summary>
        private static void OnWarningElementLoaded(object s, RoutedEventArgs e)
        {
            FrameworkElement element = s as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Detaching first makes this a one-shot handler.
            element.Loaded -= OnWarningElementLoaded;
            // HasWarning may have been cleared, or an adorner shown by another path, between
            // subscribing and the load.
            if (GetHasWarning(element) && GetCurrentAdorner(element) == null)
            {
                ShowTemplateAdorner(element);
            }
        }

        private static void OnHasWarningChanged(
            DependencyObject s,
            DependencyPropertyChangedEventArgs e)
        {
            Visual visual = s as Visual;
            if (visual == null || !(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                ShowTemplateAdorner(visual);
                FrameworkElement frameworkElement = visual as FrameworkElement;
                // No adorner was added, usually because there is no adorner layer yet. Removing
                // the handler before adding it keeps at most one subscription when the value
                // toggles several times before load.
                if (frameworkElement != null && GetCurrentAdorner(visual) == null)
                {
                    frameworkElement.Loaded -= OnWarningElementLoaded;
                    frameworkElement.Loaded += OnWarningElementLoaded;
                }
            }
            else
            {
                // A false value removes the adorner immediately; a pending OnWarningElementLoaded
                // stays attached but does nothing, because it re-checks HasWarning.
                HideTemplateAdorner(visual);
            }
        }
        #endregion
    } // HasWarning
} // LORVIVIO.Editor.Controls.AttachedDependencyProperties
