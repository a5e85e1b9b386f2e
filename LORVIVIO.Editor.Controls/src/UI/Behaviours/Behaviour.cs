using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// Represents the base class that all behaviours should derive from.
    /// </summary>
    public abstract class Behaviour : Animatable
    {
        /// <summary>
        /// Attach rejects any target this type cannot be assigned from.
        /// </summary>
        private readonly Type _supportedType;
        /// <summary>
        /// True between InitialiseCore and CleanupCore, so Loaded after an attach, or Unloaded
        /// twice, does not run setup or cleanup twice.
        /// </summary>
        private bool _initialised;
        /// <summary>
        /// Weak, so a behaviour held elsewhere does not keep a discarded element alive; Target
        /// turns null once it is collected.
        /// </summary>
        private WeakReference<FrameworkElement> _weakTarget;

        /// <summary>
        /// Initialises a new instance of the <see cref="Behaviour"/> class.
        /// </summary>
        /// <param name="supportedType">
        /// The type of object that this behaviour supports being attached to.
        /// </param>
        protected Behaviour(Type supportedType)
        {
            _supportedType = supportedType;
        }

        /// <summary>
        /// Gets the target object the the behaviour have been attached to.
        /// </summary>
        public FrameworkElement Target
        {
            get { return GetTarget(); }
        }

        /// <summary>
        /// Attaches the behaviour to the specified object.
        /// </summary>
        /// <param name="target">
        /// The <see cref="System.Windows.UIElement"/> that the behaviour will be attached
        /// to.
        /// </param>
        public void Attach(FrameworkElement target)
        {
            FrameworkElement old = GetTarget();
            // Re-attaching to the current target is a no-op.
            if (target != old)
            {
                if (old != null)
                {
                    // A behaviour serves one element at a time; Detach must come first.
                    throw new InvalidOperationException();
                }

                if (target != null && !_supportedType.IsAssignableFrom(target.GetType()))
                {
                    throw new InvalidOperationException();
                }

                // WritePreamble and WritePostscript are the Freezable write protocol: a frozen
                // behaviour throws here, and listeners are told of the change.
                WritePreamble();
                _weakTarget = new WeakReference<FrameworkElement>(target);
                WritePostscript();
                OnTargetChanged(old, target);
            }
        }

        /// <summary>
        /// Detaches the behaviour from its target object.
        /// </summary>
        public void Detach()
        {
            FrameworkElement target = GetTarget();
            if (target != null)
            {
                WritePreamble();
                _weakTarget = null;
                WritePostscript();
                OnTargetChanged(target, null);
            }
        }

        /// <summary>
        /// Performs the cleanup of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being detached from.
        /// </param>
        protected abstract void Cleanup(FrameworkElement target);

        /// <summary>
        /// Performs the initialisation of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being attached to.
        /// </param>
        protected abstract void Initialise(FrameworkElement target);

        /// <summary>
        /// When implemented in a derived class, creates a new instance of the
        /// <see cref="System.Windows.Freezable"/> class.
        /// </summary>
        /// <returns>
        /// The new instance.
        /// </returns>
        protected override Freezable CreateInstanceCore()
        {
            // Clones made by Freezable copying are created from the runtime type, so each subclass
            // needs a public parameterless constructor.
            return (Freezable)Activator.CreateInstance(GetType());
        }

        /// <summary>
        /// Performs the cleanup of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being detached from.
        /// </param>
        private void CleanupCore(FrameworkElement target)
        {
            if (!_initialised)
            {
                return;
            }

            _initialised = false;
            Cleanup(target);
        }

        /// <summary>
        /// Gets the target object the the behaviour has been attached to.
        /// </summary>
        /// <returns>
        /// The <see cref="System.Windows.UIElement"/> that the behaviour has been attached
        /// to.
        /// </returns>
        private FrameworkElement GetTarget()
        {
            ReadPreamble();
            if (_weakTarget == null)
            {
                return null;
            }

            FrameworkElement output;
            _weakTarget.TryGetTarget(out output);
            // Null once the element has been collected, which Attach and Detach then treat as not
            // attached.
            return output;
        }

        /// <summary>
        /// Performs the initialisation of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being attached to.
        /// </param>
        private void InitialiseCore(FrameworkElement target)
        {
            if (_initialised)
            {
                return;
            }

            _initialised = true;
            // Runs at attach time and again on each Loaded after an Unloaded, so subclasses must
            // allow repeated setup and cleanup.
            Initialise(target);
        }

        /// <summary>
        /// Called when an element that is being observed has been changed.
        /// </summary>
        /// <param name="oldTarget">
        /// The old value for the element that this behaviour was attached to.
        /// </param>
        /// <param name="newTarget">
        /// The new target element that this behaviour is going to be attached to.
        /// </param>
        private void OnTargetChanged(FrameworkElement oldTarget, FrameworkElement newTarget)
        {
            if (oldTarget != null)
            {
                // The old target is torn down before the new one is set up, so no element keeps
                // handlers from this behaviour.
                TearDown(oldTarget);
            }

            if (newTarget != null)
            {
                Setup(newTarget);
            }
        }

        /// <summary>
        /// Called when the element that has behaviours from being unloaded.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="System.Windows.UIElement"/> sending this event.
        /// </param>
        /// <param name="e">
        /// The event data for this routed event.
        /// </param>
        private void OnTargetUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloading cleans up but keeps the target; the Loaded handler stays hooked so the
            // behaviour comes back when the element is reloaded.
            CleanupCore(sender as FrameworkElement);
        }

        /// <summary>
        /// Called when the element that has behaviours has been added to the main window.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="System.Windows.UIElement"/> sending this event.
        /// </param>
        /// <param name="e">
        /// The event data for this routed event.
        /// </param>
        private void OnTargetLoaded(object sender, RoutedEventArgs e)
        {
            InitialiseCore(sender as FrameworkElement);
        }

        /// <summary>
        /// Sets up the target element so that the behaviour triggers on unload and load.
        /// </summary>
        /// <param name="target">
        /// The target to set up.
        /// </param>
        private void Setup(FrameworkElement target)
        {
            target.Loaded += OnTargetLoaded;
            target.Unloaded += OnTargetUnloaded;
            InitialiseCore(target);
        }

        /// <summary>
        /// Tears down the target element so that the behaviour no longer triggers on unload
        /// and load.
        /// </summary>
        /// <param name="target">
        /// The target to tear down.
        /// </param>
        private void TearDown(FrameworkElement target)
        {
            target.Loaded -= OnTargetLoaded;
            target.Unloaded -= OnTargetUnloaded;
            CleanupCore(target);
        }
    }
}
