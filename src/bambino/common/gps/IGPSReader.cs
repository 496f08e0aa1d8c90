namespace bambino.common.gps
{
    /// <summary>
    /// A source of GPS fixes that callers poll.
    /// </summary>
    public interface IGPSReader
    {
        void start(int threadPriority);
        void stop();
        void suspend(bool suspend);
        int getStatus();
        int getGPSData(GPSPacket packet);
        int getType();
        void destroy();
    }
}
