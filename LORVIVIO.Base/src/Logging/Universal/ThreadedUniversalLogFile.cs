using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Log target that writes the output of a log to a universal log.
    /// This is a threaded class.
    /// </summary>
    public sealed class ThreadedUniversalLogFile :
        ThreadedLogTargetBase,
        IUniversalLogFile
    {
        #region Constants
        /// <summary>
        /// Extension that this class uses.
        /// </summary>
        public static readonly string EXTENSION = "ulog";

        // File size limit is 2 megabytes
        private static readonly long FILE_SIZE_LIMIT = 2 * 1024 * 1024;

        /// <summary>
        /// Default context that is used when the context is null from the event args.
        /// </summary>
        public static readonly string DEFAULT_CONTEXT = "Default";

        #region Static Controller
        
        private static readonly String fullTimePattern =
            Regex.Replace(DateTimeFormatInfo.CurrentInfo.FullDateTimePattern,
                          "(:ss|:s)", "$1.fff");

        private const Int32 DEFAULT_MESSAGE_BUFFER_SIZE = 1000;
        #endregion // #region Static Controller
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Gets the mode to use when flushing the contents of the log.
        /// </summary>
        public FlushMode FlushMode
        {
            get
            {
                return (_flushMode);
            }
        }

        /// <summary>
        /// Gets the filename for the log file.
        /// </summary>
        public String Filename
        {
            get
            {
                return (_filename);
            }
        }

        /// <summary>
        /// Gets the buffer size of the buffered log file.
        /// </summary>
        public int BufferSize
        {
            get
            {
                return (this._bufferSize);
            }
        }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// All of the messages that are currently buffered.
        /// </summary>
        private readonly ICollection<UniversalLogFileBufferedMessage> _bufferedMessages;

        /// <summary>
        /// Number of messages to buffer before auto-flushing.
        /// </summary>
        private readonly int _bufferSize;

        /// <summary>
        /// Output filename for the log.
        /// </summary>
        private readonly string _filename;

        /// <summary>
        /// Flush mode for the log file.
        /// </summary>
        private readonly FlushMode _flushMode;

        /// <summary>
        /// Stack of profile contexts.
        /// </summary>
        private readonly Stack<String> _profileContextStack;

        /// <summary>
        /// Indicates how many times the file has rolled over for this one instance of the program
        /// </summary>
        private UInt32 _rollingCount;
        /// <summary>
        /// Guards every access to the file on disk. It is separate from the buffer lock, so adding
        /// messages is not blocked while a flush writes to disk.
        /// </summary>
        private object _flushLock = new Object();
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor, defining the main log object this target will handle messages
        /// for and whether or not the log file should be cleared immediately.
        /// </summary>
        public ThreadedUniversalLogFile(String filename, FileMode appendMode, FlushMode flushMode, int bufferSize = DEFAULT_MESSAGE_BUFFER_SIZE)
            : base(true, true, false)
        {
            // Stored as a full path so that Path.GetDirectoryName in Flush returns a real
            // directory even when a bare file name is passed in.
            this._filename = Path.GetFullPath(filename);
            this._flushMode = flushMode;
            this._bufferSize = bufferSize;
            this._bufferedMessages = new List<UniversalLogFileBufferedMessage>(bufferSize);
            this._rollingCount = 0;
            this._profileContextStack = new Stack<String>();

            // Create and CreateNew write a fresh file at once and drop any existing content. Other
            // modes keep the existing file, which is loaded and appended to at the first flush.
            switch (appendMode)
            {
            case FileMode.CreateNew:
            case FileMode.Create:
                Flush(true /* create */);
                break;
            }
        }
        #endregion // Constructor(s)

        #region Public Function Impl
        /// <summary>
        /// Copy the log file to a new destination.
        /// </summary>
        /// <param name="destination">Destination.</param>
        /// <param name="overwrite">Overwrite if destination exists? (default: true)</param>
        public void Copy(string destination, bool overwrite = true)
        {
            // Taken under the flush lock so the copy never sees a file that is only half written.
            lock (_flushLock)
            {
                File.Copy(this.Filename, destination, overwrite);
            }
        }
        #endregion // Public Function Impl

        #region Log Events
        /// <summary>
        /// Flush any buffered log messages to the log file.
        /// </summary>
        public override void Flush()
        {
            Flush(false /* create */);
        }
        #endregion // Log Events

        #region Protected Event Handling
        /// <summary>
        /// Handle for when a new log message is received.
        /// </summary>
        /// <param name="args">Log message event arguments.</param>
        protected override void ThreadedProcessMessageCore(LogMessageEventArgs args)
        {
            bool flush = false;
            String context = args.Context;

            // Determine if we should flush.
            switch (args.Level)
            {
            case LogLevel.ToolException:
            case LogLevel.ToolError:
            case LogLevel.Error:
                flush = this.FlushMode.HasFlag(LORVIVIO.Base.Logging.FlushMode.Error);
                break;
            case LogLevel.Warning:
                flush = this.FlushMode.HasFlag(LORVIVIO.Base.Logging.FlushMode.Warning);
                break;
            case LogLevel.Info:
                flush = this.FlushMode.HasFlag(LORVIVIO.Base.Logging.FlushMode.Info);
                break;
            case LogLevel.Debug:
                flush = this.FlushMode.HasFlag(LORVIVIO.Base.Logging.FlushMode.Debug);
                break;
            case LogLevel.Profile:
                flush = this.FlushMode.HasFlag(LORVIVIO.Base.Logging.FlushMode.Profile);
                // Each ProfileEnd pops the context of the latest Profile, so it is stored under
                // the context that opened it. A ProfileEnd with no open Profile makes Stack.Pop
                // throw.
                lock (_profileContextStack)
                {
                    _profileContextStack.Push(args.Context);
                }
                break;
            case LogLevel.ProfileEnd:
                flush = this.FlushMode.HasFlag(LORVIVIO.Base.Logging.FlushMode.Profile);
                lock (_profileContextStack)
                {
                    context = _profileContextStack.Pop();
                }
                break;
            }

            // Process and format the log message.
            Int32 logCount = 0;
            String formattedMsg = args.PreformattedMessage;
            UniversalLogFileBufferedMessage bufferedMessage =
                new UniversalLogFileBufferedMessage(args.Level, context, args.Message,
                    formattedMsg, args.Timestamp);
            lock (_bufferedMessages)
            {
                _bufferedMessages.Add(bufferedMessage);
                logCount = _bufferedMessages.Count;
            }

            // Potentially flush to the disk.
            if (flush || (logCount > BufferSize))
                Flush();
        }
        #endregion // Protected Event Handling

        #region Private Function Impl
        /// <summary>
        /// Flushes the buffered log out to the log file.
        /// </summary>
        private void Flush(bool create)
        {
            string directory = Path.GetDirectoryName(Filename);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            lock (_flushLock)
            {
                #region Open or Create File
                XDocument file = null;

                // With create set, the old file is never loaded, so the save below overwrites it.
                if (!create && File.Exists(Filename))
                {
                    try
                    {
                        // Check we have a valid ulog file already.
                        file = XDocument.Load(this.Filename);
                    }
                    catch 
                    {
                        // An exception indicates the file is corrupt, move the referenced file so
                        // that it doesn't interfere with the currently logging process.
                        try
                        {
                            // For "app.ulog" this gives "app._CORRUPT.ulog". If the move fails,
                            // for example because that name already exists, file stays null and
                            // the corrupt file is overwritten by the save below.
                            String corruptFile = Path.ChangeExtension(this.Filename, "_CORRUPT.ulog");
                            File.Move(this.Filename, corruptFile);
                        }
                        catch
                        {
                            // Ignore any errors generated in this as well.
                        }
                    }
                }

                ICollection<UniversalLogFileBufferedMessage> bufferedMessages;
                // Take a snapshot and clear the buffer under its lock, so other threads can keep
                // adding messages while this flush writes.
                lock (_bufferedMessages)
                {
                    bufferedMessages =
                        new List<UniversalLogFileBufferedMessage>(_bufferedMessages);
                    _bufferedMessages.Clear();
                }
                file = UniversalLogFile.TransformToXDocument(bufferedMessages, file);
                bool fileSerialised = false;
                try
                {
                    // The whole document is rewritten on every flush, so each write costs more as
                    // the file grows toward the size limit.
                    using (FileStream stream = new FileStream(Filename, FileMode.Create,
                        FileAccess.Write, FileShare.None))
                    {
                        file.Save(stream);
                    }
                    fileSerialised = true;

                    // Check the file size.
                    FileInfo finfo = new FileInfo(Filename);
                    // The limit is 2 * 1024 * 1024 = 2097152 bytes. "app.ulog" moves to
                    // "app.0.ulog", then "app.1.ulog", and the next flush starts a new file. The
                    // count restarts at 0 for each new instance.
                    if (finfo.Length >= FILE_SIZE_LIMIT)
                    {
                        String dir = Path.GetDirectoryName(Filename);
                        String filename = Path.GetFileName(Filename);
                        filename = Path.ChangeExtension(filename, 
                            String.Format("{0}.{1}", _rollingCount++, EXTENSION));
                        String futureFile = Path.Combine(dir, filename);
                        finfo.MoveTo(futureFile);
                    }   
                }

                catch (Exception e)
                {
                    // The error is kept as a buffered message, so it reaches the file at the next
                    // successful flush. If only the rollover move failed, the messages are already
                    // on disk and only this note is added.
                    lock (_bufferedMessages)
                    {
                        _bufferedMessages.Add(new UniversalLogFileBufferedMessage(LogLevel.Info,
                            "ThreadedUniversalLogFile Flush Issue", "Exception during flush serialisation", 
                            e.Message, DateTime.UtcNow));
                    }
                }
                finally
                {
                    // When the save did not complete, the snapshot goes back into the buffer for
                    // the next flush. It is placed after any messages that arrived in the
                    // meantime, so older entries follow newer ones.
                    if (!fileSerialised)
                    {
                        lock (_bufferedMessages)
                        {
                            _bufferedMessages.Add(new UniversalLogFileBufferedMessage(LogLevel.Info,
                                "ThreadedUniversalLogFile Flush Issue", "The file was not serialised", 
                                String.Empty, DateTime.UtcNow));
                            _bufferedMessages.AddRange(bufferedMessages);
                        }
                    }
                }
                #endregion // Open or Create File
            }
        }

        #endregion // Private Function Impl
    }

} // LORVIVIO.Base.Logging.Universal namespace
