using System.Device.Location;
using bambino.common.gps;
using System;
namespace CSPlatform.impl
{
	/// <summary>
	/// Turns location watcher events into packets. Each fix fills a working packet, which is then
	/// copied under a lock into a ready packet that callers poll with getGPSData.
	/// </summary>
	public class WinGPSReader : IGPSReader
	{

		private const int MAX_GPS_ACCURACY = 70; //meters
		private const int MIN_ACCURACY_RADIUS = 20; // meters
		private const int MAX_ACCURACY_RADIUS = 70; // meters

		// reader status values
		private const int NO_GPS = 0;
		private const int GPS_ACTIVE = 1;

		// reader type
		private const int BUILT_IN = 2;

		// packet values
		private const int PACKET_STATUS_VALID = 1;
		private const sbyte SOURCE_BUILT_IN = 0;
		private const sbyte SOURCE_NOT_2D = 1;
		private const int SATELLITES_NOT_AVAILABLE = -1;

		private GeoCoordinateWatcher m_watcher;
		private volatile int m_status;

		private GPSPacket m_workingGPSPacket;
		private GPSPacket m_readyGPSPacket;
		private int m_packetCount;


		public WinGPSReader()
		{
			m_watcher = null;
			m_status = NO_GPS;
			m_workingGPSPacket = null;
			m_readyGPSPacket = null;
			m_packetCount = 0;
		}

		/// <summary>
		/// IGPSReader implementation
		/// Starts the location watcher
		/// </summary>
		/// <param name="threadPriority"> not used </param>
		public void start(int threadPriority)
		{
			// The working packet is created before the watcher starts, so the first
			// PositionChanged event always has a packet to fill.
			m_workingGPSPacket = new GPSPacket();
			// Have to use GeoPositionAccuracy.High (otherwise it always returns unknown).
			m_watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
			m_watcher.StatusChanged += new System.EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);
			m_watcher.PositionChanged += new System.EventHandler<System.Device.Location.GeoPositionChangedEventArgs<GeoCoordinate>>(watcher_PositionChanged);
			m_watcher.Start();
		}

		/// <summary>
		/// IGPSReader implementation
		/// Releases the location watcher and resets the status.
		/// </summary>
		public void stop()
		{
			if (m_watcher != null)
			{
				m_watcher.Dispose();
				m_watcher = null;
			}
			m_status = NO_GPS;
		}

		/// <summary>
		/// IGPSReader implementation
		/// </summary>
		/// <param name="suspend"></param>
		public void suspend(bool suspend)
		{
		}

		/// <summary>
		/// IGPSReader implementation
		/// </summary>
		/// <returns></returns>
		public int getStatus()
		{
			return m_status;
		}

		/// <summary>
		/// IGPSReader implementation
		/// </summary>
		/// <returns></returns>
		public int getGPSData(GPSPacket packet)
		{
			// Once set, the ready packet is never cleared again, so checking it outside the lock
			// is enough. The returned count lets a caller tell whether a new fix arrived since its
			// last call.
			if (m_readyGPSPacket != null)
			{
				lock (this)
				{
					packet.fillData(m_readyGPSPacket);
				}
			}
			return m_packetCount;
		}

		public int getPacketCount()
		{
			return m_packetCount;
		}

		/// <summary>
		/// IGPSReader implementation
		/// </summary>
		/// <returns></returns>
		public int getType()
		{
			return BUILT_IN;
		}

		public void destroy()
		{
			stop();
		}

		/// <summary>
		/// Every state except Disabled counts as active, including NoData, so an active status does
		/// not mean a fix is available.
		/// </summary>
		private void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
		{
			switch (e.Status)
			{
				case GeoPositionStatus.Disabled:
					// The Location Service is disabled or unsupported.
					m_status = NO_GPS;
					break;

				case GeoPositionStatus.Initializing:
					// The Location Service is initializing.
					m_status = GPS_ACTIVE;
					break;

				case GeoPositionStatus.NoData:
					// The Location Service is working, but it cannot get location data.
					m_status = GPS_ACTIVE;
					break;

				case GeoPositionStatus.Ready:
					// The Location Service is working and is receiving location data.
					m_status = GPS_ACTIVE;
					break;
			}
		}

