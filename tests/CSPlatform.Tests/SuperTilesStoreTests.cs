/*
 * Tests WinSuperTilesStoreManager, which stores each super tile as a .tn file named by its id
 * under maps/. It also writes an index of stored tiles as a doubly linked list with a total size
 * and count. Tiles are found either by super tile id or by a regular TileID. The index is written
 * from its tail and read back as a tail, a head and a map keyed by id.
 */
using System.IO;
using System.IO.IsolatedStorage;
using bambino.common.tile;
using CSPlatform.impl;
using Xunit;
using static CSPlatform.Tests.FileStoreTests;

namespace CSPlatform.Tests
{
    public class SuperTilesStoreTests
    {
        private const string APP_DIR = "SuperTilesTests/";
        private const string MAPS_DIR = APP_DIR + "maps/";
        private readonly WinSuperTilesStoreManager m_manager = new WinSuperTilesStoreManager();

        public SuperTilesStoreTests()
        {
            // Empties maps/ one folder level deep, so tiles and other files from earlier tests or
            // runs are gone before initPath.
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storage.DirectoryExists(MAPS_DIR))
                {
                    foreach (string folder in storage.GetDirectoryNames(MAPS_DIR + "*"))
                    {
                        foreach (string file in storage.GetFileNames(MAPS_DIR + folder + "/*"))
                        {
                            storage.DeleteFile(MAPS_DIR + folder + "/" + file);
                        }
                        storage.DeleteDirectory(MAPS_DIR + folder);
                    }
                    foreach (string file in storage.GetFileNames(MAPS_DIR + "*"))
                    {
                        storage.DeleteFile(MAPS_DIR + file);
                    }
                }
            }
            m_manager.initPath(APP_DIR);
        }

        private SuperTile Write(int id, params int[] data)
        {
            SuperTile tile = new SuperTile { m_superTileId = id, m_data = Bytes(data) };
            Assert.True(m_manager.writeSuperTile(tile));
            return tile;
        }

        /// <summary>
        /// Links the cells in order with sizes 100, 200 and 300, so List(5, 6, 7) totals 600.
        /// </summary>
        private static StoredSuperTileData[] List(params int[] ids)
        {
            StoredSuperTileData[] cells = new StoredSuperTileData[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                cells[i] = new StoredSuperTileData { m_superTileId = ids[i], m_superTileSize = 100 * (i + 1) };
                if (i > 0)
                {
                    cells[i].m_prev = cells[i - 1];
                    cells[i - 1].m_next = cells[i];
                }
            }
            return cells;
        }

        [Fact]
        public void SuperTilesAreReadBackByIdAndByRegularTile()
        {
            // The super tile id is derived from a regular tile; (11, 15, 5) below maps to the same
            // id, while (12, 15, 5) has nothing stored.
            int id = StoredSuperTileData.getSuperTileHashCodeFromRegualrTile(new TileID(8, 12, 5));
            Write(id, 1, -2, 3);
            Write(77, 4, 5);

            Assert.Equal(Bytes(1, -2, 3), m_manager.readSuperTile(id).m_data);
            SuperTile other = m_manager.readSuperTile(77);
            Assert.Equal(77, other.m_superTileId);
            Assert.Equal(Bytes(4, 5), other.m_data);
            SuperTile byTile = m_manager.readSuperTile(new TileID(11, 15, 5));
            Assert.Equal(id, byTile.m_superTileId);
            Assert.Equal(Bytes(1, -2, 3), byTile.m_data);
            Assert.Null(m_manager.readSuperTile(new TileID(12, 15, 5)));
        }

        [Fact]
        public void IndexReadsBackTheListWrittenFromItsTail()
        {
            StoredSuperTileData[] cells = List(5, 6, 7);
            // Only the tail is passed, so the writer must follow the m_prev links; 600 and 3 are
            // the total size and the count.
            Assert.True(m_manager.writeSuperTilesStorageData(cells[2], 600, 3));

            SuperTileMap map = new SuperTileMap();
            StoredSuperTileData[] tailAndHead = new StoredSuperTileData[2];
            // The read returns the stored total and fills slot 0 with the tail and slot 1 with the
            // head.
            Assert.Equal(600, m_manager.readSuperTilesStorageData(map, tailAndHead));
            StoredSuperTileData tail = tailAndHead[0], head = tailAndHead[1];
            Assert.Equal(7, tail.m_superTileId);
            Assert.Equal(5, head.m_superTileId);
            // The rebuilt links and the map share the same objects, and each cell gets its own
            // size back.
            Assert.Same(map.get(6), head.m_next);
            Assert.Same(tail, head.m_next.m_next);
            Assert.Same(head, tail.m_prev.m_prev);
            Assert.Null(tail.m_next);
            Assert.Equal(200, map.get(6).m_superTileSize);
            Assert.Equal(300, map.get(7).m_superTileSize);
        }

        [Fact]
        public void MissingAndTruncatedTilesReadAsNull()
        {
            Write(9, 1, 2, 3, 4);
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream file = storage.OpenFile(MAPS_DIR + "9.tn", FileMode.Open))
            {
                // Cutting the file to 10 bytes leaves a tile that reads as null, as does id 10,
                // which was never written.
                file.SetLength(10);
            }
            Assert.Null(m_manager.readSuperTile(9));
            Assert.Null(m_manager.readSuperTile(10));
        }

        [Fact]
        public void DeleteAllStorageLeavesNoTileAndNoIndex()
        {
            StoredSuperTileData[] cells = List(1, 2, 3);
            foreach (StoredSuperTileData cell in cells)
            {
                Write(cell.m_superTileId, cell.m_superTileId);
            }
            m_manager.writeSuperTilesStorageData(cells[2], 600, 3);
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A leftover subfolder checks that deletion also clears folders the manager did
                // not write.
                storage.CreateDirectory(MAPS_DIR + "old");
                storage.CreateFile(MAPS_DIR + "old/left.tn").Close();
            }

            Assert.True(m_manager.deleteAllStorage(cells[0], cells[2], 600, 3));
            Assert.Null(m_manager.readSuperTile(1));
            // -1 shows that the index is gone.
            Assert.Equal(-1, m_manager.readSuperTilesStorageData(new SuperTileMap(), new StoredSuperTileData[2]));
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Both the files and the folders under maps/ must be gone.
                Assert.Empty(storage.GetFileNames(MAPS_DIR + "*"));
                Assert.Empty(storage.GetDirectoryNames(MAPS_DIR + "*"));
            }
        }
    }
}
