using System;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Common icons used for states.
    /// </summary>
    public static class StateIcons
    {
        #region Fields
        /// <summary>
        /// Private field used for the <see cref="Assigned"/> property.
        /// </summary>
        private static BitmapSource _assigned;

        /// <summary>
        /// Private field used for the <see cref="Completed"/> property.
        /// </summary>
        private static BitmapSource _completed;

        /// <summary>
        /// Private field used for the <see cref="Errors"/> property.
        /// </summary>
        private static BitmapSource _errors;

        /// <summary>
        /// Private field used for the <see cref="Orphaned"/> property.
        /// </summary>
        private static BitmapSource _orphaned;

        /// <summary>
        /// Private field used for the <see cref="Pending"/> property.
        /// </summary>
        private static BitmapSource _pending;

        /// <summary>
        /// Private field used for the <see cref="Skipped"/> property.
        /// </summary>
        private static BitmapSource _skipped;

        /// <summary>
        /// Private field used for the <see cref="SkippedConsumed"/> property.
        /// </summary>
        private static BitmapSource _skippedConsumed;

        /// <summary>
        /// Private field used for the <see cref="Changelist"/> property.
        /// </summary>
        private static BitmapSource _changelist;

        /// <summary>
        /// Private field used for the <see cref="JobChanges"/> property.
        /// </summary>
        private static BitmapSource _jobChanges;

        /// <summary>
        /// Private field used for the <see cref="Monitor"/> property.
        /// </summary>
        private static BitmapSource _monitor;

        /// <summary>
        /// Private field used for the <see cref="Multi"/> property.
        /// </summary>
        private static BitmapSource _multi;

        /// <summary>
        /// Private field used for the <see cref="Reprocess"/> property.
        /// </summary>
        private static BitmapSource _reprocess;

        /// <summary>
        /// Private field used for the <see cref="Time"/> property.
        /// </summary>
        private static BitmapSource _time;

        /// <summary>
        /// Private field used for the <see cref="Unknown"/> property.
        /// </summary>
        private static BitmapSource _unknown;

        /// <summary>
        /// Private field used for the <see cref="UserRequest"/> property.
        /// </summary>
        private static BitmapSource _userRequest;

        /// <summary>
        /// Used to sync access to the individual properties.
        /// </summary>
        private static object _syncRoot = new object();
        #endregion

        #region Properties
        /// <summary>
        /// Gets the state assigned icon.
        /// </summary>
        public static BitmapSource Assigned
        {
            // Each getter uses double-checked locking. The unlocked null test skips the lock once
            // the icon exists. The second test inside the lock stops two threads that both saw
            // null from loading the icon twice.
            get
            {
                if (_assigned == null)
                {
                    // All icons share one lock object, so the first loads of different icons wait
                    // on each other.
                    lock (_syncRoot)
                    {
                        if (_assigned == null)
                        {
                            // If loading throws, the field stays null and the next read tries
                            // again.
                            EnsureLoaded(ref _assigned, "stateIconAssigned16");
                        }
                    }
                }

                // The value is read outside the lock. The field is only ever set by EnsureLoaded
                // and is never reset.
                return _assigned;
            }
        }

        /// <summary>
        /// Gets the state completed icon.
        /// </summary>
        public static BitmapSource Completed
        {
            get
            {
                if (_completed == null)
                {
                    lock (_syncRoot)
                    {
                        if (_completed == null)
                        {
                            EnsureLoaded(ref _completed, "stateIconCompleted16");
                        }
                    }
                }

                return _completed;
            }
        }

        /// <summary>
        /// Gets the state errors icon.
        /// </summary>
        public static BitmapSource Errors
        {
            get
            {
                if (_errors == null)
                {
                    lock (_syncRoot)
                    {
                        if (_errors == null)
                        {
                            EnsureLoaded(ref _errors, "stateIconErrors16");
                        }
                    }
                }

                return _errors;
            }
        }

        /// <summary>
        /// Gets the state orphaned icon.
        /// </summary>
        public static BitmapSource Orphaned
        {
            get
            {
                if (_orphaned == null)
                {
                    lock (_syncRoot)
                    {
                        if (_orphaned == null)
                        {
                            // This is the same image that the NotYetRan state names in its display
                            // attribute.
                            EnsureLoaded(ref _orphaned, "stateIconOrphaned16");
                        }
                    }
                }

                return _orphaned;
            }
        }

        /// <summary>
        /// Gets the state pending icon.
        /// </summary>
        public static BitmapSource Pending
        {
            get
            {
                if (_pending == null)
                {
                    lock (_syncRoot)
                    {
                        if (_pending == null)
                        {
                            // This is the same image that the Pending state names in its display
                            // attribute.
                            EnsureLoaded(ref _pending, "stateIconPending16");
                        }
                    }
                }

                return _pending;
            }
        }

        /// <summary>
        /// Gets the state skipped icon.
        /// </summary>
        public static BitmapSource Skipped
        {
            get
            {
                if (_skipped == null)
                {
                    lock (_syncRoot)
                    {
                        if (_skipped == null)
                        {
                            EnsureLoaded(ref _skipped, "stateIconSkipped16");
                        }
                    }
                }

                return _skipped;
            }
        }

        /// <summary>
        /// Gets the state skipped consumed icon.
        /// </summary>
        public static BitmapSource SkippedConsumed
        {
            get
            {
                if (_skippedConsumed == null)
                {
                    lock (_syncRoot)
                    {
                        if (_skippedConsumed == null)
                        {
                            EnsureLoaded(ref _skippedConsumed, "stateIconSkippedConsumed16");
                        }
                    }
                }

                return _skippedConsumed;
            }
        }

        /// <summary>
        /// Gets the state changelist icon.
        /// </summary>
        public static BitmapSource Changelist
        {
            get
            {
                if (_changelist == null)
                {
                    lock (_syncRoot)
                    {
                        if (_changelist == null)
                        {
                            // Trigger icons come from the same Resources/State folder as the state
                            // icons. The Syncing state's display attribute names this image too.
                            EnsureLoaded(ref _changelist, "triggerIconChangelist16");
                        }
                    }
                }

                return _changelist;
            }
        }

        /// <summary>
        /// Gets the state job changes icon.
        /// </summary>
        public static BitmapSource JobChanges
        {
            get
            {
                if (_jobChanges == null)
                {
                    lock (_syncRoot)
                    {
                        if (_jobChanges == null)
                        {
                            EnsureLoaded(ref _jobChanges, "triggerIconJobChanges16");
                        }
                    }
                }

                return _jobChanges;
            }
        }

        /// <summary>
        /// Gets the state monitor icon.
        /// </summary>
        public static BitmapSource Monitor
        {
            get
            {
                if (_monitor == null)
                {
                    lock (_syncRoot)
                    {
                        if (_monitor == null)
                        {
                            EnsureLoaded(ref _monitor, "triggerIconMonitor16");
                        }
                    }
                }

                return _monitor;
            }
        }

        /// <summary>
        /// Gets the state multi icon.
        /// </summary>
        public static BitmapSource Multi
        {
            get
            {
                if (_multi == null)
                {
                    lock (_syncRoot)
                    {
                        if (_multi == null)
                        {
                            EnsureLoaded(ref _multi, "triggerIconMulti16");
                        }
                    }
                }

                return _multi;
            }
        }

        /// <summary>
        /// Gets the state reprocess icon.
        /// </summary>
        public static BitmapSource Reprocess
        {
            get
            {
                if (_reprocess == null)
                {
                    lock (_syncRoot)
                    {
                        if (_reprocess == null)
                        {
                            EnsureLoaded(ref _reprocess, "triggerIconReprocess16");
                        }
                    }
                }

                return _reprocess;
            }
        }

        /// <summary>
        /// Gets the state time icon.
        /// </summary>
        public static BitmapSource Time
        {
            get
            {
                if (_time == null)
                {
                    lock (_syncRoot)
                    {
                        if (_time == null)
                        {
                            // The resource name does not follow the property name; it ends in
                            // TimeRequest16.
                            EnsureLoaded(ref _time, "triggerIconTimeRequest16");
                        }
                    }
                }

                return _time;
            }
        }

        /// <summary>
        /// Gets the state unknown icon.
        /// </summary>
        public static BitmapSource Unknown
        {
            get
            {
                if (_unknown == null)
                {
                    lock (_syncRoot)
                    {
                        if (_unknown == null)
                        {
                            // The resource name does not follow the property name; it ends in
                            // UnknownRequest16.
                            EnsureLoaded(ref _unknown, "triggerIconUnknownRequest16");
                        }
                    }
                }

                return _unknown;
            }
        }

        /// <summary>
        /// Gets the state user request icon.
        /// </summary>
        public static BitmapSource UserRequest
        {
            get
            {
                if (_userRequest == null)
                {
                    lock (_syncRoot)
                    {
                        if (_userRequest == null)
                        {
                            EnsureLoaded(ref _userRequest, "triggerIconUserRequest16");
                        }
                    }
                }

                return _userRequest;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Makes sure the specified bitmap source is loaded with the specified resource name.
        /// </summary>
        /// <param name="source">
        /// A reference to the bitmap source that should be populated if it has not been done so
        /// already.
        /// </param>
        /// <param name="resourceName">
        /// The name of the resource to load.
        /// </param>
        private static void EnsureLoaded(
            ref BitmapSource source, String resourceName)
        {
            // This guards callers that have not checked the field. The getters already test it
            // under the lock.
            if (source != null)
            {
                return;
            }

            // Resources are resolved against the assembly that defines CommonIcons, not the
            // calling assembly.
            String assemblyName = typeof(CommonIcons).Assembly.GetName().Name;
            String partialPath = "Resources/State/" + resourceName + ".png";
            String fullPath = "pack://application:,,,/{0};component/{1}";
            fullPath = fullPath.FormatInvariant(assemblyName, partialPath);
            Uri uri = new Uri(fullPath, UriKind.RelativeOrAbsolute);

            source = new BitmapImage(uri);
            // Freezing makes the image immutable. Every getter can then return the same instance
            // to any thread.
            source.Freeze();
        }
        #endregion
    } // LORVIVIO.Editor.StateIcons {Class}
} // LORVIVIO.Editor {Namespace}
