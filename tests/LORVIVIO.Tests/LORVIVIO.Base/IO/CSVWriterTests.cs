/*
 * Checks that CSVWriter writes a header of property names even for an empty list, through both
 * CreateCsv and CreateCsvAsync. It also checks that a value containing a comma is quoted, and that
 * with IgnoreNullProperties a null value still leaves an empty field. Each test writes to a fresh
 * temp file and deletes it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.IO;
using Xunit;

namespace LORVIVIO.Tests.Base.IO
{
    /// <summary>
    /// Writing a list of objects to a CSV file.
    /// </summary>
    public class CSVWriterTests
    {
        /// <summary>
        /// The expected header reads Name then Note, the same order as these declarations.
        /// </summary>
        public class Row
        {
            public String Name { get; set; }
            public String Note { get; set; }
        }

        [Fact]
        public void EmptyListGivesHeaderAndValuesWithCommasStayInTheirColumn()
        {
            String path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                CSVWriter writer = new CSVWriter(new CSVWriterParameters(path, true));

                Assert.True(writer.CreateCsv(new List<Row>()));
                Assert.Equal(new[] { "Name,Note" }, File.ReadAllLines(path));
                // The file is deleted before the async call, so the header read next can only have
                // come from CreateCsvAsync.
                File.Delete(path);
                Assert.True(writer.CreateCsvAsync(new List<Row>()).Result);
                Assert.Equal(new[] { "Name,Note" }, File.ReadAllLines(path));

                Assert.True(writer.CreateCsv(new List<Row> { new Row { Name = "a", Note = "x, y" } }));
                // The comma inside "x, y" is quoted, so the line still splits into two fields
                // rather than three.
                Assert.Equal(new[] { "Name,Note", "a,\"x, y\"" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void IgnoredNullPropertiesKeepEveryRowInTheHeaderColumns()
        {
            String path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                CSVWriter writer = new CSVWriter(new CSVWriterParameters(path, true) { IgnoreNullProperties = true });

                // The second row's Name is null. It still yields an empty first field, ",y", so
                // Note stays under its header.
                Assert.True(writer.CreateCsv(new List<Row> { new Row { Name = "a", Note = "x" }, new Row { Note = "y" } }));
                Assert.Equal(new[] { "Name,Note", "a,x", ",y" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
