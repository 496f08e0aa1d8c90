// Stands in for the Windows Phone runtime: the location service. Start() replays the track file
// that the environment variable LOCATION_TRACK names, one fix a line, a fifth of a second apart,
// until the watcher is disposed:
// timestamp,latitude,longitude,altitude,horizontalAccuracy,verticalAccuracy,speed,course
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy
    {
        Default,
        High
    }

    public enum GeoPositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled
    }

    public class GeoCoordinate
    {
        /// <summary>
        /// These setters take any value here, unlike the platform class, which throws
        /// ArgumentOutOfRangeException for a latitude outside -90 to 90 or a longitude outside -180
        /// to 180.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double VerticalAccuracy { get; set; }
        public double Speed { get; set; }
        public double Course { get; set; }

        /// <summary>
        /// A new GeoCoordinate has zero coordinates in this stub, so it is not unknown, whereas the
        /// platform's parameterless constructor leaves it unknown.
        /// </summary>
        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }
    }

    public class GeoPosition<T>
    {
        public T Location { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        private volatile bool m_stopped;

        /// <summary>
        /// This stub ignores desiredAccuracy; the platform uses it to choose how precise a position
        /// source to use.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
        }

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            string track = Environment.GetEnvironmentVariable("LOCATION_TRACK");
            new Thread(() => Replay(track)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_stopped = true;
        }

        private void Replay(string track)
        {
            SetStatus(GeoPositionStatus.Initializing);
            if (track == null || !File.Exists(track))
            {
                SetStatus(GeoPositionStatus.Disabled);
                return;
            }
            SetStatus(GeoPositionStatus.Ready);
            foreach (string line in File.ReadAllLines(track))
            {
                if (m_stopped)
                {
                    return;
                }
                string[] f = line.Split(',');
                GeoCoordinate coordinate = new GeoCoordinate
                {
                    Latitude = Number(f[1]),
                    Longitude = Number(f[2]),
                    Altitude = Number(f[3]),
                    HorizontalAccuracy = Number(f[4]),
                    VerticalAccuracy = Number(f[5]),
                    Speed = Number(f[6]),
                    Course = Number(f[7])
                };
                GeoPosition<GeoCoordinate> position = new GeoPosition<GeoCoordinate>
                {
                    Location = coordinate,
                    Timestamp = DateTimeOffset.Parse(f[0], CultureInfo.InvariantCulture)
                };
                PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(position));
                Thread.Sleep(200);
            }
        }

        private void SetStatus(GeoPositionStatus status)
        {
            StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(status));
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
