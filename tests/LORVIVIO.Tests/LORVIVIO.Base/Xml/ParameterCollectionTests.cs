/*
 * Saves a ParameterCollection holding one named ParameterDictionary to a memory stream and loads
 * it back. It checks that the dictionary is found by its name and keeps its parameter.
 */
using System;
using System.IO;
using LORVIVIO.Base.Xml;
using Xunit;

namespace LORVIVIO.Tests.Base.Xml
{
    /// <summary>
    /// Saving parameter dictionary collections and loading them back.
    /// </summary>
    public class ParameterCollectionTests
    {
        [Fact]
        public void SavedCollectionLoadsBackWithItsDictionaryNames()
        {
            ParameterDictionary dict = new ParameterDictionary();
            dict.Name = "Engine";
            dict.SetParameter("Sync Progress Threshold", 100);
            ParameterCollection collection = new ParameterCollection();
            collection.Add(dict);

            using (MemoryStream stream = new MemoryStream())
            {
                collection.Save(stream);
                // The stream is rewound so Load reads from the start of what Save wrote.
                stream.Position = 0;
                ParameterCollection loaded = ParameterCollection.Load(stream);

                ParameterDictionary reloaded = loaded.GetDictionary("Engine");
                Assert.NotNull(reloaded);
                // The 0 is the fallback for a missing parameter, so getting 100 shows the value
                // came from the saved data.
                Assert.Equal(100, reloaded.GetParameter("Sync Progress Threshold", 0));
            }
        }
    }
}
