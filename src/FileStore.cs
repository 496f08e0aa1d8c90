/*
 * Implements a record store as two isolated-storage files: a data file holding record bytes back
 * to back, and a meta file holding the record count, the next free offset and one 64-bit index
 * entry per record. Records are numbered from 1, and each index entry packs the record's offset in
 * its high 32 bits and its length in its low 32 bits, with 0 marking a record that has no data.
 * Only one stream to the data file is open at a time, either a reader or a writer, and
 * switchStreamAndSave swaps them as reads and writes alternate. m_openCounter counts opens: record
 * reads and writes need it to be positive, and the last closeRecordStore saves the metadata and
 * removes the store from its FileStoreManager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO;
using System.IO.IsolatedStorage;
using bambino.common.app;
using bambino.common.util;

namespace CSPlatform.impl
{
    public class FileStore : bambino.common.app.IStore
    {
        private static int MAX_ITERATION = 10;
        private static string META_SUFFIX = ".mta";
        /// <summary>
        /// Number of index slots added each time the index array grows, and the slack added after
        /// metadata is loaded.
        /// </summary>
        private static int ARRAY_SIZE = 20;
        private const int STORE_FAILED = -2;

        private System.String m_name;
        private System.String m_metaPath;
        private System.String m_resourcePath;
        private IsolatedStorageFile m_appIsolatedStorage;
        private BinaryReader m_inputStream;
        private BinaryWriter m_outputStream;
        private bool m_usingInputStream;
        //meta data
        private int m_numOfRecords;
        private int m_nextRecordOffset;

        private FileStoreManager m_FileStoreManager;
        /// <summary>
        /// Open count; zero means the store is closed, and record calls then fail or return
        /// nothing.
        /// </summary>
        protected internal int m_openCounter = 0;

        /// <summary>
        /// In-memory index entries: slot 0 is unused and slots 1 to m_numOfRecords are live, and
        /// the array is kept longer than m_numOfRecords so the next add has a slot.
        /// </summary>
        private long[] m_indexArray;

        public FileStore()
        {
        }

        /// <summary>
        /// Binds the store to name plus .mta and name plus FileStoreManager.FILE_SUFFIX under the
        /// manager's resource path, and marks it as opened once. An existing store is reopened for
        /// reading. A missing or unreadable store is created empty when createIfNecessary is true;
        /// otherwise the storage handle is released and an exception is thrown.
        /// </summary>
        public void init(String name, bool createIfNecessary, FileStoreManager fm)
        {

            m_name = name;
            m_metaPath = Path.Combine(fm.getResourcePath(), name + META_SUFFIX);
            m_resourcePath = Path.Combine(fm.getResourcePath(), name + FileStoreManager.FILE_SUFFIX);


            m_appIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
            m_FileStoreManager = fm;
            m_openCounter = 1;
            bool isStoreExist = m_appIsolatedStorage.FileExists(m_metaPath);
            bool success = true;
            if (isStoreExist)
            {
                success = loadMetaData();
                if (success)
                {
                    m_inputStream = new BinaryReader(m_appIsolatedStorage.OpenFile(m_resourcePath, FileMode.Open, FileAccess.Read));
                    m_usingInputStream = true;
                }
                else
                {
                    //Clear data and construct a new store.
                    m_openCounter = 0;
                    // deleteRecordStore refuses while the counter is positive, hence the reset; it
                    // also disposes the storage handle, which is fetched again before the files
                    // are recreated.
                    deleteRecordStore();
                    m_appIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
                    m_openCounter = 1;
                }
            }
            if (!isStoreExist || !success)
            {
                if (createIfNecessary)
                {
                    if (!m_appIsolatedStorage.DirectoryExists(fm.getResourcePath()))
                    {
                        m_appIsolatedStorage.CreateDirectory(fm.getResourcePath());
                    }
                    // Both files are created empty and closed at once, because saveMetaData and
                    // the writer below reopen them with FileMode.Open.
                    IsolatedStorageFileStream fileIn = m_appIsolatedStorage.CreateFile(m_metaPath);
                    fileIn.Close();
                    fileIn = m_appIsolatedStorage.CreateFile(m_resourcePath);
                    fileIn.Close();
                    //set meta data
                    m_numOfRecords = 0;
                    // A fresh index has ARRAY_SIZE slots, with slot 0 as the unused zero entry;
                    // saving then writes count 0, offset 0 and that one slot.
                    m_indexArray = new long[ARRAY_SIZE];
                    m_indexArray[0] = 0;
                    m_nextRecordOffset = 0;
                    saveMetaData();
                    // A new store starts with the writer open at offset 0, so m_usingInputStream
                    // stays false.
                    m_outputStream = new BinaryWriter(m_appIsolatedStorage.OpenFile(m_resourcePath, FileMode.Open, FileAccess.Write));
                }
                else
                {
                    m_appIsolatedStorage.Dispose();
                    throw new Exception("Store doesnt exist");
                }
            }
        }

        /// <summary>
        /// Replaces record recordIndex, which may be at most m_numOfRecords. Returns 0 on success,
        /// and STORE_FAILED when the store is closed, the index is too large or a write throws.
        /// </summary>
        public int setRecord(int recordIndex, sbyte[] data, int offset, int length)
        {
            int returnValue = 0;
            if (m_openCounter > 0)
            {
                try
                {
                    if (recordIndex > m_numOfRecords)
                    {
                        returnValue = STORE_FAILED;
                        Logger.error("FileStore.setRecord(): Wrong usage of set");
                    }
                    else if (m_indexArray[recordIndex] != 0)
                    {
                        //Record size was changed. 
                        //resize the entire file.

                        int i = 0;
                        // Slot 0 of the buffer is unused so that buffer indices match record
                        // numbers. For example, with 3 records and recordIndex 2, records 1 to 3
                        // are read, the files are rebuilt, and then record 1, the new data and
                        // record 3 are added back in that order.
                        sbyte[][] recordsBuffer = new sbyte[m_numOfRecords + 1][];

                        for (i = 1; i <= m_numOfRecords; i++)
                        {
                            recordsBuffer[i] = getRecord(i);
                        }
                        // The store stays open and registered in the manager while its files are
                        // rebuilt, and the open count is kept.
                        int openCounter = m_openCounter;
                        m_openCounter = 0;
                        deleteRecordStore();
                        init(m_name, true, m_FileStoreManager);
                        m_openCounter = openCounter;
                        for (i = 1; i < recordIndex; i++)
                        {
                            // Records that read back as null are re-added with length 0, which
                            // stores index entry 0 again.
                            addRecord(recordsBuffer[i], 0, recordsBuffer[i] == null ? 0 : recordsBuffer[i].Length);
                        }
                        addRecord(data, offset, length);
                        for (i = recordIndex + 1; i <= recordsBuffer.Length - 1; i++)
                        {
                            addRecord(recordsBuffer[i], 0, recordsBuffer[i] == null ? 0 : recordsBuffer[i].Length);
                        }
                    }
                    else
                    {
                        // An empty slot needs no rebuild: the data is appended at
                        // m_nextRecordOffset and the slot is pointed at it, leaving the record
                        // count unchanged.
                        long indexEntry = 0;
                        if (m_usingInputStream)
                        {
                            switchStreamAndSave();
                        }

                        byte[] dataBytes = null;
                        if (data != null)
                        {
                            dataBytes = new byte[length];
                            Buffer.BlockCopy(data, offset, dataBytes, 0, length);
                            m_outputStream.Write(dataBytes, 0, length);
                            indexEntry = m_nextRecordOffset;
                            // Worked packing: offset 100 and length 20 give (100 << 32) | 20, and
                            // getRecord and getRecordSize split it back with a shift and a cast to
                            // int.
                            indexEntry <<= 32;
                            long tmp = length;
                            indexEntry |= tmp;
                            m_nextRecordOffset += length;
                        }
                        // With null data the entry stays 0, so the record reads back as null.
                        m_indexArray[recordIndex] = indexEntry;
                    }

                }
                catch (Exception e)
                {
                    Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
                    returnValue = STORE_FAILED;
                }
            }
            else
            {
                returnValue = STORE_FAILED;
            }

            return returnValue;
        }

        /// <summary>
        /// Only the call that takes the open count from 1 to 0 releases anything; earlier calls
        /// just decrement. Calling it on a closed store returns STORE_FAILED.
        /// </summary>
        public int closeRecordStore()
        {
            int returnValue = 0;
            if (m_openCounter > 0)
            {
                if (m_openCounter > 1)
                {
                    m_openCounter--;
                }
                else
                {
                    //this is the last close
                    try
                    {
                        if (!m_usingInputStream)
                        {
                            m_outputStream.Flush();
                            m_outputStream.Close();
                            m_outputStream = null;
                        }
                        else
                        {
                            m_inputStream.Close();
                            m_inputStream = null;
                            m_usingInputStream = false;
                        }
                        // Metadata is written after the data stream is closed, so the saved offset
                        // and index match the flushed data file.
                        saveMetaData();

                        m_openCounter = 0;
                        m_numOfRecords = 0;
                        // The store leaves its manager's registry only here, on the last close and
                        // after the metadata is saved.
                        m_FileStoreManager.removeStore(m_name);
                    }
                    catch (Exception e)
                    {
                        Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
                        returnValue = STORE_FAILED;
                    }
                }
            }
            else
            {
                returnValue = STORE_FAILED;
            }

            return returnValue;
        }

        /// <summary>
        /// Appends a record after the last one and gives it number m_numOfRecords + 1. Null data
        /// adds a record whose entry is 0; otherwise length bytes are taken from data starting at
        /// offset.
        /// </summary>
        public int addRecord(sbyte[] data, int offset, int length)
        {
            int returnValue = 0;
            if (m_openCounter > 0)
            {
                try
                {
                    long indexEntry = 0;
                    if (m_usingInputStream)
                    {
                        switchStreamAndSave();
                    }

                    // Slot m_numOfRecords + 1 must exist. For example, with a 20-slot array and 19
                    // records, the array grows to 40 slots before record 20 is stored.
                    if ((m_numOfRecords + 1) >= m_indexArray.Length)
                    {
                        increaseSize();
                    }
                    if (data != null)
                    {
                        byte[] dataBytes = new byte[length];
                        Buffer.BlockCopy(data, offset, dataBytes, 0, length);
                        m_outputStream.Write(dataBytes, 0, length);
                        //Handling indexArray
                        indexEntry = m_nextRecordOffset;
                        indexEntry <<= 32;
                        long tmp = length;
                        indexEntry |= tmp;
                        m_nextRecordOffset = m_nextRecordOffset + length;
                    }

                    // The count moves only after the write has succeeded, so a write that throws
                    // leaves the count unchanged.
                    m_numOfRecords++;
                    m_indexArray[m_numOfRecords] = indexEntry;
                }
                catch (Exception e)
                {
                    Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
                    returnValue = STORE_FAILED;
                }
            }
            else
            {
                returnValue = STORE_FAILED;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns a copy of the record's bytes. Returns null when the store is closed, the index
        /// exceeds the count, the entry is 0 or the read throws.
        /// </summary>
        public sbyte[] getRecord(int recordIndex)
        {
            byte[] buf = null;
            sbyte[] dataReturn = null;
            if (m_openCounter > 0)
            {
                try
                {
                    if (recordIndex <= m_numOfRecords)
                    {
                        // Switching to the reader flushes pending writes, and the reader then
                        // stays open until the next write.
                        if (!m_usingInputStream)
                        {
                            switchStreamAndSave();
                        }
                        long indexEntry = m_indexArray[recordIndex];
                        if (indexEntry != 0)
                        {
                            int length = (int)indexEntry;
                            int offset = (int)(indexEntry >> 32);

                            // The position is set from the start of the file each time, since
                            // earlier reads can leave it anywhere.
                            m_inputStream.BaseStream.Position = 0;
                            m_inputStream.BaseStream.Position += offset;
                            buf = new byte[length];
                            m_inputStream.Read(buf, 0, length);
                            if (buf != null)
                            {
                                dataReturn = new sbyte[length];
                                Buffer.BlockCopy(buf, 0, dataReturn, 0, length);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
                }
            }
            return dataReturn;
        }

        public int getNumRecords()
        {
            return m_numOfRecords;
        }

        public int getRecordSize(int index)
        {
            int returnValue = 0;
            if (m_openCounter > 0)
            {
                try
                {
                    if (index <= m_numOfRecords)
                    {
                        // The cast keeps the low 32 bits, which hold the length; an index past the
                        // count, or a closed store, gives 0.
                        returnValue = (int)m_indexArray[index];
                    }
                }
                catch (Exception e)
                {
                    Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Requires the open count to be zero. Closes whichever data stream is open, deletes both
        /// files and disposes the storage handle, so a caller that keeps using the object must
        /// fetch a new handle, as init does.
        /// </summary>
        protected internal void deleteRecordStore()
        {
            if (m_openCounter > 0)
            {
                throw new Exception("Can not delete an open store");
            }

            if (!m_usingInputStream && m_outputStream != null)
            {
                m_outputStream.Flush();
                m_outputStream.Close();
                m_outputStream = null;
            }
            else if (m_inputStream != null)
            {
                m_inputStream.Close();
                m_outputStream = null;
                m_usingInputStream = false;
            }

            m_appIsolatedStorage.DeleteFile(m_metaPath);
            m_appIsolatedStorage.DeleteFile(m_resourcePath);
            m_appIsolatedStorage.Dispose();
        }

        private void saveMetaData()
        {
            // Layout: an int record count, an int next offset, then entries 0 through
            // m_numOfRecords as longs; loadMetaData reads them in the same order.
            BinaryWriter fOut = new BinaryWriter(m_appIsolatedStorage.OpenFile(m_metaPath, FileMode.Open, FileAccess.Write));
            fOut.Write(m_numOfRecords);
            fOut.Write(m_nextRecordOffset);
            for (int i = 0; i <= m_numOfRecords; i++)
            {
                fOut.Write(m_indexArray[i]);
            }
            fOut.Flush();
            fOut.Close();
        }

        private bool loadMetaData()
        {
            bool retVal = true;
            System.IO.BinaryReader fIn = null;
            try
            {
                fIn = new System.IO.BinaryReader(m_appIsolatedStorage.OpenFile(m_metaPath, FileMode.Open, FileAccess.Read));
                m_numOfRecords = fIn.ReadInt32();
                m_nextRecordOffset = fIn.ReadInt32();

                // ARRAY_SIZE extra slots leave room for additions; for example, 5 records give a
                // 25-slot array with slots 0 to 5 filled.
                m_indexArray = new long[m_numOfRecords + ARRAY_SIZE];
                for (int i = 0; i <= m_numOfRecords; i++)
                {
                    m_indexArray[i] = fIn.ReadInt64();
                }

                fIn.Close();
            }
            catch (Exception)
            {
                Logger.error("FileStore.loadMetaData: failed to load " + m_name + " data");
                if (fIn != null)
                {
                    fIn.Close();
                }

                // Any read failure, including a truncated file, returns false, and init then
                // rebuilds the store.
                retVal = false;
            }
            return retVal;
        }

        private void switchStreamAndSave()
        {
            if (m_usingInputStream)
            {
                m_inputStream.Close();
                // The writer goes on after the records already written.
                m_outputStream = new BinaryWriter(m_appIsolatedStorage.OpenFile(m_resourcePath, FileMode.Open, FileAccess.Write));
                // The writer is placed at m_nextRecordOffset, after all existing record bytes, and
                // the metadata is saved on every switch to writing.
                m_outputStream.Seek(m_nextRecordOffset, SeekOrigin.Begin);
                m_usingInputStream = false;
                saveMetaData();
            }
            else
            {
                // The writer is flushed before the file is reopened for reading, so the reader
                // sees everything just written.
                m_outputStream.Flush();
                m_outputStream.Close();
                m_outputStream = null;
                m_inputStream = new BinaryReader(m_appIsolatedStorage.OpenFile(m_resourcePath, FileMode.Open, FileAccess.Read));
                m_usingInputStream = true;
            }
        }

        private void increaseSize()
        {
            int arraySize = m_indexArray.Length;
            long[] tmpArray = m_indexArray;
            // Grows the array by ARRAY_SIZE slots and copies all existing entries across.
            m_indexArray = new long[arraySize + ARRAY_SIZE];
            tmpArray.CopyTo(m_indexArray, 0);
        }

        public int forceCloseRecordStore()
        {
            // Setting the count to 1 makes closeRecordStore take its last-close path however many
            // opens are outstanding.
            m_openCounter = 1;
            return this.closeRecordStore();
        }
    }

}
