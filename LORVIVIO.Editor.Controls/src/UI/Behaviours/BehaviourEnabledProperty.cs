/*
 * Backs an on/off switch for a behaviour type: setting the Enabled attached value to true on a
 * FrameworkElement creates a new T, stores it in a second attached property and attaches it.
 * Setting it to false fetches that stored instance, detaches it and clears the slot.
 */
using System.Windows;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Behaviours
{
    public class BehaviourEnabledProperty<T> : DependencyObject
        where T : Behaviour, new()
    {
        private static readonly DependencyProperty<BehaviourEnabledProperty<T>, T> _behaviour;
        private static readonly DependencyProperty<T, bool> _enabled;

        static BehaviourEnabledProperty()
        {
            // The hidden behaviour property keeps the exact instance created for each element, so
            // disabling can detach that same object later.
            _behaviour.Initialise(nameof(Behaviour), PropertyOptions.Attached);
            _enabled.Initialise("Enabled", false, OnEnabledChanged, PropertyOptions.Attached);
        }

        public DependencyProperty Property
        {
            get { return _enabled.Property; }
        }

        public bool GetValue(DependencyObject target)
        {
            return _enabled.GetValue(target);
        }

        public void SetValue(DependencyObject target, bool value)
        {
            _enabled.SetValue(target, value);
        }

        private static void OnDisabled(FrameworkElement target)
        {
            T behaviour = _behaviour.GetValue(target);
            behaviour.Detach();
            // Clearing the slot means a later re-enable starts with a new T rather than reusing
            // the detached one.
            _behaviour.ClearValue(target);
        }

        private static void OnEnabled(FrameworkElement target)
        {
            T behaviour = new T();
            _behaviour.SetValue(target, behaviour);
            behaviour.Attach(target);
        }

        private static void OnEnabledChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            // Elements that are not a FrameworkElement are ignored, because Attach needs one.
            FrameworkElement target = source as FrameworkElement;
            if (target != null)
            {
                if (newValue)
                {
                    OnEnabled(target);
                }
                else
                {
                    OnDisabled(target);
                }
            }
        }
    }
}
