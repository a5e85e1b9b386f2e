using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;

namespace LORVIVIO.ToolsService.Contracts
{
    /// <summary>
    /// Base implementation for the ToolsService, which provides
    /// common functionality like status tracking and logging of start/stop failures.
    /// </summary>
    public abstract class ToolsServiceBase : IToolsService, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Backing delegate for PropertyChanged; accessors update it with compare-and-swap so
        /// concurrent add/remove calls don't lose a subscriber.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        private string _serviceName;
        private string _description;
        private ServiceState _status;

        #endregion // Fields
    
        #region Properties

        /// <summary>
        /// The name of this service.
        /// </summary>
        public string ServiceName
        {
            get { return _serviceName; }
            protected set { SetProperty(ref _serviceName, value); }
        }

        /// <summary>
        /// The description of this service.
        /// </summary>
        public string Description
        {
            get { return _description; }
            protected set { SetProperty(ref _description, value); }
        }

        /// <summary>
        /// The current status of this service.
        /// </summary>
        public ServiceState Status
        {
            get { return _status; }
            // Only Start, Stop and the constructors assign Status, so derived services can't set
            // it directly; they signal failure by throwing from OnStart or OnStop.
            private set { SetProperty(ref _status, value); }
        }

        #endregion // Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free update: build the combined delegate from a snapshot, then publish it
                // only if the field still holds that snapshot. If another thread changed it first,
                // CompareExchange returns the newer value and the loop retries with it.
                PropertyChangedEventHandler current = _propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    var combined = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _propertyChanged, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                // Same retry loop as add; removing a handler that isn't subscribed leaves the
                // delegate unchanged and the loop exits after one pass.
                PropertyChangedEventHandler current = _propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    var removed = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _propertyChanged, removed, previous);
                }
                while (current != previous);
            }
        }

        #endregion // Events

        #region Constructor(s)

        /// <summary>
        /// Constructor, defines the starting service state as stopped.
        /// </summary>
        public ToolsServiceBase()
        {
            // A property-changed notification fires here only when Stopped differs from the
            // field's default value; no handler can be attached yet, so nothing is observed either
            // way.
            Status = ServiceState.Stopped;
        }

        /// <summary>
        /// Constructor; specifying the initial service state.
        /// </summary>
        protected ToolsServiceBase(ServiceState initialState)
        {
            Status = initialState;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Called from IToolsService; amends behaviour by setting Status to Running on successful start.
        /// </summary>
        public void Start(IUniversalLog log, IConfig config)
        {
            try
            {
                // Status becomes Running only after OnStart returns normally; any exception leaves
                // the service Faulted instead.
                OnStart(log, config);
                Status = ServiceState.Running;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers must check Status to learn that
                // start failed. A null log would throw from here and escape the catch.
                log.ToolException(ex, "Exception starting service: {0}.", ServiceName);
                Status = ServiceState.Faulted;
            }
        }

        /// <summary>
        /// Called from IToolsService; amends behaviour by setting Status to Stopped on successful stop.
        /// </summary>
        public void Stop(IUniversalLog log)
        {
            try
            {
                OnStop(log);
                // A failed stop also reports Faulted, not Running, even though OnStop may have
                // partly shut the service down.
                Status = ServiceState.Stopped;
            }
            catch (Exception ex)
            {
                log.ToolException(ex, "Exception stopping service: {0}.", ServiceName);
                Status = ServiceState.Faulted;
            }
        }
        #endregion

        #region Abstract Methods (Implemented in derived class)

        /// <summary>
        /// Service specific start method.
        /// </summary>
        protected abstract void OnStart(IUniversalLog log, IConfig config);

        /// <summary>
        /// Service specific stop method.
        /// </summary>
        protected abstract void OnStop(IUniversalLog log);
        #endregion

        #region INotifyPropertyChanged Methods

        /// <summary>
        /// Notifies listeners that multiple properties have changed.
        /// </summary>
        /// <param name="names">The names of the properties that changed.</param>
        public void NotifyPropertyChanged(params string[] names)
        {
            // Duplicates are removed so each listener hears each name at most once. A null array
            // throws here rather than being ignored.
            NotifyPropertyChanged(names.Distinct());
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="name">Name of the property used to notify listeners; this value is optional and
        /// can be provided automatically when invoked from compilers supporting CallerMemberName.</param>
        protected void NotifyPropertyChanged([CallerMemberName] String name = "")
        {
            // An empty name, the default when no caller name is supplied, tells WPF-style
            // listeners that all properties changed.
            NotifyPropertyChanged(Enumerable.Repeat(name, 1));
        }

        /// <summary>
        /// Notifies listeners that multiple properties have changed.
        /// </summary>
        /// <param name="names">The names of the properties that changed.</param>
        protected virtual void NotifyPropertyChanged(IEnumerable<string> names)
        {
            // Snapshot the delegate once so handlers added or removed during the loop don't affect
            // this notification.
            var handler = _propertyChanged;
            if (names == null || handler == null)
            {
                return;
            }

            foreach (var name in names)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Assigns a new value to the property. Then, notifies listeners that a property value has changed.
        /// </summary>
        /// <typeparam name="T">Type of the property used to notify listeners.</typeparam>
        /// <param name="field">A reference to the backing field for the property.</param>
        /// <param name="value">The new value for the property.</param>
        /// <param name="name">Name of the property used to notify listeners; this value is optional and
        /// can be provided automatically when invoked from compilers that support the CallerMemberName
        /// attribute.</param>
        /// <returns>True if the value of the <paramref name="field"/> has changed; false is returned when
        /// the value of the <paramref name="field"/> is equal to the new <paramref name="value"/>.</returns>
        protected Boolean SetProperty<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            // Notifies only the calling property's name; use the names overloads when a change
            // affects other properties too.
            return SetProperty(ref field, value, Enumerable.Repeat(name, 1));
        }

        /// <summary>
        /// Assigns a new value to the property. Then, notifies listeners that a property value has changed.
        /// </summary>
        /// <typeparam name="T">Type of the property used to notify listeners.</typeparam>
        /// <param name="field">A reference to the backing field for the property.</param>
        /// <param name="value">The new value for the property.</param>
        /// <param name="comparer">The equality comparer to use to compare values.</param>
        /// <param name="name">Name of the property used to notify listeners; this value is optional and
        /// can be provided automatically when invoked from compilers that support the CallerMemberName
        /// attribute.</param>
        /// <returns>True if the value of the <paramref name="field"/> has changed; false is returned when
        /// the value of the <paramref name="field"/> is equal to the new <paramref name="value"/>.</returns>
        protected Boolean SetProperty<T>(ref T field, T value, IEqualityComparer<T> comparer, [CallerMemberName] string name = "")
        {
            return SetProperty(ref field, value, comparer, Enumerable.Repeat(name, 1));
        }

        /// <summary>
        /// Assigns a new value to the property. Then, notifies listeners that multiple property values have changed.
        /// </summary>
        /// <typeparam name="T">Type of the property used to notify listeners.</typeparam>
        /// <param name="field">A reference to the backing field for the property.</param>
        /// <param name="value">The new value for the property.</param>
        /// <param name="names">The names of the additional properties that changed because of this value change.</param>
        /// <returns>True if the value of the <paramref name="field"/> has changed; false is returned when
        /// the value of the <paramref name="field"/> is equal to the new <paramref name="value"/>.</returns>
        protected Boolean SetProperty<T>(ref T field, T value, params string[] names)
        {
            // Here names replaces the caller name rather than adding to it, so include the
            // property itself if listeners should hear it.
            return SetProperty(ref field, value, names.Distinct());
        }

        /// <summary>
        /// Assigns a new value to the property. Then, notifies listeners that multiple property values have changed.
        /// </summary>
        /// <typeparam name="T">Type of the property used to notify listeners.</typeparam>
        /// <param name="field">A reference to the backing field for the property.</param>
        /// <param name="value">The new value for the property.</param>
        /// <param name="comparer">The equality comparer to use to compare values.</param>
        /// <param name="names">The names of the additional properties that changed because of this value change.</param>
        /// <returns>True if the value of the <paramref name="field"/> has changed; false is returned when
        /// the value of the <paramref name="field"/> is equal to the new <paramref name="value"/>.</returns>
        protected Boolean SetProperty<T>(ref T field, T value, IEqualityComparer<T> comparer, params string[] names)
        {
            return SetProperty(ref field, value, comparer, names.Distinct());
        }

        /// <summary>
        /// Assigns a new value to the property. Then, notifies listeners that multiple property values have changed.
        /// </summary>
        /// <typeparam name="T">Type of the property used to notify listeners.</typeparam>
        /// <param name="field">A reference to the backing field for the property.</param>
        /// <param name="value">The new value for the property.</param>
        /// <param name="names">The names of the additional properties that changed because of this value change.</param>
        /// <returns>True if the value of the <paramref name="field"/> has changed; false is returned when
        /// the value of the <paramref name="field"/> is equal to the new <paramref name="value"/>.</returns>
        protected Boolean SetProperty<T>(ref T field, T value, IEnumerable<string> names)
        {
            // Default comparer uses T's Equals, so reference types without an override compare by
            // identity.
            return SetProperty(ref field, value, EqualityComparer<T>.Default, names);
        }

        /// <summary>
        /// Assigns a new value to the property. Then, notifies listeners that multiple property values have changed.
        /// </summary>
        /// <typeparam name="T">Type of the property used to notify listeners.</typeparam>
        /// <param name="field">A reference to the backing field for the property.</param>
        /// <param name="value">The new value for the property.</param>
        /// <param name="comparer">The equality comparer to use to compare values.</param>
        /// <param name="names">The names of the additional properties that changed because of this value change.</param>
        /// <returns>True if the value of the <paramref name="field"/> has changed; false is returned when
        /// the value of the <paramref name="field"/> is equal to the new <paramref name="value"/>.</returns>
        protected virtual Boolean SetProperty<T>(ref T field, T value, IEqualityComparer<T> comparer, IEnumerable<string> names)
        {
            // Equal values return false without notifying, so redundant sets raise no events. A
            // null comparer throws here.
            if (comparer.Equals(field, value))
            {
                return false;
            }

            // The field is assigned before listeners are called, so handlers reading the property
            // see the new value.
            field = value;

            var handler = _propertyChanged;
            if (handler == null || names == null)
            {
                // Still returns true: the value changed even if nobody was told.
                return true;
            }

            foreach (var name in names)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
            return true;
        }
        #endregion
    } // ToolsServiceBase
}
