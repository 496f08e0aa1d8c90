using System.Windows.Controls;
using System.Windows;

using Microsoft.Phone.Controls;

using System.IO.IsolatedStorage;

using bambino.common.sound;
using bambino.common.app;
using bambino.common.util;

namespace CSPlatform.impl
{
	/// <summary>
	/// Joins the requested clips into one temporary MP3 file and plays it through the MediaElement
	/// named "media" on the current page.
	/// </summary>
	public class WinSoundPlayer : ISoundPlayer
	{

		private const string TMP_SOUND_NAME = "tmpsound.mp3";

		private IsolatedStorageFile m_fileMgr = null;

		private MediaElement m_mediaElement;
		private ISoundDataProvider m_dataProvider;
		private bool m_active;
		private bool m_playing;
		private IsolatedStorageFileStream m_tmpFileStream;
		private int m_volume = 100;

		public WinSoundPlayer(ISoundDataProvider dataProvider)
		{
			m_dataProvider = dataProvider;
			m_active = true;
		}

		public bool play(int[] soundNames, int numSounds, int timing)
		{
			if (!canPlay())
			{
				return false;
			}

			// Create a file stream
			m_fileMgr = IsolatedStorageFile.GetUserStoreForApplication();

			if (m_fileMgr.FileExists(TMP_SOUND_NAME))
			{
				// Any previous temporary file is deleted first, so the new file holds only this
				// sequence.
				m_fileMgr.DeleteFile(TMP_SOUND_NAME);
			}
			// write all the sounds to one temporary file, even if we have only one but it is MP3 format
			m_tmpFileStream = m_fileMgr.CreateFile(TMP_SOUND_NAME);

			for (int i = 0; i < numSounds; i++)
			{
				InputStream soundIS = this.m_dataProvider.getSoundAsStream(soundNames[i]);
				if (soundIS == null)
				{
					// we dont have this file - stop here, and release the temporary file unplayed
					m_mediaElement_MediaEnded(null, null);
					return true;
				}
				// available() is taken as the whole clip size, and a single read is expected to
				// fill the buffer.
				byte[] buff = new byte[soundIS.available()];

				soundIS.read(buff, 0, buff.Length);

				// write the sound to temp file
				m_tmpFileStream.Write(buff, 0, buff.Length);
				soundIS.close();
			}
			// end our work on this file
			m_tmpFileStream.Flush();
			// The stream is rewound to the start because the MediaElement reads from its current
			// position.
			m_tmpFileStream.Position = 0; // must be in current offset!

			// NOW setup media element - in the frame, make it ready to play what we have and play!
			m_playing = true;

			// The MediaElement is a UI element, so it is set up on the UI thread.
			Deployment.Current.Dispatcher.BeginInvoke(delegate()
			{
				PhoneApplicationFrame rootFrame = (PhoneApplicationFrame)Application.Current.RootVisual;
				PhoneApplicationPage mainPage = (PhoneApplicationPage)rootFrame.Content;
				// regester to disposal event, once
				mainPage.Unloaded -= this.page_unLoaded;
				mainPage.Unloaded += this.page_unLoaded;
				m_mediaElement = (MediaElement)mainPage.FindName("media");
				m_mediaElement.MediaEnded += this.m_mediaElement_MediaEnded;
				m_mediaElement.MediaFailed += this.m_mediaElement_MediaFailed;
				m_mediaElement.AutoPlay = true;

				// Volume 0–100 maps to 0.0–1.0, so 75 becomes 0.75.
				m_mediaElement.Volume = m_volume / 100f;
				m_mediaElement.SetSource(m_tmpFileStream);
			});

			return true;
		}

		public bool canPlay()
		{
			return m_active && !m_playing;
		}

		public void setActive(bool active)
		{
			m_active = active;
			if ((!active) && (m_mediaElement != null))
			{
				UISynchronizationContext.Instance.InvokeAsynchronously(delegate()
				{
					if (m_mediaElement != null)
					{
						m_mediaElement.Volume = 0;
						// The muted sound is released, so a later play can replace the temporary file.
						m_mediaElement_MediaEnded(null, null);
					}
				});
				// Clearing m_playing lets play start again once the player is reactivated.
				m_playing = false;
			}
		}

		public void terminate()
		{
		}

		public void setVolumeLevel(int level)
		{
			m_volume = level;
		}

		public int getVolumeLevel()
		{
			return m_volume;
		}

		public void page_unLoaded(object sender, RoutedEventArgs e)
		{
			m_mediaElement_MediaEnded(null, null);
		}

		/// <summary>
		/// Shared cleanup for end, failure, page unload, deactivation and a missing clip. The null
		/// checks make repeated calls harmless.
		/// </summary>
		public void m_mediaElement_MediaEnded(object sender, RoutedEventArgs e)
		{
			if (m_tmpFileStream != null)
			{
				m_tmpFileStream.Close();
				m_tmpFileStream.Dispose();
				m_tmpFileStream = null;
				m_fileMgr.Dispose();
			}
			m_fileMgr = null;

			if (m_mediaElement != null)
			{
				m_mediaElement.Source = null;
				m_mediaElement.MediaEnded -= this.m_mediaElement_MediaEnded;
				m_mediaElement.MediaFailed -= this.m_mediaElement_MediaFailed;
				m_mediaElement = null;
			}
			m_playing = false;
		}

		public void m_mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs ex)
		{
			m_mediaElement_MediaEnded(null, null);
		}
	}
}
