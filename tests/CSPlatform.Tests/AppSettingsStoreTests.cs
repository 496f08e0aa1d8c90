/*
 * Checks the store manager backed by application settings through the IStore contract: record ids
 * start at 1, add and set return 0 on success, and a missing id gives -1 or null. The tests take
 * OpenNew and Bytes from FileStoreTests, and one test edits the settings entry directly as the
 * store's dictionary of id to record.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using bambino.common.app;
using CSPlatform.impl;
using Xunit;
using static CSPlatform.Tests.FileStoreTests;

namespace CSPlatform.Tests
{
    public class AppSettingsStoreTests
    {
        private readonly AppSettingsStoreManager m_manager = new AppSettingsStoreManager();

        [Fact]
        public void RecordsAreAddedReplacedAndRead()
        {
            IStore store = OpenNew(m_manager, "settingsRecords");
            Assert.Equal(0, store.addRecord(Bytes(1, 2, 3), 0, 3));
            // Offset 1 and length 2 take only 4 and -4, which become record 2.
            Assert.Equal(0, store.addRecord(Bytes(0, 4, -4), 1, 2));
            // Record 1 is replaced by the three bytes 9, 9, 8 from offset 1, so its size stays 3.
            Assert.Equal(0, store.setRecord(1, Bytes(9, 9, 9, 8), 1, 3));
            Assert.Equal(Bytes(9, 9, 8), store.getRecord(1));
            Assert.Equal(Bytes(4, -4), store.getRecord(2));
            Assert.Equal(3, store.getRecordSize(1));
            Assert.Equal(2, store.getRecordSize(2));
            Assert.Equal(2, store.getNumRecords());
            Assert.Equal(0, store.closeRecordStore());
        }

        [Fact]
        public void SetRecordOnAMissingIdAddsNothing()
        {
            IStore store = OpenNew(m_manager, "settingsSet");
            store.addRecord(Bytes(1), 0, 1);
            Assert.Equal(-1, store.setRecord(2, Bytes(2), 0, 1));
            Assert.Equal(1, store.getNumRecords());
            Assert.Null(store.getRecord(2));
        }

        [Fact]
        public void AddRecordKeepsGapsAndStoresTheArrayForLengthZero()
        {
            IStore store = OpenNew(m_manager, "settingsAdd");
            store.addRecord(Bytes(1), 0, 1);
            store.addRecord(Bytes(2), 0, 1);
            store.addRecord(Bytes(3), 0, 1);
            ((Dictionary<int, sbyte[]>)IsolatedStorageSettings.ApplicationSettings["settingsAdd"]).Remove(2);
            sbyte[] data = Bytes(4, 4);
            // With record 2 removed from the settings dictionary, ids 1 and 3 remain. The next id
            // is still 4, so ids follow the highest id rather than the count. With length zero the
            // given array itself is stored.
            Assert.Equal(0, store.addRecord(data, 1, 0));
            Assert.Same(data, store.getRecord(4));
            Assert.Null(store.getRecord(2));
            Assert.Equal(3, store.getNumRecords());
        }

        [Fact]
        public void DeletedStoreIsGone()
        {
            OpenNew(m_manager, "settingsDelete");
            Assert.Contains("settingsDelete", m_manager.listRecordStores());
            Assert.Equal(0, m_manager.isStoreExist("settingsDelete"));
            Assert.Equal(0, m_manager.deleteRecordStore("settingsDelete"));
            Assert.Equal(-1, m_manager.isStoreExist("settingsDelete"));
            // After the store is deleted, opening it without create gives null rather than an
            // empty store.
            Assert.Null(m_manager.openRecordStore("settingsDelete", false));
        }
    }
}
