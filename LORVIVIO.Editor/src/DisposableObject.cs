using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides a base class for objects that release resources when disposed; derived classes
    /// override <see cref="DisposeManagedResources"/>. Disposing twice does nothing.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether this object has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Releases the resources held by this object.
        /// </summary>
        public void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.DisposeManagedResources();
            this.IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When overridden releases the managed resources held by this object.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
        }
        #endregion
    } // LORVIVIO.Editor.DisposableObject {Class}
} // LORVIVIO.Editor {Namespace}
