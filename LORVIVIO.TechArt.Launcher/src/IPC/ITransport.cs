/*
 * Declares a disposable string-message channel. Implementations are set up by the asynchronous
 * Initialise and send text with an optional cancellation token. They report incoming strings
 * through OnMessageReceived and are torn down by the asynchronous Shutdown.
 */
namespace LORVIVIO.TechArt.Launcher.IPC
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// IPC transport abstraction.
    /// </summary>
    public interface ITransport : IDisposable
    {
        #region Properties

        bool IsConnected { get; }
        #endregion // Properties

        #region Events

        event EventHandler<String> OnMessageReceived;
        #endregion // Events

        #region Methods

        Task Initialise();

        Task SendMessageAsync(String message, CancellationToken cancellationToken = default(CancellationToken));

        Task Shutdown();
        #endregion // Methods
    }

} // LORVIVIO.TechArt.Launcher.IPC namespace
