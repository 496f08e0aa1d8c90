using System.Collections.Generic;

namespace bambino.common.tile
{
    /// <summary>
    /// Super tile id to its cell in the list of stored super tiles.
    /// </summary>
    public class SuperTileMap
    {
        private readonly Dictionary<int, StoredSuperTileData> m_cells = new Dictionary<int, StoredSuperTileData>();

        public void clear()
        {
            m_cells.Clear();
        }

        public void put(int superTileId, StoredSuperTileData cell)
        {
            m_cells[superTileId] = cell;
        }

        public StoredSuperTileData get(int superTileId)
        {
            StoredSuperTileData cell;
            m_cells.TryGetValue(superTileId, out cell);
            return cell;
        }
    }
}
