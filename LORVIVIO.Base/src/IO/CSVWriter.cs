using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Reflection;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// Dumps a List of objects to a csv file.
    /// </summary>
    public sealed class CSVWriter
    {
        /// <summary>
        /// Types whose module reports this scope name are written with ToString() as a single
        /// column; every other type is written one column per public property.
        /// </summary>
        private const string BuiltinTypeModuleScopeName = "CommonLanguageRuntimeLibrary";
        private readonly CSVWriterParameters _params;

        #region Constructor

        /// <summary>
        /// Constructor for the CSVWriting class.
        /// </summary>
        /// <param name="parameters"></param>
        public CSVWriter(CSVWriterParameters parameters)
        {
            this._params = parameters;
        }
        #endregion

        #region CreateCsv methods

        /// <summary>
        /// Generate CSV Data Stream
        /// </summary>
        /// 
        /// <param name="log">Log object.</param>
        public bool CreateCsv<T>(IEnumerable<T> items, ILog log = null)
          where T : class
        {
            // The method either returns true or throws, so false is never returned.
            bool success = false;

            string path;
            if (GetResultFilePath(out path))
            {
                if (null != log)
                {
                    // Count() enumerates the sequence a second time before GenerateCsvStream
                    // enumerates it again, so a one-shot sequence gives an empty file.
                    log.Message("Dumping All {0} Items for csv to: {1}.", items.Count(), path);
                }

                // The whole CSV is built in memory before the output file is opened, so a failure
                // while building leaves any existing file untouched.
                Stream writeStream = this.GenerateCsvStream(items);
                SaveStreamToFile(writeStream, path);
                success = true;
            }
            else
            {
                if (null != log)
                {
                    log.ToolException(
                     new DirectoryNotFoundException(string.Format("Failed to create CSV to path {0}", path)),
                     string.Format("Output path not valid. Please include the file extension to {0}", this._params.OutputPath));
                }

                // A path without an extension is rejected with DirectoryNotFoundException even
                // when its directory exists.
                throw new DirectoryNotFoundException(string.Format("Failed to create CSV to path {0}", path));
            }
            return success;
        }

        /// <summary>
        /// Generate CSV Data Stream in an asynchronous manner.
        /// </summary>
        /// 
        /// <param name="log">Log object.</param>
        public async Task<bool> CreateCsvAsync<T>(IEnumerable<T> items, ILog log = null)
           where T : class
        {
            bool success = false;

            string path;
            if (!GetResultFilePath(out path))
            {
                log?.ToolException(
                 new DirectoryNotFoundException(string.Format("Failed to create CSV to path {0}", path)),
                 string.Format("Output path not valid. Please include the file extension to {0}", path));
                throw new DirectoryNotFoundException(string.Format("Failed to create CSV to path {0}", path));
            }

            ConcurrentQueue<string> lineQueue = new ConcurrentQueue<string>();
            // Every item is copied into the queue up front, so the worker tasks never touch the
            // caller's sequence while they run.
            ConcurrentQueue<T> itemQueue = new ConcurrentQueue<T>(items);
            T example = items.FirstOrDefault();
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;

            // itemCount is used only for the progress text and for sizing each task's share.
            int itemCount = items.Count();
            int writeWait = this._params.WriteWaitAsync;
            // This single consumer owns the MemoryStream and the StreamWriter and is the only task
            // that writes lines, so lines appear in dequeue order, not input order. The token is
            // read only inside the loop, so a writer that has not started by the time the items
            // are done still runs and writes the file.
            var writeStream = Task.Run(async () =>
            {
                using (Stream stream = new MemoryStream())
                {
                    using (StreamWriter streamWriter = new StreamWriter(stream))
                    {
                        if (this._params.IncludeHeader)
                        {
                            // An empty sequence gives a header-only file; the header reads its
                            // property values from the first item only.
                            OutputCsvHeader(streamWriter, items.FirstOrDefault());
                        }

                        int numberProccessed = 0;
                        while (true)
                        {
                            // The loop exits only after cancellation and an empty queue, so lines
                            // enqueued before Cancel are still drained on a later pass.
                            if (token.IsCancellationRequested && lineQueue.IsEmpty)
                            {
                                streamWriter.Flush();
                                stream.Position = 0;

                                log?.Message("Dumping RPF report for [{0}] items to: {1}.", itemCount, path);
                                // SaveStreamToFile resets the position itself; the reset above is
                                // repeated for the same reason.
                                SaveStreamToFile(streamWriter.BaseStream, path);
                                // success is captured by the closure and is set only here, inside
                                // the writer task.
                                success = true;
                                return;
                            }
                            else
                            {
                                string lineDataCtx;
                                while (lineQueue.TryDequeue(out lineDataCtx))
                                {
                                    log?.MessageCtx(lineDataCtx, string.Format("Writing line to .csv Complete: [{0}/{1}]", numberProccessed, itemCount).PadRight(50));
                                    streamWriter.WriteLine(lineDataCtx);
                                    numberProccessed++;
                                }

                                // This delay sets the polling interval; a WriteWaitAsync of 0
                                // makes the loop spin without pausing.
                                await Task.Delay(writeWait);
                            }
                        }
                    }
                }
            });

            int taskWait = this._params.TaskWaitAsync;
            // TasksAllocatedAsync must be at least 1, or the division below throws
            // DivideByZeroException.
            Task[] tasks = new Task[this._params.TasksAllocatedAsync];

            // The +1 makes the shares cover every item, e.g. 25 items over 10 tasks gives 3 each,
            // 30 slots for 25 items.
            int itemsPerTask = (itemCount / tasks.Length) + 1;
            object thisLock = new object(), setupThreadLock = new object();

            for (int i = 0; i < tasks.Length; i++)
            {
                tasks[i] = Task.Run(async () =>
                {
                    // Configuration
                    int j = 0;
                    int localPerTask = 0;
                    T item = default(T);
                    // The values copied here are captured variables that never change after the
                    // loop, so the lock does not alter what each task reads.
                    lock (setupThreadLock)
                    {
                        localPerTask = itemsPerTask;
                        int localTaskWait = taskWait;
                    }

                    while (j < localPerTask)
                    {
                        if (itemQueue.TryDequeue(out item))
                        {
                            // The lock serializes GetCsvLine and the enqueue across tasks, so
                            // lines are formatted one at a time.
                            lock (thisLock)
                            {
                                lineQueue.Enqueue(this.GetCsvLine(item, example));
                                j++;
                            }
                        }
                        else if (itemQueue.IsEmpty)
                        {
                            return;
                        }
                        // This delay runs after every attempt, including successful ones, so
                        // TaskWaitAsync adds per-item latency.
                        await Task.Delay(taskWait);
                    }
                });
            }

            // Wait until task is complete
            await Task.WhenAll(tasks);

            // Cancel the write stream
            tokenSource.Cancel();

            // Awaiting the writer waits for it to finish and rethrows its exceptions.
            await writeStream;
            return success;
        }

        private bool GetResultFilePath(out string resultPath)
        {
            // GetFullPath resolves a relative OutputPath against the process current directory and
            // throws on null or malformed input.
            resultPath = Path.GetFullPath(this._params.OutputPath);
            // Only the presence of an extension is checked; "out.csv" passes and "out" fails.
            if (!Path.HasExtension(resultPath))
            {
                return false;
            }

            // Creates the Directory
            int index = resultPath.LastIndexOf(Path.DirectorySeparatorChar);
            // After GetFullPath the full path contains a separator, so index is non-negative;
            // CreateDirectory does nothing if the folder already exists.
            string directoryString = resultPath.Substring(0, index);
            Directory.CreateDirectory(directoryString);
            return true;
        }

        private void SaveStreamToFile(Stream stream, string filename)
        {
            // FileMode.Create truncates an existing file, so shorter output never keeps trailing
            // bytes from an older file.
            using (Stream file = new FileStream(filename, FileMode.Create))
            {
                // The position is reset here because callers hand over a stream that was just
                // written to and is positioned at its end.
                stream.Position = 0; // Ensure stream starts at zero to avoid copying leading blank lines
                stream.CopyTo(file);
            }
        }

        /// <summary>
        /// Generates a stream holding the CSV data of the items.
        /// </summary>
        private Stream GenerateCsvStream<T>(IEnumerable<T> items, ILog log = null)
            where T : class
        {
            Stream memoryStream = new MemoryStream();
            // The writer is not disposed, because disposing it would close the MemoryStream the
            // caller still reads.
            StreamWriter streamWriter = new StreamWriter(memoryStream);

            T example = items.FirstOrDefault();
            if (this._params.IncludeHeader)
            {
                OutputCsvHeader(streamWriter, example);
            }

            // Create the data lines in bulk.
            int numberProccessed = 0;
            int itemCount = items.Count();
            foreach (T item in items)
            {
                OutputCsvLine(streamWriter, item, example);

                if (log != null)
                {
                    log.MessageCtx(item.ToString(), string.Format("Writing line to .csv Complete: [{0}/{1}]", ++numberProccessed, itemCount).PadRight(50));
                }
            }

            // Flush pushes the buffered text into the MemoryStream; without it the copied file
            // would be empty or cut short.
            streamWriter.Flush();
            memoryStream.Position = 0;

            return memoryStream;
        }

        /// <summary>
        /// Output the User Defined Header for the Excel Spreadsheet
        /// </summary>
        private void OutputCsvHeader<T>(StreamWriter writer, T example)
            where T : class
        {
            Type type = typeof(T);
            StringBuilder builder = new StringBuilder();

            // Check if the builtin type
            if (type.Module.ScopeName == BuiltinTypeModuleScopeName)
            {
                builder.Append(type.ToString());
            }
            else
            {
                // We are being given a user defined type. Interrogate!
                PropertyInfo[] properties = type.GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    // With IgnoreNullProperties the header columns depend on which properties of
                    // the first item are null.
                    if (this._params.IgnoreNullProperties && example != null) 
                    {
                        object value = property.GetValue(example, null);
                        if (value == null)
                            continue;
                    }

                    if (builder.Length > 0) builder.Append(",");

                    // The array is used only through its length and first element, so one display
                    // name is taken per property.
                    object[] displayNames = property.GetCustomAttributes(typeof(FieldDisplayNameAttribute), false) as FieldDisplayNameAttribute[];
                    if (displayNames.Length > 0)
                    {
                        builder.Append(((FieldDisplayNameAttribute[])displayNames)[0].DisplayName);
                    }
                    else
                    {
                        builder.Append(property.Name);
                    }
                }
            }

            writer.WriteLine(builder.ToString());
        }

        /// <summary>
        /// Simple utility to Truncate a TimeSpan by removeing any Milliseconds.
        /// </summary>
        /// <param name="ts">The timespan to truncate.</param>
        /// <returns>New, truncated TimeSpan.</returns>
        private TimeSpan TruncateTimeSpan(TimeSpan ts)
        {
            // Milliseconds is non-negative only for non-negative spans, so a negative span with a
            // fractional second is returned unchanged.
            if (ts.Milliseconds > 0)
            {
                // For example 1.02:03:04.567 becomes 1.02:03:04.
                return new TimeSpan(ts.Days, ts.Hours, ts.Minutes, ts.Seconds, 0);
            }
            else
            {
                return ts;
            }
        }

        /// <summary>
        /// Output the items data moved to the Excel Checks Template file.
        /// </summary>
        /// <param name="writer">StreamWriter to write to.</param>
        /// <param name="item">Item to operate on.</param>
        private void OutputCsvLine<T>(StreamWriter writer, T item, T example)
            where T : class
        {
            string line = GetCsvLine(item, example);
            writer.WriteLine(line);
        }

        /// <summary>
        /// Retrieve formatted string of the item to be written to the CSV.
        /// </summary>
        /// <param name="item">Item to operate on.</param>
        /// <param name="example">First item; with nulls ignored, its non-null properties give the columns.</param>
        private string GetCsvLine<T>(T item, T example)
            where T : class
        {
            Type type = typeof(T);
            StringBuilder builder = new StringBuilder();

            // Check if the builtin type
            if (type.Module.ScopeName == BuiltinTypeModuleScopeName)
            {
                // For built-in types the line is the item's own string form.
                builder.Append(item.ToString());
            }
            else
            {
                // We are being given a user defined type. Interrogate!
                PropertyInfo[] properties = type.GetProperties();
                // Values holding a comma, quote or newline are quoted so the columns stay in place.
                foreach (PropertyInfo property in properties)
                {
                    // The header leaves out the columns that are null on the first item, and so
                    // does every line.
                    if (this._params.IgnoreNullProperties && example != null && property.GetValue(example, null) == null)
                        continue;

                    object value = property.GetValue(item, null);
                    if (value != null)
                    {
                        if (value is TimeSpan)
                            builder.Append(TruncateTimeSpan((TimeSpan)value));
                        else
                            builder.Append(EscapeCsvValue(value.ToString()));
                    }

                    // A null value adds nothing but still writes its comma so the columns stay
                    // aligned with the header.
                    builder.Append(",");
                }

                // Every kept column is followed by a comma, so the last one is removed to match the
                // header.
                if (builder.Length > 0)
                    builder.Length--;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Quotes a value that holds a comma, quote or line break.
        /// </summary>
        private static string EscapeCsvValue(string value)
        {
            if (value == null || value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        #endregion
    }

    /// <summary>
    /// Parameters for CSV Creation.
    /// </summary>
    public sealed class CSVWriterParameters
    {
        #region Private Constant Default Values
        /// <summary>
        /// These defaults apply to CreateCsvAsync only; the synchronous path does not read them.
        /// </summary>
        private const int DefaultTasksAllocatedAsync = 10;
        private const int DefaultTaskWaitAsync = 0;
        private const int DefaultWriteWaitAsync = 10;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for the CSV Creation Parameters.
        /// </summary>
        /// <param name="outputPath">Defines the save path for the csv output.</param>
        /// <param name="includeHeader">Defines if a header should be included in the outputted file.</param>
        public CSVWriterParameters(
            string outputPath, 
            bool includeHeader)
        {
            this.OutputPath = outputPath;
            this.IncludeHeader = includeHeader;

            this.TasksAllocatedAsync = DefaultTasksAllocatedAsync;
            this.TaskWaitAsync = DefaultTaskWaitAsync;
            this.WriteWaitAsync = DefaultWriteWaitAsync;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Defines the save path for the csv output.
        /// </summary>
        public string OutputPath { get; private set; }

        /// <summary>
        /// Defines if a header should be included in the outputted file.
        /// </summary>
        public bool IncludeHeader { get; private set; }

        /// <summary>
        /// Defines the number of Tasks Allocated in CreateCsvAsync.
        /// </summary>
        public int TasksAllocatedAsync { get; set; }

        /// <summary>
        /// Defines the Lock time of the the Delay in CreateCsvAsync for running tasks.
        /// </summary>
        public int TaskWaitAsync { get; set; }

        /// <summary>
        /// Defines the Lock time of the the Delay in CreateCsvAsync while writing to the file.
        /// </summary>
        public int WriteWaitAsync { get; set; }
        
        /// <summary>
        /// Defines if null properties should be written to the CSV.
        /// </summary>
        public bool IgnoreNullProperties { get; set; }

        #endregion
    }
} // LORVIVIO.Base.IO
