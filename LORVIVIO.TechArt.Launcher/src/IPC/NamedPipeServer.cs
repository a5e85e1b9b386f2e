using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.TechArt.Launcher.IPC
{
    /// <summary>
    /// Provides functionality for sending and recieving continuous messages via a named pipe.
    /// </summary>
    public class NamedPipeServer : ITransport
    {
        #region Constants

        private const string LOG_CONTEXT = nameof(NamedPipeServer);

        #endregion

        #region Events

        /// <summary>
        /// Triggered when a message is recieved by the connected client.
        /// </summary>
        public event EventHandler<string> OnMessageReceived;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether or not a client is currently connected.
        /// </summary>
        public bool IsConnected => (PipeStream != null && PipeStream.IsConnected);

        /// <summary>
        /// Gets a value indicating whether or not the server is currently recieving and processing client messages.
        /// </summary>
        public bool ProcessingMessages { get; protected set; } = false;

        /// <summary>
        /// Log instance, passed to the constructor.
        /// </summary>
        protected ILog Log { get; set; }

        /// <summary>
        /// The underlying <c>NamedPipeServerStream</c> used to send and recieve messages.
        /// </summary>
        protected NamedPipeServerStream PipeStream { get; set; }

        /// <summary>
        /// The name that was passed to the constructor.
        /// </summary>
        private string PipeName { get; }

        /// <summary>
        /// Token used to cancel the <c>ReadMessageAsync</c> method.
        /// </summary>
        private CancellationTokenSource ReadMessageCts { get; set; }

        /// <summary>
        /// Task that asyncronously reads messages from the client until the <c>ReadMessageCts</c> is cancelled.
        /// </summary>
        private Task ReadMessagesTask { get; set; }

        /// <summary>
        /// True on the read loop and the calls it awaits, where awaiting <c>ReadMessagesTask</c> would wait on itself.
        /// </summary>
        private readonly AsyncLocal<bool> _onReadLoop = new AsyncLocal<bool>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <c>NamedPipeServer</c> class.
        /// </summary>
        /// <param name="log">Log instance to write log messages to.</param>
        /// <param name="pipeName">Unique name for the pipe.</param>
        public NamedPipeServer(ILog log, string pipeName)
        {
            Log = log;
            PipeName = pipeName;
            ReadMessagesTask = null;
            ProcessingMessages = false;
        }
        #endregion


        #region Methods

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Initialise the server and wait for a client to connect.
        /// </summary>
        /// <returns></returns>
        public async Task Initialise()
        {
            // A previous stream must be released before a new one with the same name can be
            // created.
            if (PipeStream != null)
            {
                // Make sure no existing client is connected to the pipe.
                await Shutdown();
            }

            // With one allowed instance, creating a second stream with this name fails while the
            // old one exists, which is why the old one is shut down first. Message mode is what
            // makes IsMessageComplete meaningful to the reader.
            PipeStream = new NamedPipeServerStream(
                PipeName,
                PipeDirection.InOut,
                1, // Maximum allowed server instances. Can only server to one client at a time.
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous
            );

            // The stream is passed as state, and the callback runs when a client connects.
            // Initialise returns before any client has connected.
            PipeStream.BeginWaitForConnection(ClientConnected, PipeStream);
        }

        /// <summary>
        /// Sends a message to the connected client, formatted so it can be parsed by <c>NamedPipeClient</c>.
        /// </summary>
        /// <param name="message">Message to send.</param>
        /// <param name="cancellationToken">Token to cancel the write operation.</param>
        /// <returns></returns>
        public async Task SendMessageAsync(string message, CancellationToken cancellationToken = default)
        {
            // Sending with no client throws instead of silently dropping the message.
            if (!IsConnected)
            {
                // No client connected to receive message.
                throw new Exception("Cannot write message. Client is not connected.");
            }

            // Take our message string and encode it to get an array of bytes
            var messageBytes = Encoding.UTF8.GetBytes(message);

            // Get an array of bytes representing the size of our string. It will be sent as the message header.
            var headerBytes = BitConverter.GetBytes(messageBytes.Length);

            // Concatenate the header and message payload
            var buffer = headerBytes.Concat(messageBytes).ToArray();

            // Only IOException resets the server. Cancellation and other errors still reach the
            // caller.
            try
            {
                // Write our bytes to the pipe
                await PipeStream.WriteAsync(
                    buffer,
                    0,
                    buffer.Length,
                    cancellationToken
                );
            }
            catch (IOException)
            {
                // Client disconnected unexpectedly. Reset the server to await the next connection.
                await Shutdown();
            }
        }

        /// <summary>
        /// Stops any in-progress communication with a client and resets the server.
        /// </summary>
        /// <remarks>
        /// Call <c>Initialise</c> after to await the next client connection.
        /// </remarks>
        public async Task Shutdown()
        {
            if (PipeStream == null)
            {
                // Already shut down.
                return;
            }

            // WaitForPipeDrain blocks until the client has read everything sent, before the read
            // loop is stopped.
            if (PipeStream.IsConnected)
            {
                // Only need to drain and disconnect if a client is connected.

                try
                {
                    // Block until client finishes reading the last message sent.
                    PipeStream.WaitForPipeDrain();
                }
                catch (IOException e)
                {
                    Log?.MessageCtx(LOG_CONTEXT, "Client disconnected before shutdown: " + e.Message);
                }

                // Disconnect the client. This also ends a read that is waiting for data.
                PipeStream.Disconnect();
            }

            // Stop trying to read messages from the client.
            await StopReadingMessages();

            // Clean up the pipe stream and reset.
            PipeStream.Dispose();
            // Nulling the stream lets a pending connection callback see that the server was shut
            // down.
            PipeStream = null;
        }

        /// <summary>
        /// Method that is called when a client connects to the pipe.
        /// </summary>
        /// <param name="result">Result of <c>PipeStream.BeginWaitForConnection</c>.</param>
        protected void ClientConnected(IAsyncResult result)
        {
            var stream = (NamedPipeServerStream)result.AsyncState;

            // The wait callback still fires when the stream is disposed before any client
            // connects.
            if (PipeStream == null || PipeStream != stream)
            {
                // The pipe has been shut down before a client connected.
                Log?.WarningCtx(LOG_CONTEXT, "Server was shut down before client connected.");
                return;
            }

            try
            {
                stream.EndWaitForConnection(result);
            }
            catch (IOException e)
            {
                // The client disconnected while connecting.
                Log?.WarningCtx(LOG_CONTEXT, "Client failed to connect: " + e.Message);
                return;
            }
            catch (ObjectDisposedException)
            {
                // The pipe has been shut down before a client connected.
                Log?.WarningCtx(LOG_CONTEXT, "Server was shut down before client connected.");
                return;
            }

            Log?.MessageCtx(LOG_CONTEXT, "Client connected");

            // Each connection gets its own token source, and the task is kept so
            // StopReadingMessages can await it.
            ReadMessageCts = new CancellationTokenSource();
            ReadMessagesTask = StartReadingMessagesAsync(ReadMessageCts.Token);
        }

        /// <summary>
        /// Reads the currently sent message without handling it, clearing it from the stream.
        /// </summary>
        /// <returns></returns>
        protected async Task DiscardCurrentMessage()
        {
            if (!IsConnected)
            {
                // No message to discard.
                return;
            }

            var totalBytesDiscarded = 0;
            var chunkBuffer = new byte[64];

            try
            {
                // If the message is already complete, nothing is read. Otherwise the rest is
                // drained in 64-byte chunks; for example, 200 bytes are read as 64, 64, 64 and 8.
                while (!PipeStream.IsMessageComplete)
                {
                    // Read one chunk of the message at a time until we have the whole thing
                    // so we can discard it.

                    var chunkSize = await PipeStream.ReadAsync(
                        chunkBuffer,
                        0,
                        chunkBuffer.Length
                    );

                    totalBytesDiscarded += chunkSize;
                }
            }
            catch (IOException)
            {
                // Client disconnected unexpectedly. Reset the server to await the next connection.
                await Shutdown();
            }

            Log?.WarningCtx(LOG_CONTEXT, $"Discarded {totalBytesDiscarded} bytes of message.");
        }

        /// <summary>
        /// Disposes resources used by this instance.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c>, if managed objects should be disposed, set to <c>false</c> in the finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose of named pipe stream
                PipeStream?.Dispose();
            }
        }

        /// <summary>
        /// Awaits messages until a complete one is recieved by the server.
        /// </summary>
        /// <remarks>
        /// Wrap this method in a task (<c>StartReadingMessagesAsync</c>) to accept messages continuously in the background.
        /// </remarks>
        /// <returns>Decoded message string.</returns>
        protected async Task<string> ReadMessageAsync()
        {
            var headerBuffer = new byte[4];
            // In message mode a read returns at most what is left of the current pipe message, so
            // a 0 to 3 byte message is consumed whole here. A read of 0 bytes, as after a
            // disconnect, also ends up below.
            var messageLengthBytesRead = await PipeStream.ReadAsync(headerBuffer, 0, 4);

            // A null return is skipped by the read loop, which treats null and empty alike.
            if (messageLengthBytesRead < 4)
            {
                // Not enough bytes read to contain the 4 byte message header.
                return null;
            }

            int messageSize;
            try
            {
                // Get the value of the 4 header bytes.
                messageSize = BitConverter.ToInt32(headerBuffer, 0);
            }
            catch (Exception e)
            {
                Log?.ErrorCtx(LOG_CONTEXT, "Failed to decode header: " + e.Message);

                // Header decode error. Continue waiting for the next message and ignore what has been sent.
                await DiscardCurrentMessage();
                return null;
            }

            if (messageSize < 0)
            {
                // A negative size cannot describe a payload. Ignore what has been sent.
                Log?.ErrorCtx(LOG_CONTEXT, "Discarding invalid message: Header indicated a negative message size.");
                await DiscardCurrentMessage();
                return null;
            }

            // Got a valid 4 byte header. Read the message payload, growing the buffer only as data arrives.
            byte[] messageBuffer;
            // Growing the buffer as data arrives means a large header value alone doesn't allocate
            // that much memory. For example, a header of 10000 is read as chunks of 4096, 4096 and
            // 1808 bytes.
            using (var payloadStream = new MemoryStream())
            {
                var chunkBuffer = new byte[4096];
                while (payloadStream.Length < messageSize)
                {
                    // The cast to int is in range because the result is never above
                    // chunkBuffer.Length.
                    var bytesToRead = (int)System.Math.Min(chunkBuffer.Length, messageSize - payloadStream.Length);
                    var chunkSize = await PipeStream.ReadAsync(chunkBuffer, 0, bytesToRead);

                    // A read of 0 bytes means the client has gone. Keep what was read so the
                    // length check below rejects it.
                    if (chunkSize == 0)
                    {
                        break;
                    }

                    payloadStream.Write(chunkBuffer, 0, chunkSize);

                    // Stop at the pipe message boundary so a short payload never runs into the
                    // next message's header.
                    if (PipeStream.IsMessageComplete)
                    {
                        break;
                    }
                }

                messageBuffer = payloadStream.ToArray();
            }

            var messageBytesRead = messageBuffer.Length;

            // No discard is needed here. The loop only ends short when a read returned 0 bytes or
            // the pipe message was already complete, so nothing of this message is left in the
            // pipe.
            if (messageBytesRead < messageSize)
            {
                // Payload was shorter than the header indicated.
                Log?.ErrorCtx(LOG_CONTEXT, "Discarding invalid message: Message was shorter than header indicated.");
                return null;
            }

            // The loop stops once messageSize bytes are in, so if the pipe message is not yet
            // complete the sender wrote more than the header claimed. The extra bytes must be
            // cleared, or the next read would take them as a header.
            if (!PipeStream.IsMessageComplete)
            {
                // Size of message was larger than indicated by header, discard it.
                Log?.ErrorCtx(LOG_CONTEXT, "Discarding invalid message: Message was longer than header indicated.");
                await DiscardCurrentMessage();
                return null;
            }

            // Successfully read the complete message. Decode it.

            string messageString;
            try
            {
                // Trailing NUL characters are stripped. A payload of only NULs becomes empty and
                // is never raised as an event.
                messageString = Encoding.UTF8.GetString(messageBuffer).TrimEnd('\0');
            }
            catch (Exception e)
            {
                Log?.ErrorCtx(LOG_CONTEXT, "Failed to decode message: " + e.Message);
                return null;
            }

            return messageString;
        }

        /// <summary>
        /// Starts an asyncronous loop that reads messages from the named pipe stream.
        /// </summary>
        /// <returns>asyncronous</returns>
        protected async Task StartReadingMessagesAsync(CancellationToken cancellationToken)
        {
            ProcessingMessages = true;
            _onReadLoop.Value = true;

            while (true)
            {
                // Read and handle messages while client is connected.

                if (IsConnected)
                {
                    // ReadMessageAsync takes no token, so a pending read is never cancelled. The
                    // loop only sees cancellation after that read returns.
                    var message = await ReadMessageAsync();

                    if (!string.IsNullOrEmpty(message))
                    {
                        // Handlers run on the read loop, so a slow handler delays reading the next
                        // message.
                        OnMessageReceived?.Invoke(this, message);
                    }
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    // Stop processing messages so StopReadingMessages can finish.
                    break;
                }

                try
                {
                    // The 100 ms pause between reads is also where cancellation ends the loop
                    // without waiting for the full delay.
                    await Task.Delay(100, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    // Reading was cancelled. Stop trying to listen for messages.
                    break;
                }
            }

            ProcessingMessages = false;
        }

        /// <summary>
        /// Stops the server reading and processing messages from a client.
        /// </summary>
        /// <returns></returns>
        protected async Task StopReadingMessages()
        {
            // Both checks are needed: the flag is cleared when the loop ends, and the task is
            // cleared only here.
            if (!ProcessingMessages || (ReadMessagesTask == null))
            {
                // Messages aren't currently being read.
                return;
            }

            // Cancellation is only seen between reads; Shutdown disconnects the client first,
            // which ends a read that is waiting for data.
            ReadMessageCts.Cancel();

            // Called from the loop itself, as by a discard that fails: the loop ends on its own
            // once it sees the cancellation.
            if (_onReadLoop.Value)
            {
                return;
            }

            try
            {
                await ReadMessagesTask;
            }
            catch (AggregateException e)
            {
                // Probably a TaskCanceledException thrown by cancelling ReadMessagesTask or the delay.
                foreach (var ex in e.InnerExceptions)
                {
                    Log?.WarningCtx(LOG_CONTEXT, "Error while reading messages: " + ex.Message);
                }
            }
            catch (Exception e)
            {
                Log?.WarningCtx(LOG_CONTEXT, "Error while reading messages: " + e.Message);
            }

            // Clean up values so we know messages aren't being read.
            ReadMessageCts = null;
            ReadMessagesTask = null;
        }

        #endregion
    }
}
