/*
 * Holds one GPS fix in public fields that readers fill and callers copy. fillData copies every
 * field from another packet, and reset uses it with a fresh packet to return every field to zero.
 */
namespace bambino.common.gps
{
    /// <summary>
    /// One GPS fix: position in millionths of a degree, speed in tenths, time in milliseconds
    /// since midnight.
    /// </summary>
    public class GPSPacket
    {
        public int m_altitude;
        public int m_HDOP;
        public int m_heading;
        public int m_lat;
        public int m_lon;
        public int m_posAccuracy;
        public int m_time;
        public int m_velocity;
        public int m_numberOfSatellites;
        public int m_status;
        public sbyte m_source;
        public long m_creationTime;

        public void fillData(GPSPacket other)
        {
            m_altitude = other.m_altitude;
            m_HDOP = other.m_HDOP;
            m_heading = other.m_heading;
            m_lat = other.m_lat;
            m_lon = other.m_lon;
            m_posAccuracy = other.m_posAccuracy;
            m_time = other.m_time;
            m_velocity = other.m_velocity;
            m_numberOfSatellites = other.m_numberOfSatellites;
            m_status = other.m_status;
            m_source = other.m_source;
            m_creationTime = other.m_creationTime;
        }

        public void reset()
        {
            // A new GPSPacket has every field at zero, so copying from it clears this packet
            // without a second list of fields to keep in step.
            fillData(new GPSPacket());
        }
    }
}
