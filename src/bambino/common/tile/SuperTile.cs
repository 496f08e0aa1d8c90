/*
 * Saves or loads one super tile as its id, a byte count, then that many bytes, so
 * readSuperTileBytes must read the fields in the same order as writeSuperTileBytes writes them.
 */
using CSPlatform;

namespace bambino.common.tile
{
    /// <summary>
    /// The bytes of the regular tiles in one super tile.
    /// </summary>
    public class SuperTile
    {
        public int m_superTileId;
        public sbyte[] m_data;

        public void writeSuperTileBytes(DataOutputStream dos)
        {
            dos.writeInt(m_superTileId);
            dos.writeInt(m_data.Length);
            dos.write(m_data, 0, m_data.Length);
        }

        public void readSuperTileBytes(DataInputStream dis)
        {
            m_superTileId = dis.readInt();
            // The count read here sizes the array, so readFully takes just the bytes written after
            // it.
            m_data = new sbyte[dis.readInt()];
            dis.readFully(m_data);
        }
    }
}
