using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Model.Report
{
    /// <summary>
    /// Base for reports written as comma separated files; Filename is the output path the
    /// subclasses write to.
    /// </summary>
    public abstract class CSVReport : Report, IReportFileProvider
    {
        #region Properties
        public string Filter
        {
            get { return "CSV (Comma delimited)|*.csv"; }
        }

        public string SupportedExtension
        {
            get { return ".csv"; }
        }

        public string Filename
        {
            get;
            set;
        }
        #endregion

        #region Constructor(s)
        public CSVReport()
            : base()
        {
        }

        public CSVReport(String name, String desc)
            : base(name, desc)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Method that returns a stream containing items of type T.
        /// </summary>
        /// <typeparam name="T">The type to extract from the IEnumerable object.</typeparam>
        protected Stream GenerateCSVStream<T>(IEnumerable<T> items, bool includeHeader = true) where T : class
        {
            // The writer is deliberately not disposed, since that would close the memory stream
            // handed back to the caller, who owns and must dispose it.
            Stream stream = new System.IO.MemoryStream();
            StreamWriter sw = new System.IO.StreamWriter(stream);
            if (includeHeader)
            {
                OutputCsvHeader<T>(sw);
            }

            foreach (T item in items)
            {
                OutputCsvLine<T>(sw, item);
            }

            // Flush before rewinding; otherwise buffered text is missing when the caller reads
            // from position zero.
            sw.Flush();
            stream.Position = 0;

            return stream;
        }

        /// <summary>
        /// Method that writes out the header line for the specified type as a comma separated list.
        /// This takes into account the friendlyname attribute and uses its value if it is set.
        /// If the friendly name attribute is not set the actual member name is used instead.
        /// </summary>
        /// <typeparam name="T">The type to write the header out for.</typeparam>
        /// <param name="writer">The output stream to write the header string to.</param>
        private void OutputCsvHeader<T>(StreamWriter writer) where T : class
        {
            Type type = typeof(T);
            StringBuilder builder = new StringBuilder();
            // Header and line writers both walk GetProperties, so the columns only line up because
            // both use the same reflection order.
            foreach (System.Reflection.PropertyInfo property in type.GetProperties())
            {
                if (builder.Length > 0)
                {
                    builder.Append(",");
                }

                // Only the first FriendlyNameAttribute is used if more than one is present.
                FriendlyNameAttribute[] attributes = property.GetCustomAttributes(typeof(FriendlyNameAttribute), false) as FriendlyNameAttribute[];
                if (attributes.Length > 0)
                {
                    builder.Append(attributes[0].FriendlyName);
                }
                else
                {
                    builder.Append(property.Name);
                }
            }

            writer.WriteLine(builder.ToString());
        }

        /// <summary>
        /// Method that writes out a string representation of each property in the given type.  If the property
        /// is not set then nothing is written for it.
        /// </summary>
        /// <typeparam name="T">The type that contains the properties to write out.</typeparam>
        /// <param name="writer">The output stream to write the string to.</param>
        /// <param name="item">The instance to extract the property values from.</param>
        private void OutputCsvLine<T>(StreamWriter writer, T item)
             where T : class
        {
            Type type = typeof(T);
            StringBuilder builder = new StringBuilder();
            foreach (System.Reflection.PropertyInfo property in type.GetProperties())
            {
                // A null value leaves an empty field but still gets its trailing comma, keeping
                // later columns in place.
                object value = property.GetValue(item, null);
                if (null != value)
                {
                    if (value is TimeSpan)
                    {
                        // There is a truncation issue with the TimeSpan classes ToString method which causes
                        // it to miss out the last millisecond for certain values, it ends up displaying a 
                        // value of 99 for those situations where milliseconds equal 0.
                        builder.Append(TruncateTimeSpan((TimeSpan)value));
                    }
                    else
                    {
                        string text = value.ToString();
                        if (text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
                        {
                            text = "\"" + text.Replace("\"", "\"\"") + "\"";
                        }
                        builder.Append(text);
                    }
                }
                // Every field, including the last, is followed by a comma, so each line ends with
                // a trailing comma.
                builder.Append(",");
            }

            // Due to the above truncation issue a TimeSpan value could end with a '.'
            // and therefore not parse in excel to a timespan.
            writer.WriteLine(builder.ToString().TrimEnd(new char[] { '.' }));
        }

        /// <summary>
        /// Drops the millisecond part entirely when it is non-zero; for example, 1:02:03.450
        /// becomes 1:02:03. Values with zero milliseconds are returned unchanged.
        /// </summary>
        protected TimeSpan TruncateTimeSpan(TimeSpan ts)
        {
            if (ts.Milliseconds > 0)
                return new TimeSpan(ts.Days, ts.Hours, ts.Minutes, ts.Seconds, 0);

            return ts;
        }

        /// <summary>
        /// Method used to write the provided stream out to disk.
        /// </summary>
        /// <param name="stream">The stream to write out to disk.</param>
        /// <param name="filename">The file path to write the stream out to.</param>
        protected void SaveStreamToFile(Stream stream, String filename)
        {
            // FileMode.Create overwrites an existing file. The source is rewound first, so a
            // stream that was already read is still copied in full.
            using (Stream fileStream = new System.IO.FileStream(filename, FileMode.Create))
            {
                stream.Position = 0;
                stream.CopyTo(fileStream);
            }
        }
        #endregion
    } // CSVReport
} // LORVIVIO.Model.Report
