/*
 * Gives WinGPSReader a track file of comma-separated fixes (time, latitude, longitude, altitude,
 * horizontal and vertical accuracy, speed, heading) and checks how each fix becomes GPSPacket
 * fields. The reader picks fixes up in the background after start, so Read polls until the
 * expected number has arrived.
 */
using System;
using System.IO;
using System.Threading;
using bambino.common.gps;
using CSPlatform.impl;
using Xunit;

namespace CSPlatform.Tests
{
    public class GPSReaderTests
    {
        private static readonly string TRACK = Path.Combine(Path.GetTempPath(), "CSPlatform.Tests.track");

        private static WinGPSReader Start(params string[] fixes)
        {
            File.WriteAllLines(TRACK, fixes);
            // The reader finds its track through this process-wide variable, so these tests cannot
            // run in parallel with each other.
            Environment.SetEnvironmentVariable("LOCATION_TRACK", TRACK);
            WinGPSReader reader = new WinGPSReader();
            reader.start(0);
            return reader;
        }

        private static GPSPacket Read(WinGPSReader reader, int packets)
        {
            GPSPacket packet = new GPSPacket();
            // getGPSData returns how many fixes have arrived so far; polling stops at the wanted
            // count or after 500 rounds of 10 ms, about 5 seconds.
            for (int i = 0; i < 500 && reader.getGPSData(packet) < packets; i++)
            {
                Thread.Sleep(10);
            }
            Assert.Equal(packets, reader.getGPSData(packet));
            return packet;
        }

        [Fact]
        public void TheLatestFixIsCopiedIntoTheCallersPacket()
        {
            WinGPSReader reader = Start(
                "2026-05-01T10:05:30+03:00,32.0853,34.7818,40.4,10,30,3.27,90.6",
                "2026-05-01T23:15:31-05:00,32.0854564,34.7819,41.6,30,50,3.27,180.4");
            GPSPacket packet = Read(reader, 2);
            // Coordinates become millionths of a degree with the fraction dropped, so 32.0854564
            // gives 32085456.
            Assert.Equal(32085456, packet.m_lat);
            Assert.Equal(34781900, packet.m_lon);
            // Altitude 41.6 rounds to 42 and heading 180.4 to 180, while speed 3.27 is multiplied
            // by ten and rounded to 33.
            Assert.Equal(42, packet.m_altitude);
            Assert.Equal(180, packet.m_heading);
            Assert.Equal(33, packet.m_velocity);
            Assert.Equal(30, packet.m_posAccuracy);
            Assert.Equal(30, packet.m_HDOP);
            // The time is the time of day as written in the fix, in milliseconds since midnight,
            // without applying its -05:00 offset.
            Assert.Equal(((23 * 60 + 15) * 60 + 31) * 1000, packet.m_time);
            Assert.Equal(6, packet.m_numberOfSatellites);
            Assert.Equal(0, packet.m_source);
            Assert.Equal(1, packet.m_status);
            Assert.InRange(DateTime.Now.Ticks / 10000 - packet.m_creationTime, 0, 60000);
            Assert.Equal(2, reader.getType());
        }

        [Fact]
        public void AFixWithAnUnknownPositionMakesNoPacket()
        {
            WinGPSReader reader = Start(
                "2026-05-01T10:05:30+00:00,NaN,34.7818,40,10,10,0,0",
                "2026-05-01T10:05:31+00:00,1.5,2.5,40,10,10,0,0");
            // The NaN fix is skipped, so only one packet counts, and it holds the second fix's
            // latitude of 1.5.
            Assert.Equal(1500000, Read(reader, 1).m_lat);
        }

        [Fact]
        public void StatusIsActiveAndFixesArriveFromStartUntilStop()
        {
            WinGPSReader reader = Start("2026-05-01T10:05:30+00:00,1,2,3,10,10,0,0", "2026-05-01T10:05:31+00:00,1,2,3,10,10,0,0");
            Read(reader, 1);
            Assert.Equal(1, reader.getStatus());
            reader.stop();
            Assert.Equal(0, reader.getStatus());
            // After stop has run, the second track line is never counted.
            Thread.Sleep(600);
            Assert.Equal(1, reader.getGPSData(new GPSPacket()));

            Environment.SetEnvironmentVariable("LOCATION_TRACK", TRACK + ".missing");
            reader = new WinGPSReader();
            reader.start(0);
            Thread.Sleep(300);
            // With no track file, the reader never becomes active.
            Assert.Equal(0, reader.getStatus());
        }

        /// <summary>
        /// A horizontal accuracy of 30 gave 6 satellites above; these rows give 8 at 5, 3 at 70.4
        /// and 80, and source 1 only at 80.
        /// </summary>
        [Theory]
        [InlineData("80", "90", 3, 1)]
        [InlineData("70.4", "90", 3, 0)]
        [InlineData("5", "10", 8, 0)]
        public void SatellitesAndSourceFollowTheAccuracy(string horizontal, string vertical, int satellites, int source)
        {
            GPSPacket packet = Read(Start("2026-05-01T10:05:30+00:00,1,2,3," + horizontal + "," + vertical + ",0,0"), 1);
            Assert.Equal(satellites, packet.m_numberOfSatellites);
            Assert.Equal(source, packet.m_source);
        }
    }
}
