using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Represents the wrapper for a native window with a default implementation for the private
    /// window procedure that will be used to handle the task bar button creation.
    /// </summary>
    internal abstract class HwndWrapper : IDisposable
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="Disposed"/> event.
        /// </summary>
        private EventHandler _disposed;

        /// <summary>
        /// The private field used for the <see cref="Disposing"/> event.
        /// </summary>
        private EventHandler _disposing;

        /// <summary>
        /// The private field used for the <see cref="Handle"/> property.
        /// </summary>
        private IntPtr _handle;

        /// <summary>
        /// The class atom that was registered with the window system to allow the creation of the
        /// native window.
        /// </summary>
        private ushort _windowClassAtom;
        #endregion Fields

        #region Destructor
        /// <summary>
        /// Finalizes an instance of the <see cref="HwndWrapper"/> class.
        /// </summary>
        ~HwndWrapper()
        {
            // The finalizer skips DisposeManagedResources, but it still destroys the window and
            // class and raises both events.
            Dispose(false);
        }
        #endregion Destructor

        #region Events
        /// <summary>
        /// Occurs when the control has been disposed.
        /// </summary>
        public event EventHandler Disposed
        {
            // Subscribing after disposal is allowed. The handler never runs, because Dispose
            // raises Disposed only once.
            add { _disposed += value; }
            remove { _disposed -= value; }
        }

        /// <summary>
        /// Occurs just before the control is going to be disposed.
        /// </summary>
        public event EventHandler Disposing
        {
            add
            {
                // Disposing has already been raised and cleared after disposal, so a late
                // subscription is rejected instead of being silently ignored.
                ThrowIfDisposed();
                _disposing += value;
            }

            remove
            {
                ThrowIfDisposed();
                _disposing -= value;
            }
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets the handle of the window wrapped by this instance.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                // Zero means no window yet, so the first read creates it. If CreateWindowCore
                // returns zero, the next read tries again.
                if (_handle == IntPtr.Zero)
                {
                    _handle = CreateWindowCore();
                }

                return _handle;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this control has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Gets or sets the height of the window wrapped by this instance.
        /// </summary>
        public abstract int Height { get; set; }

        /// <summary>
        /// Gets or sets the x-coordinate for the left side of the window wrapped by this instance.
        /// </summary>
        public abstract int Left { get; set; }

        /// <summary>
        /// Gets the atom value that was registered with the window system to allow the creation of the
        /// native window.
        /// </summary>
        protected ushort WindowClassAtom
        {
            get
            {
                // Zero means the class is not registered yet, so registration happens on first
                // use.
                if (_windowClassAtom == 0)
                {
                    _windowClassAtom = CreateWindowClassCore();
                }

                return _windowClassAtom;
            }
        }

        /// <summary>
        /// Gets or sets the custom window procedure that will be used with this window.
        /// </summary>
        protected WindowProc WindowProcedure { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate for the top side of the window wrapped by this instance.
        /// </summary>
        public abstract int Top { get; set; }

        /// <summary>
        /// Gets or sets the width of the window wrapped by this instance.
        /// </summary>
        public abstract int Width { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds a hook procedure to the window. The hook procedure can be used to monitor and respond
        /// to Win32 messages being sent to the window.
        /// </summary>
        /// <param name="target">
        /// The HwndWrapper instance this hook will be added to.
        /// </param>
        /// <param name="hook">
        /// The delegate implementation that will get run each time a message needs to be processed
        /// for the window.
        /// </param>
        /// <param name="hookTarget">
        /// The type instance that contains the delegate being hooked up.
        /// </param>
        public static void AddHook(object target, HwndSourceHook hook, object hookTarget)
        {
            // The assembly that defines Dispatcher is searched for the non-public MS.Win32 types,
            // so AddHook depends on those internal names. If a type or method is not found,
            // GetType or GetMethod returns null and the call fails with a NullReferenceException.
            System.Reflection.Assembly assembly = typeof(Dispatcher).Assembly;
            // Only the hook's MethodInfo is kept and its own Target is dropped. hookTarget must be
            // the instance that declares that method, and the method must match the
            // HwndWrapperHook signature, or CreateDelegate throws.
            var wrapperHook = CreateHook(assembly, hookTarget, hook);
            // target must be an MS.Win32.HwndWrapper instance, because the public instance AddHook
            // is invoked on it by reflection.
            Invoke(GetMethod(assembly, "AddHook"), target, wrapperHook);
        }

        /// <summary>
        /// When called creates the native window for this wrapped.
        /// </summary>
        /// <returns>
        /// The window handle to the native window created by this wrapper.
        /// </returns>
        protected abstract IntPtr CreateWindowCore();

        /// <summary>
        /// Disposes of all resources and objects used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called to destroy the window class that was used to create the native window.
        /// </summary>
        protected virtual void DestroyWindowClassCore()
        {
            if (_windowClassAtom == 0)
            {
                return;
            }

            IntPtr moduleHandle = NativeMethods.GetModuleHandle(null);
            // The atom is passed in place of a class-name pointer, which UnregisterClass accepts.
            IntPtr atom = new IntPtr(_windowClassAtom);
            NativeMethods.UnregisterClass(atom, moduleHandle);
            // Resetting to zero makes a second call a no-op.
            _windowClassAtom = 0;
        }

        /// <summary>
        /// Called to destroy the native window that is part of this hwnd wrapper.
        /// </summary>
        protected virtual void DestroyWindowCore()
        {
            if (_handle == IntPtr.Zero)
            {
                return;
            }

            NativeMethods.DestroyWindow(_handle);
            // Resetting to zero makes a second call a no-op, and the next Handle read creates a
            // new window.
            _handle = IntPtr.Zero;
        }

        /// <summary>
        /// Disposes of any resources and objects used by this instance based on the value of the
        /// given parameter.
        /// </summary>
        /// <param name="disposeManaged">
        /// True to dispose of both unmanaged and managed resources; false to dispose of just unmanaged
        /// resources.
        /// </param>
        protected virtual void Dispose(bool disposeManaged)
        {
            if (!IsDisposed)
            {
                try
                {
                    if (_disposing != null)
                    {
                        // Disposing is raised before anything is released, so handlers can still
                        // use Handle and the class atom.
                        _disposing(this, EventArgs.Empty);
                    }

                    // The list is cleared so Disposing can never fire twice and no longer holds
                    // its subscribers.
                    _disposing = null;
                    if (disposeManaged)
                    {
                        DisposeManagedResources();
                    }

                    DisposeNativeResources();
                }
                finally
                {
                    // This sits in finally so that a throwing handler or release still leaves the
                    // instance marked disposed and raises Disposed. Disposed subscribers are not
                    // cleared.
                    IsDisposed = true;
                    if (_disposed != null)
                    {
                        _disposed(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// When override in a derived class disposes of any managed resources and objects used
        /// by this instance.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
        }

        /// <summary>
        /// Disposes of any native resources used by this instance.
        /// </summary>
        protected virtual void DisposeNativeResources()
        {
            // The window is destroyed before its class is unregistered, because UnregisterClass
            // fails while any window of the class still exists.
            DestroyWindowCore();
            DestroyWindowClassCore();
        }

        /// <summary>
        /// Registers a new window class with the specified window procedure as the
        /// <see cref="WindowProc"/>.
        /// </summary>
        /// <param name="className">
        /// The name of the window class to register.
        /// </param>
        /// <returns>
        /// The ID of the window class.
        /// </returns>
        protected ushort RegisterClass(string className)
        {
            var wndClass = new WNDCLASS();
            wndClass.ClassExtraBytes = 0;
            wndClass.WindowExtraBytes = 0;
            wndClass.Background = IntPtr.Zero;
            wndClass.Cursor = IntPtr.Zero;
            wndClass.Icon = IntPtr.Zero;
            // Storing the delegate in WindowProcedure keeps it reachable. Native code calls it for
            // every message, so if it were collected those calls would land on a dead delegate.
            wndClass.WndProc = WindowProcedure = WndProc;
            wndClass.ClassName = className;
            wndClass.MenuName = null;
            wndClass.Style = 0;

            // RegisterClass returns 0 on failure. WindowClassAtom treats 0 as not registered, so
            // the next access tries again.
            return NativeMethods.RegisterClass(ref wndClass);
        }

        /// <summary>
        /// Throws the object disposed exception if this instance has been disposed.
        /// </summary>
        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Returns the result of the message processing based on the supplied values.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            return NativeMethods.DefWindowProc(hWnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Creates a private delegate that can be used to hook a specific window procedure event for
        /// this window wrapper into the provided target.
        /// </summary>
        /// <param name="assembly">
        /// The assembly that contains the private HwndWrapperHook that the delegate
        /// needs to match.
        /// </param>
        /// <param name="target">
        /// The type instance that contains the delegate being hooked up.
        /// </param>
        /// <param name="hook">
        /// The delegate implementation that will get run each time a message needs to be processed
        /// for the window.
        /// </param>
        /// <returns>
        /// A <see cref="Delegate"/> that is the equivalent to a HwndWrapperHook.
        /// </returns>
        private static Delegate CreateHook(Assembly assembly, object target, HwndSourceHook hook)
        {
            return Delegate.CreateDelegate(
                assembly.GetType("MS.Win32.HwndWrapperHook"), target, hook.GetMethodInfo());
        }

        /// <summary>
        /// Returns the method info for the specified method inside the type.
        /// </summary>
        /// <param name="assembly">
        /// The assembly that the type is located in.
        /// </param>
        /// <param name="name">
        /// The name of the method to get.
        /// </param>
        /// <returns>
        /// The <see cref="MethodInfo"/>  for the method with the specified name.
        /// </returns>
        private static MethodInfo GetMethod(Assembly assembly, string name)
        {
            Type type = assembly.GetType("MS.Win32.HwndWrapper");
            return type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Invokes the specified method info on a target using the supplied wrapper hook object.
        /// </summary>
        /// <param name="info">
        /// The method info object that represents the private windows method.
        /// </param>
        /// <param name="target">
        /// The target of the invoke.
        /// </param>
        /// <param name="wrapperHook">
        /// The wrapper hook that will be used as the method to call.
        /// </param>
        private static void Invoke(MethodInfo info, object target, Delegate wrapperHook)
        {
            info.Invoke(target, new object[] { wrapperHook });
        }

        /// <summary>
        /// Creates a new window class and registers it with the native window system using the default
        /// implementation of the window procedure if one wasn't already provided.
        /// </summary>
        /// <returns>
        /// The atom value that was registered with the window system to allow the creation of the
        /// native window.
        /// </returns>
        private ushort CreateWindowClassCore()
        {
            // A fresh GUID gives each instance its own class name, so registration never collides
            // with a class that is already registered.
            var className = Guid.NewGuid().ToString();
            return RegisterClass(className);
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.UI.Native
