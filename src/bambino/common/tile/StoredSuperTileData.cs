using CSPlatform;

namespace bambino.common.tile
{
    /// <summary>
    /// One cell of the list of stored super tiles.
    /// </summary>
    public class StoredSuperTileData
    {
        public int m_superTileId;
        public int m_superTileSize;
        public StoredSuperTileData m_next;
        public StoredSuperTileData m_prev;

        public void writeStoredDataBytes(DataOutputStream dos)
        {
            dos.writeInt(m_superTileId);
            dos.writeInt(m_superTileSize);
        }

        public void readStoredDataBytes(DataInputStream dis)
        {
            m_superTileId = dis.readInt();
            m_superTileSize = dis.readInt();
        }

        /// <summary>
        /// A super tile covers a 4 x 4 block of regular tiles of one zoom.
        /// </summary>
        public static int getSuperTileHashCodeFromRegualrTile(TileID tileId)
        {
            return (tileId.m_zoom << 26) | ((tileId.m_x / 4) << 13) | (tileId.m_y / 4);
        }
    }
}
