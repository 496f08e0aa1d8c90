/*
 * Identifies a regular map tile by column, row and zoom level, all held in public mutable fields.
 */
namespace bambino.common.tile
{
    /// <summary>
    /// A regular map tile.
    /// </summary>
    public class TileID
    {
        public int m_x;
        public int m_y;
        public int m_zoom;

        public TileID(int x, int y, int zoom)
        {
            m_x = x;
            m_y = y;
            m_zoom = zoom;
        }
    }
}