		private void watcher_PositionChanged(object sender, System.Device.Location.GeoPositionChangedEventArgs<GeoCoordinate> e)
		{
			GeoCoordinate coord = e.Position.Location;
			if (coord.IsUnknown == false)
			{
				double horAccuracy = coord.HorizontalAccuracy;
				double verAccuracy = coord.VerticalAccuracy;
				m_workingGPSPacket.m_altitude = (int)(coord.Altitude + 0.5);
				m_workingGPSPacket.m_HDOP = (int)horAccuracy;
				m_workingGPSPacket.m_heading = (int)(coord.Course + 0.5);
				// Degrees are scaled to millionths and then rounded; for example, 32.0853 becomes
				// 32085300. Adding 0.5 rounds to nearest only for positive values, because the int
				// cast truncates toward zero.
				m_workingGPSPacket.m_lat = (int)((coord.Latitude * 1000000) + 0.5);
				m_workingGPSPacket.m_lon = (int)((coord.Longitude * 1000000) + 0.5);
				m_workingGPSPacket.m_posAccuracy = (int)(horAccuracy + 0.5);
				// Only hours, minutes and seconds are used, so the result is a whole number of
				// seconds in milliseconds; for example, 10:05:30 gives 36330000.
				m_workingGPSPacket.m_time = getNumMilisecondsFromMidnight(e.Position.Timestamp.Ticks);
				// Speed is stored in tenths, so 3.27 becomes 33.
				m_workingGPSPacket.m_velocity = (int)((coord.Speed * 10) + 0.5);
				// The satellite count is estimated from the accuracy values, not reported by the
				// location service.
				m_workingGPSPacket.m_numberOfSatellites = calculateSatellites(horAccuracy, verAccuracy);
				m_workingGPSPacket.m_status = PACKET_STATUS_VALID;
				// This must follow the m_posAccuracy assignment, because it uses the rounded
				// accuracy. Anything above 70 meters is marked SOURCE_NOT_2D.
				m_workingGPSPacket.m_source = detemineSourceByAccuracy(m_workingGPSPacket.m_posAccuracy);

				// The packet is published only after every field is set.
				setReadyPacket();
			}
		}

		private sbyte detemineSourceByAccuracy(int accuracy)
		{
			if (accuracy > MAX_GPS_ACCURACY)
			{
				return SOURCE_NOT_2D;
			}
			else
			{
				return SOURCE_BUILT_IN;
			}
		}

		private int getNumMilisecondsFromMidnight(long ticks)
		{
			// DateTime construction requires ticks (long)
			DateTime date = new DateTime(ticks);
			return ((date.Hour * 3600) + (date.Minute * 60) + date.Second) * 1000;
		}

		private void setReadyPacket()
		{
			// This locks the same object as getGPSData, so a reader never copies a half-filled
			// ready packet.
			lock (this)
			{
				if (m_readyGPSPacket == null)
				{
					m_readyGPSPacket = new GPSPacket();
				}
				m_readyGPSPacket.fillData(m_workingGPSPacket);
				m_readyGPSPacket.m_creationTime = DateTime.Now.Ticks/10000; // from ticks to miliseconds
				m_packetCount++;
				// The working packet is reset after the copy, so nothing from this fix leaks into
				// the next one.
				m_workingGPSPacket.reset();
			}
		}

		private int calculateSatellites(double horizontalAccuracy, double verticalAccuracy)
		{
			int satellites = SATELLITES_NOT_AVAILABLE;
			// The average of the two accuracies maps to a count between 3 and 8. An average of 0
			// or less gives -1.
			double accuracyRadius = (horizontalAccuracy + verticalAccuracy) / 2;
			if (accuracyRadius > 0)
			{
				if (accuracyRadius > MAX_ACCURACY_RADIUS)
				{
					satellites = 3;
				}
				else if (accuracyRadius < MIN_ACCURACY_RADIUS)
				{
					satellites = 8;
				}
				else
				{
					// 20 - 70
					satellites = (int)(((100 - accuracyRadius) / 10) + 0.5);
				}
			}
			return satellites;
		}
	}
}
