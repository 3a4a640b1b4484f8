using System;
using System.IO;
using System.Linq;
using IxneVia.Client.BL.Framework.Leveldb;
using Xunit;

namespace IxneVia.Tests.BL.Framework
{
    public class LevelDBStorageTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "ixnevia-leveldb-" + Guid.NewGuid().ToString("N"));

        private LevelDBStorage open(int schema = 1)
        {
            var storage = new LevelDBStorage(new LevelDBStorage.Options { databaseName = "test.db", folder = m_Folder, schemaVersion = schema });
            Assert.True(storage.InitializationCheck());
            return storage;
        }

        [Fact]
        public void KeysWrittenDirectlyAndThroughABatchSurviveReopening()
        {
            LevelDBStorage storage = open();
            Assert.False(storage.Exists() && storage.Get("a") != null);
            Assert.True(storage.Put("a", "1"));
            using (LevelDBBatchWriter batch = storage.CreateBatchWriter(true))
            {
                batch.Put("b", "2");
                Assert.True(batch.Put("c", new[] { 3 }));
                batch.Delete("a");
            }

            LevelDBStorage reopened = open();
            Assert.True(reopened.Exists());
            Assert.Null(reopened.Get("a"));
            Assert.Equal("2", reopened.Get("b"));
            Assert.Equal("[3]", reopened.Get("c"));
            Assert.Equal(new[] { "b", "c" }, reopened.GetKeysEnumerator().OrderBy(k => k).ToArray());
        }

        [Fact]
        public void ABatchThatDoesNotWriteOnDisposeLeavesTheStoreAlone()
        {
            LevelDBStorage storage = open();
            using (LevelDBBatchWriter batch = storage.CreateBatchWriter(false))
            {
                batch.Put("k", "v");
            }
            Assert.Null(storage.Get("k"));
        }

        [Fact]
        public void ADatabaseOfAnotherSchemaVersionStartsEmpty()
        {
            open(1).Put("k", "v");
            Assert.Equal("v", open(1).Get("k"));
            Assert.Null(open(2).Get("k"));
        }

        [Fact]
        public void AValueThatCannotBeSerializedIsRefusedWithoutThrowing()
        {
            var loop = new SelfReference();
            loop.Self = loop;
            using (var batch = new LevelDBBatchWriter())
            {
                Assert.False(batch.Put("k", loop));
            }
        }

        private class SelfReference
        {
            public SelfReference Self { get; set; }
        }

        public void Dispose()
        {
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }
    }
}
