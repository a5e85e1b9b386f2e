using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Generates the text explaining an exception: its heading, the lines any formatter
    /// registered for its type adds, its stack trace and then its inner exceptions.
    /// </summary>
    public class ExceptionFormatter : IExceptionFormatter
    {
        #region Constants
        /// <summary>
        /// Number of stack frames <see cref="FormatSummary"/> lists.
        /// </summary>
        private const int SummaryFrameCount = 5;
        #endregion // Constants

        #region Static Member Data
        /// <summary>
        /// Extra formatters by exception type.
        /// </summary>
        private static readonly IDictionary<Type, Func<Exception, IEnumerable<String>>> ms_formatters =
            new Dictionary<Type, Func<Exception, IEnumerable<String>>>();
        #endregion // Static Member Data

        #region Properties
        /// <summary>
        /// Gets the exception this formatter is formatting.
        /// </summary>
        public Exception ThrownException { get; private set; }

        /// <summary>
        /// Gets the message of the exception being formatted.
        /// </summary>
        public String Message
        {
            get { return (this.ThrownException.Message); }
        }

        /// <summary>
        /// Gets the name of the application/object which caused the exception.
        /// </summary>
        public String Source
        {
            get { return (this.ThrownException.Source); }
        }

        /// <summary>
        /// Gets the stack trace for the exception being formatted.
        /// </summary>
        public StackTrace Trace
        {
            get { return (new StackTrace(this.ThrownException, true)); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Creates a formatter for an exception.
        /// </summary>
        public ExceptionFormatter(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex");
            this.ThrownException = ex;
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Registers extra lines to add for exceptions of type T (and types derived from it).
        /// </summary>
        public static void RegisterExceptionFormatter<T>(Func<Exception, IEnumerable<String>> formatter)
            where T : Exception
        {
            if (formatter == null)
                throw new ArgumentNullException("formatter");
            lock (ms_formatters)
            {
                ms_formatters[typeof(T)] = formatter;
            }
        }
        #endregion // Static Methods

        #region Methods
        /// <summary>
        /// Provides the formatted text.
        /// </summary>
        public IEnumerable<String> Format()
        {
            List<String> lines = new List<String>();
            Exception ex = this.ThrownException;
            while (ex != null)
            {
                if (ex != this.ThrownException)
                    lines.Add("Inner exception:");
                lines.Add(Heading(ex));
                lines.AddRange(ExtraLines(ex));
                if (ex.StackTrace != null)
                    lines.AddRange(ex.StackTrace.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries));
                ex = ex.InnerException;
            }
            return (lines);
        }

        /// <summary>
        /// Simple heading for an exception: its type and message.
        /// </summary>
        public String FormatHeading()
        {
            return (Heading(this.ThrownException));
        }

        /// <summary>
        /// The heading followed by the first few stack frames.
        /// </summary>
        public IEnumerable<String> FormatSummary()
        {
            List<String> lines = new List<String> { this.FormatHeading() };
            StackFrame[] frames = this.Trace.GetFrames() ?? new StackFrame[0];
            foreach (StackFrame frame in frames.Take(SummaryFrameCount))
            {
                System.Reflection.MethodBase method = frame.GetMethod();
                lines.Add(method == null ? "   at <unknown>" :
                    String.Format("   at {0}.{1}", method.DeclaringType != null ? method.DeclaringType.FullName : "<global>", method.Name));
            }
            return (lines);
        }
        #endregion // Methods

        #region Private Methods
        private static String Heading(Exception ex)
        {
            return (String.Format("{0}: {1}", ex.GetType().FullName, ex.Message));
        }

        private static IEnumerable<String> ExtraLines(Exception ex)
        {
            List<Func<Exception, IEnumerable<String>>> formatters;
            lock (ms_formatters)
            {
                formatters = ms_formatters.Where(pair => pair.Key.IsInstanceOfType(ex)).Select(pair => pair.Value).ToList();
            }
            return (formatters.SelectMany(formatter => formatter(ex) ?? Enumerable.Empty<String>()).ToList());
        }
        #endregion // Private Methods
    } // ExceptionFormatter
} // LORVIVIO.Base.Logging namespace
