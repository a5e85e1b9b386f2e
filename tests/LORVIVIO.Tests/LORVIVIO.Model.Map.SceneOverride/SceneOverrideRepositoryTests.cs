/*
 * Tests the XML scene override repositories, one writable and one read-only, both rooted at a
 * per-test temporary folder. Create builds them by reflection from their class names, because
 * their constructors are not public. Data written through one instance is read back through a
 * fresh instance over the same folder, so it must have reached disk. Further tests cover a batch
 * update that passes -1 distances, saving and loading under a culture that uses a decimal comma,
 * and a read-only repository that refuses writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LORVIVIO.Model.Map.SceneOverride;
using Xunit;

namespace LORVIVIO.Tests.ModelMapSceneOverride
{
    public class SceneOverrideRepositoryTests : IDisposable
    {
        /// <summary>
        /// The folder is only named here, never created by the test, so Dispose deletes it only if
        /// a repository has made it.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "sceneoverride-" + Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(m_Dir))
                Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// The repositories are internal (a factory hands them out), so they are made by name.
        /// </summary>
        private ISceneOverrideRepository Create(string className)
        {
            // Passing true makes GetType throw if the class name is wrong, so a misspelled name
            // fails the test at once rather than producing a null.
            Type type = typeof(ISceneOverrideRepository).Assembly.GetType("LORVIVIO.Model.Map.SceneOverride." + className, true);
            // The NonPublic binding flag lets Activator find the non-public constructor that takes
            // the folder path as its only argument.
            return (ISceneOverrideRepository)Activator.CreateInstance(type,
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { m_Dir }, null);
        }

        /// <summary>
        /// All records share the hash 0xABCD, the model name, the position (1.5, -2.0, 30.25), user
        /// 1 and the timestamp; only the content id, guid and the two distances vary. Lookups build
        /// the matching key as EntityKey(content, guid, 0xABCD).
        /// </summary>
        private static LODOverrideRecord Lod(int contentId, uint guid, float distance, float childDistance)
        {
            return new LODOverrideRecord(contentId, 0xABCDu, guid, "prop_bench", 1.5f, -2.0f, 30.25f, 1, distance, childDistance, 131000000000000000L);
        }

        [Fact]
        public void OverridesWrittenAreReadBackByTheReadOnlyRepository()
        {
            ISceneOverrideRepository writer = Create("XmlSceneOverrideRepository");
            // Id 0 is passed and the repository assigns the key; on an empty folder the first
            // content key is 1, as the reader later confirms.
            int contentId = writer.CreateProcessedContent(new ProcessedContentRecord(0, "cs1_01"));
            int userId = writer.CreateUser(new UserRecord(0, "jsmith"));
            writer.CreateOrUpdateLODOverride(Lod(contentId, 7u, 120.0f, 40.0f));
            writer.CreateOrUpdateEntityDelete(new EntityDeleteRecord(contentId, 0xABCDu, 8u, "prop_bin", 0f, 0f, 0f, userId, 5L));
            writer.CreateOrUpdateAttributeOverride(new AttributeOverrideRecord(contentId, 0xABCDu, 9u, "prop_lamp", 0f, 0f, 0f, userId,
                true, false, false, true, false, false, false, false, true, 2, 6L));

            ISceneOverrideRepository reader = Create("XmlSceneOverrideReadOnlyRepository");
            Assert.Equal(1, reader.FindProcessedContentKey("cs1_01"));
            // An unknown user name gives -1, not an exception.
            Assert.Equal(-1, reader.FindUserKey("nobody"));
            LODOverrideRecord lod = reader.GetLODOverride(new EntityKey(contentId, 7u, 0xABCDu));
            Assert.Equal(120.0f, lod.Distance);
            Assert.Equal(30.25f, lod.PosZ);
            Assert.Equal(131000000000000000L, lod.UtcFileTimeSubmitted);
            Assert.Equal("prop_bin", reader.GetEntityDelete(new EntityKey(contentId, 8u, 0xABCDu)).ModelName);
            AttributeOverrideRecord attributes = reader.GetAttributeOverridesForProcessedContent(contentId).Single();
            Assert.True(attributes.DontCastShadows && attributes.OnlyRenderInReflections && attributes.StreamingPriorityLow);
            Assert.Equal(2, attributes.Priority);
            // A content id with no overrides gives an empty collection, not null.
            Assert.Empty(reader.GetLODOverridesForProcessedContent(contentId + 1));
        }

        [Fact]
        public void BatchUpdateKeepsDistancesGivenAsMinusOne()
        {
            ISceneOverrideRepository repository = Create("XmlSceneOverrideRepository");
            repository.CreateOrUpdateLODOverride(Lod(1, 7u, 120.0f, 40.0f));
            // In the batch call, a distance of -1 keeps the stored value, so 120 survives while
            // the child distance changes from 40 to 55.
            repository.CreateOrUpdateLODOverrides(new[] { Lod(1, 7u, -1.0f, 55.0f) });

            LODOverrideRecord lod = repository.GetLODOverride(new EntityKey(1, 7u, 0xABCDu));
            Assert.Equal(120.0f, lod.Distance);
            Assert.Equal(55.0f, lod.ChildDistance);
        }

        [Fact]
        public void OverridesSavedOnACommaDecimalMachineReloadUnchanged()
        {
            CultureInfo original = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 120.5 as "120,5", so values written or parsed with the current culture
            // would not reload unchanged.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ISceneOverrideRepository writer = Create("XmlSceneOverrideRepository");
                writer.CreateOrUpdateLODOverride(Lod(1, 7u, 120.5f, 40.25f));
                writer.CreateOrUpdateEntityDelete(new EntityDeleteRecord(1, 0xABCDu, 8u, "prop_bin", 2.5f, 0f, 0f, 1, 5L));

                // A second writable instance over the same folder reloads the file; PosX 1.5 comes
                // from the Lod helper.
                LODOverrideRecord lod = Create("XmlSceneOverrideRepository").GetLODOverride(new EntityKey(1, 7u, 0xABCDu));
                Assert.Equal(120.5f, lod.Distance);
                Assert.Equal(1.5f, lod.PosX);
                ISceneOverrideRepository reader = Create("XmlSceneOverrideReadOnlyRepository");
                Assert.Equal(40.25f, reader.GetLODOverride(new EntityKey(1, 7u, 0xABCDu)).ChildDistance);
                Assert.Equal(2.5f, reader.GetEntityDelete(new EntityKey(1, 8u, 0xABCDu)).PosX);
            }
            finally
            {
                // The thread's culture is restored in finally so that later tests on this thread
                // are unaffected even if an assert fails.
                Thread.CurrentThread.CurrentCulture = original;
            }
        }

        [Fact]
        public void ReadOnlyRepositoryRefusesWrites()
        {
            ISceneOverrideRepository reader = Create("XmlSceneOverrideReadOnlyRepository");
            // A write through the read-only repository throws InvalidOperationException rather
            // than being ignored.
            Assert.Throws<InvalidOperationException>(() => reader.CreateOrUpdateLODOverride(Lod(1, 7u, 1f, 1f)));
        }
    }
}
