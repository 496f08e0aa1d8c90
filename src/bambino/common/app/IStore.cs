namespace bambino.common.app
{
    /// <summary>
    /// A store of numbered records, with ids from 1.
    /// </summary>
    public interface IStore
    {
        int setRecord(int recordIndex, sbyte[] data, int offset, int length);
        int closeRecordStore();
        int addRecord(sbyte[] data, int offset, int length);
        sbyte[] getRecord(int recordIndex);
        int getNumRecords();
        int getRecordSize(int index);
        int forceCloseRecordStore();
    }
}
