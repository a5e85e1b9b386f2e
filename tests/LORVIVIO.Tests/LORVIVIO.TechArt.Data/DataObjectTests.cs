/*
 * Tests the TechArt data objects on disk and in memory. Most tests either build an object and
 * write it with Save in the metadata format, or write a file by hand; they then read the XML
 * directly or load it back with a static Create and compare values. The other tests use no files
 * and check locking through ToReadOnly and Lock, PropertyChanged raised by Reset, and how
 * ContentEquals differs from the 128-bit hash. The constructor makes a fresh folder and Dispose
 * deletes it recursively, so no test sees another's files. One test switches the thread culture
 * and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Data.Exceptions;
using LORVIVIO.TechArt.Data.Extensions;
using LORVIVIO.TechArt.Data.Generic;
using LORVIVIO.TechArt.Exceptions;
using Xunit;

namespace LORVIVIO.Tests.TechArtData
{
    /// <summary>
    /// Data objects saved as metadata and loaded back, locked, and compared by their 128-bit hash.
    /// </summary>
    public class DataObjectTests : IDisposable
    {
        /// <summary>
        /// Folder unique to this test class instance; xUnit builds a new instance for every test,
        /// so each test gets its own empty folder.
        /// </summary>
        private readonly String _directory;

        public DataObjectTests()
        {
            // The GUID in "N" format is 32 hex digits with no dashes, so the folder name is short
            // and free of separators.
            _directory = Path.Combine(Path.GetTempPath(), "techart-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            // The true argument deletes the folder with every file the test wrote in it.
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void NumberListSavesAsLinesAndLoadsBack()
        {
            String path = Path.Combine(_directory, "numbers.meta");
            Int32ListData data = new Int32ListData(new[] { 3, -7, 12 });
            data.Save(path, FileFormat.Metadata);

            // Reads the saved XML directly: the list goes into a Value element under the root, and
            // its content attribute records which list kind was written.
            XElement list = XDocument.Load(path).Root.Element("Value");
            Assert.Equal("int_array", (String)list.Attribute("content"));

            // Create on the concrete type reads the same path and format back; the list must come
            // back in the same order, with the negative value intact.
            Int32ListData loaded = Int32ListData.Create(path, FileFormat.Metadata);
            Assert.Equal(new[] { 3, -7, 12 }, loaded.Value);
        }

        [Fact]
        public void DefaultValueIsLeftOutUnlessAskedFor()
        {
            String path = Path.Combine(_directory, "zero.meta");
            // Zero is the default for Int32Data, so a plain Save leaves out the Value element
            // altogether.
            new Int32Data(0).Save(path, FileFormat.Metadata);
            Assert.Null(XDocument.Load(path).Root.Element("Value"));

            // With serializeDefaultValues the same object writes a Value element whose value
            // attribute holds the text "0".
            new Int32Data(0).Save(path, FileFormat.Metadata, serializeDefaultValues: true);
            Assert.Equal("0", (String)XDocument.Load(path).Root.Element("Value").Attribute("value"));
        }

        [Fact]
        public void DictionaryOfMixedDataLoadsEachValueAsItsOwnType()
        {
            String path = Path.Combine(_directory, "dictionary.meta");
            StringKeyDataValueDictionaryData data = new StringKeyDataValueDictionaryData();
            data.Value["count"] = new Int32Data(42);
            data.Value["name"] = new StringData { Value = "hero" };
            data.Value["offset"] = new Vector3Data { Value = new Vector3(1.5f, -2f, 0.25f) };
            // The 16 floats fill the matrix row by row, as the checks below show: index 1 (value
            // 2) becomes M12 and index 15 (value 16) becomes M44.
            data.Value["transform"] = new MatrixData { Value = new Matrix(new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }) };
            data.Save(path, FileFormat.Metadata);

            // Loading goes through the dictionary type alone; each entry has to come back as the
            // data class it was saved as, not only as its value.
            StringKeyDataValueDictionaryData loaded = StringKeyDataValueDictionaryData.Create(path, FileFormat.Metadata);

            Assert.Equal(42, Assert.IsType<Int32Data>(loaded.Value["count"]).Value);
            Assert.Equal("hero", Assert.IsType<StringData>(loaded.Value["name"]).Value);
            Assert.Equal(new Vector3(1.5f, -2f, 0.25f), Assert.IsType<Vector3Data>(loaded.Value["offset"]).Value);
            Matrix transform = Assert.IsType<MatrixData>(loaded.Value["transform"]).Value;
            Assert.Equal(2f, transform.M12);
            Assert.Equal(16f, transform.M44);
            // ContentEquals compares the whole loaded dictionary with the original, so all four
            // entries have to round-trip.
            Assert.True(loaded.ContentEquals(data));
        }

        [Fact]
        public void DictionaryWithANullValueSavesTheOtherValues()
        {
            String path = Path.Combine(_directory, "partial.meta");
            StringKeyDataValueDictionaryData data = new StringKeyDataValueDictionaryData();
            data.Value["count"] = new Int32Data(42);
            // An entry with a null value is stored under its key but holds no data object.
            data.Value["unset"] = null;
            data.Save(path, FileFormat.Metadata);

            StringKeyDataValueDictionaryData loaded = StringKeyDataValueDictionaryData.Create(path, FileFormat.Metadata);

            Assert.Equal(42, Assert.IsType<Int32Data>(loaded.Value["count"]).Value);
            // The null entry is not written, so the loaded dictionary does not have that key,
            // while the other entries still load.
            Assert.False(loaded.Value.ContainsKey("unset"));
        }

        [Fact]
        public void FloatsLoadBackUnderACultureWithADecimalComma()
        {
            String singlePath = Path.Combine(_directory, "single.meta");
            String listPath = Path.Combine(_directory, "singles.meta");
            String matrixPath = Path.Combine(_directory, "matrix.meta");
            new SingleData(1.5f).Save(singlePath, FileFormat.Metadata);
            // As the check below shows, this builds a list of two items that are each 0.25.
            new SingleListData(2, 0.25f).Save(listPath, FileFormat.Metadata);
            // The check below reads back only M11, which this constructor sets to 0.5.
            new MatrixData(0.5f).Save(matrixPath, FileFormat.Metadata);

            // The thread culture is kept here so the finally block can restore it; without that,
            // later tests on this thread would parse numbers with a decimal comma.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // In de-DE the dot groups thousands, so text "1.5" parsed with this culture would
            // become 15; the equal values below show that loading does not use the current
            // culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5f, SingleData.Create(singlePath, FileFormat.Metadata).Value);
                Assert.Equal(new[] { 0.25f, 0.25f }, SingleListData.Create(listPath, FileFormat.Metadata).Value);
                Assert.Equal(0.5f, MatrixData.Create(matrixPath, FileFormat.Metadata).Value.M11);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UnknownTypeInFileIsRefused()
        {
            String path = Path.Combine(_directory, "unknown.meta");
            // A metadata file is written by hand; its root element name does not match any known
            // data type.
            File.WriteAllText(path, "<Some__Unknown__Data><Value value=\"1\"/></Some__Unknown__Data>");

            // Create on the base Data class takes the type from the root element name; an unknown
            // name throws, and the exception carries that name.
            TypeDiscriminatorInvalidException ex = Assert.Throws<TypeDiscriminatorInvalidException>(() => Data.Create(path, FileFormat.Metadata));
            Assert.Equal("Some__Unknown__Data", ex.TypeDiscriminator);
        }

        [Fact]
        public void ReadOnlyViewLocksTheObjectAndItsList()
        {
            Int32ListData data = new Int32ListData(new[] { 1, 2 });
            // ToReadOnly also locks the original object, so the original and its list both refuse
            // changes afterwards.
            ReadOnlyInt32ListData view = data.ToReadOnly();

            // Changing the list in place throws, not only assigning a new Value.
            Assert.Throws<ObjectLockedException>(() => data.Value.Add(3));
            Assert.Throws<ObjectLockedException>(() => data.Value = null);
            Assert.Equal(2, view.Count);

            // The object that ToEditable returns accepts changes even though the object it came
            // from is locked.
            Int32ListData editable = view.ToEditable();
            editable.Value.Add(3);
            Assert.Equal(3, editable.Count);
        }

        /// <summary>
        /// Data objects holding two items, each with the count of items its interface Value shows.
        /// </summary>
        public static IEnumerable<object[]> TwoItemsAndTheirInterfaceCount()
        {
            // Each row pairs an object holding two items with a delegate that reads the item count
            // through the object's own interface, so the theory can check every list and
            // dictionary type in the same way.
            yield return new object[] { new Int32ListData(2), (Func<Data, int>)(data => ((IInt32ListData)data).Value.Count) };
            yield return new object[] { new StringListData(new[] { "a", "b" }), (Func<Data, int>)(data => ((IStringListData)data).Value.Count) };
            // The collection initializer adds the two vectors to the list that the object already
            // has.
            yield return new object[] { new Vector2ListData { Value = { new Vector2(1f, 2f), new Vector2(3f, 4f) } },
                (Func<Data, int>)(data => ((IVector2ListData)data).Value.Count) };
            yield return new object[] { new Vector3ListData(2), (Func<Data, int>)(data => ((IVector3ListData)data).Value.Count) };
            yield return new object[] { new Vector4ListData(2), (Func<Data, int>)(data => ((IVector4ListData)data).Value.Count) };
            yield return new object[] { new ByteListData(2), (Func<Data, int>)(data => ((IByteListData)data).Value.Count) };
            yield return new object[] { new ColorListData(2), (Func<Data, int>)(data => ((IColorListData)data).Value.Count) };
            yield return new object[] { new GuidListData(2), (Func<Data, int>)(data => ((IGuidListData)data).Value.Count) };
            yield return new object[] { new SingleListData(2), (Func<Data, int>)(data => ((ISingleListData)data).Value.Count) };
            yield return new object[] { new UInt16ListData(2), (Func<Data, int>)(data => ((IUInt16ListData)data).Value.Count) };
            yield return new object[] { new UInt32ListData(2), (Func<Data, int>)(data => ((IUInt32ListData)data).Value.Count) };
            yield return new object[] { new StringKeyDataValueDictionaryData { Value = { { "a", new Int32Data(1) }, { "b", new Int32Data(2) } } },
                (Func<Data, int>)(data => ((IStringKeyDataValueDictionaryData)data).Value.Count) };
            yield return new object[] { new StringKeyStringValueDictionaryData { Value = { { "a", "1" }, { "b", "2" } } },
                (Func<Data, int>)(data => ((IStringKeyStringValueDictionaryData)data).Value.Count) };
        }

        /// <summary>
        /// Runs once for each row of TwoItemsAndTheirInterfaceCount.
        /// </summary>
        [Theory]
        [MemberData(nameof(TwoItemsAndTheirInterfaceCount))]
        public void ValueChangeHandlerReadsTheNewValueThroughTheInterface(Data data, Func<Data, int> interfaceCount)
        {
            // Starts at -1 so that a 0 afterwards proves the handler ran and read the new, empty
            // value.
            int seen = -1;
            data.PropertyChanged += (sender, e) =>
            {
                // Only a change of Value is counted; the handler reads the count through the
                // interface at the moment the event is raised.
                if (e.PropertyName == "Value")
                    seen = interfaceCount(data);
            };

            // Reset gives a new, empty value.
            data.Reset();

            // A count of 0 means the interface already showed the new empty value when the event
            // was raised; a count of 2 would mean it still showed the old one.
            Assert.Equal(0, seen);
        }

        [Fact]
        public void ContentEqualsIgnoresLockButNotValues()
        {
            Int32Data locked = new Int32Data(5);
            // Lock changes state that the 128-bit hash covers, as the next check shows.
            locked.Lock();
            Int32Data unlocked = new Int32Data(5);

            // The two objects hold the same value 5 but hash differently, because only one of them
            // is locked.
            Assert.NotEqual(locked.GetHashCode128Bit(), unlocked.GetHashCode128Bit());
            // ContentEquals does not look at the lock, so the locked and the unlocked object with
            // 5 are equal.
            Assert.True(locked.ContentEquals(unlocked));
            Assert.False(new Int32Data(6).ContentEquals(unlocked));
            // The same number 5 in a UInt32Data does not equal an Int32Data: a different type is
            // enough to make them unequal.
            Assert.False(new UInt32Data { Value = 5 }.ContentEquals<Data>(unlocked));
        }
    }
}
