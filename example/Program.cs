using System;
using System.Text;
using bambino.common.app;
using CSPlatform;
using CSPlatform.impl;

namespace Example
{
    /// <summary>
    /// Adds each argument as a record to a file store, then prints every record in the store.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            new App();
            IStoreManager manager = new FileStoreManager(FileStoreManager.DEFAULT_FILE_LOCATION);
            IStore store = manager.openRecordStore("example", true);
            foreach (string arg in args)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(arg);
                store.addRecord((sbyte[])(Array)bytes, 0, bytes.Length);
            }
            for (int id = 1; id <= store.getNumRecords(); id++)
            {
                Console.WriteLine(id + ": " + Encoding.UTF8.GetString((byte[])(Array)store.getRecord(id)));
            }
            store.closeRecordStore();
        }
    }
}
