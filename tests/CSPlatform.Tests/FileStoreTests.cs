/*
 * Tests the record store that FileStoreManager keeps in isolated storage. Records added through an
 * IStore are numbered from 1, survive a close and reopen, can be rewritten, and disappear when the
 * store is deleted. Each test deletes its store by name before opening it, so no records carry
 * over from earlier tests or runs. The last test shows that every open of one name returns the
 * same object, and that object keeps working until it has been closed once per open.
 */
using System;
using System.IO.IsolatedStorage;
using bambino.common.app;
using CSPlatform.impl;
using Xunit;

// The tests share the UI thread, standard input and the application settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CSPlatform.Tests
{
    public class FileStoreTests
    {
        private const string PATH = "FileStoreTests";
        /// <summary>
        /// Every store in these tests lives under the FileStoreTests directory, and the
        /// broken-metadata test uses that to find the .mta file.
        /// </summary>
        private readonly FileStoreManager m_manager = new FileStoreManager(PATH);

        /// <summary>
        /// The store API takes sbyte arrays, so each int is cast and tests can write negative bytes
        /// such as -5 directly.
        /// </summary>
        internal static sbyte[] Bytes(params int[] values)
        {
            return Array.ConvertAll(values, v => (sbyte)v);
        }

        private IStore OpenNew(string name)
        {
            return OpenNew(m_manager, name);
        }

        /// <summary>
        /// Deleting before opening with create set gives an empty store, even if an earlier run
        /// left one behind.
        /// </summary>
        internal static IStore OpenNew(IStoreManager manager, string name)
        {
            manager.deleteRecordStore(name);
            return manager.openRecordStore(name, true);
        }

        [Fact]
        public void RecordsAreKeptAcrossCloseAndReopen()
        {
            IStore store = OpenNew("kept");
            Assert.Equal(0, store.addRecord(Bytes(1, 2, 3), 0, 3));
            // Offset 1 and count 4 copy the bytes 8, 7, 6, -5 and skip the leading 9; a return of
            // 0 means success.
            Assert.Equal(0, store.addRecord(Bytes(9, 8, 7, 6, -5), 1, 4));
            Assert.Equal(Bytes(1, 2, 3), store.getRecord(1));
            Assert.Equal(Bytes(8, 7, 6, -5), store.getRecord(2));
            Assert.Equal(3, store.getRecordSize(1));
            Assert.Equal(4, store.getRecordSize(2));
            Assert.Equal(2, store.getNumRecords());
            Assert.Equal(0, store.closeRecordStore());

            store = m_manager.openRecordStore("kept", false);
            // Ids continue from the stored count, so the first add after reopening becomes record
            // 3.
            Assert.Equal(0, store.addRecord(Bytes(42), 0, 1));
            Assert.Equal(Bytes(1, 2, 3), store.getRecord(1));
            Assert.Equal(Bytes(8, 7, 6, -5), store.getRecord(2));
            Assert.Equal(Bytes(42), store.getRecord(3));
            Assert.Equal(3, store.getNumRecords());
            Assert.Equal(0, store.closeRecordStore());
        }

        [Fact]
        public void SetRecordRebuildsAFilledRecordAndFailsPastTheCount()
        {
            IStore store = OpenNew("set");
            store.addRecord(Bytes(1, 1, 1), 0, 3);
            store.addRecord(Bytes(2, 2), 0, 2);
            store.addRecord(Bytes(3), 0, 1);
            // A null, zero-length record is accepted and reads back as null below.
            store.addRecord(null, 0, 0);
            // Record 2 grows from 2 to 4 bytes while its neighbours keep their contents.
            Assert.Equal(0, store.setRecord(2, Bytes(0, 5, 5, 5, 5), 1, 4));
            Assert.Equal(Bytes(1, 1, 1), store.getRecord(1));
            Assert.Equal(Bytes(5, 5, 5, 5), store.getRecord(2));
            Assert.Equal(Bytes(3), store.getRecord(3));
            Assert.Null(store.getRecord(4));
            Assert.Equal(4, store.getNumRecords());
            // Only 4 records exist, so id 5 is refused with -2.
            Assert.Equal(-2, store.setRecord(5, Bytes(6), 0, 1));
            Assert.Equal(0, store.closeRecordStore());
        }

        [Fact]
        public void StoreExistsFromCreationUntilDeletion()
        {
            m_manager.deleteRecordStore("exist");
            // isStoreExist gives -1 for an absent store and 0 for a present one, and opening an
            // absent store without create gives null.
            Assert.Equal(-1, m_manager.isStoreExist("exist"));
            Assert.Null(m_manager.openRecordStore("exist", false));
            m_manager.openRecordStore("exist", true).closeRecordStore();
            Assert.Equal(0, m_manager.isStoreExist("exist"));
            Assert.Equal(0, m_manager.deleteRecordStore("exist"));
            Assert.Equal(-1, m_manager.isStoreExist("exist"));
        }

        [Fact]
        public void UnreadableMetadataGivesAFreshEmptyStore()
        {
            IStore store = OpenNew("broken");
            store.addRecord(Bytes(1), 0, 1);
            store.closeRecordStore();
            // Overwriting the metadata file with a single byte makes it unreadable.
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream meta = storage.CreateFile(PATH + "/broken.mta"))
            {
                meta.WriteByte(1);
            }

            // Opening with create set gets past the bad metadata by starting empty instead of
            // failing.
            store = m_manager.openRecordStore("broken", true);
            Assert.NotNull(store);
            Assert.Equal(0, store.getNumRecords());
            Assert.Equal(0, store.closeRecordStore());
        }

        [Fact]
        public void OpensShareTheStoreAcrossARebuildAndEachNeedsAClose()
        {
            IStore first = OpenNew("shared");
            IStore second = m_manager.openRecordStore("shared", false);
            Assert.Same(first, second);
            first.addRecord(Bytes(7, 7), 0, 2);
            Assert.Equal(0, first.setRecord(1, Bytes(8), 0, 1));
            // Three opens now share one instance, and the rewrite by setRecord did not replace it.
            Assert.Same(first, m_manager.openRecordStore("shared", false));
            Assert.Equal(0, first.closeRecordStore());
            // Two closes still leave the third open, so the store keeps answering through second.
            Assert.Equal(0, first.closeRecordStore());
            Assert.Equal(Bytes(8), second.getRecord(1));
            Assert.Equal(0, second.closeRecordStore());
            // After the third close the store no longer returns records.
            Assert.Null(second.getRecord(1));
        }
    }
}
