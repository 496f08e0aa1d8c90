namespace bambino.common.app
{
    /// <summary>
    /// Opens, checks, lists and deletes record stores by name.
    /// </summary>
    public interface IStoreManager
    {
        int isStoreExist(string storeName);
        IStore openRecordStore(string storeName, bool createIfNecessary);
        int deleteRecordStore(string storeName);
        string[] listRecordStores();
    }
}
