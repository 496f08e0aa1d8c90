/*
 * Declares storage for map super tiles, read by tile or by super tile id, together with an index
 * made of StoredSuperTileData cells. The index is written and deleted as a whole, given by its
 * tail or by head and tail, with its total size in bytes and its count of super tiles.
 */
using bambino.common.tile;

namespace bambino.common
{
    /// <summary>
    /// Keeps map super tiles and the index of the stored ones.
    /// </summary>
    public interface ISuperTileStoreManager
    {
        void initPath(string appDirPath);
        bool writeSuperTile(SuperTile superTile);
        SuperTile readSuperTile(TileID tileId);
        SuperTile readSuperTile(int SuperTileId);
        bool deleteSuperTile(StoredSuperTileData superTileData);
        bool isDeletionOfAllStorageReturnsImmediately();
        bool deleteAllStorage(StoredSuperTileData head, StoredSuperTileData tail, long storageSizeInBytes, int numSuperTiles);
        bool writeSuperTilesStorageData(StoredSuperTileData tail, long storageSizeInBytes, int numSuperTiles);
        long readSuperTilesStorageData(SuperTileMap storeHashToFill, StoredSuperTileData[] cellArrayForTailAndHead);
        bool deleteSuperTilesStorageData();
        void cancelDelete();
    }
}
