/*
 * Tests WinSoundPlayer with the test class itself as the sound provider, which serves two small
 * byte clips by index. play joins the requested clips into tmpsound.mp3 in isolated storage and
 * finishes part of its work through the UI dispatcher, so tests wait on the dispatcher or on
 * canPlay before checking the file and the page's MediaElement named media.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using bambino.common.sound;
using CSPlatform.impl;
using Microsoft.Phone.Controls;
using Xunit;

namespace CSPlatform.Tests
{
    public class SoundPlayerTests : ISoundDataProvider
    {
        private readonly byte[][] m_clips = { new byte[] { 1, 2, 3 }, new byte[] { 4, 5 } };
        private readonly WinSoundPlayer m_player;

        public SoundPlayerTests()
        {
            // Constructing the application makes Application.Current available to Media.
            new App();
            m_player = new WinSoundPlayer(this);
        }

        public InputStream getSoundAsStream(int soundName)
        {
            // An index past the two clips gives null, which the missing-clip test relies on.
            return soundName < m_clips.Length ? new ByteArrayInputStream(m_clips[soundName]) : null;
        }

        private void WaitUntilPlayable()
        {
            for (int i = 0; i < 500 && !m_player.canPlay(); i++)
            {
                Thread.Sleep(10);
            }
            Assert.True(m_player.canPlay());
        }

        private static MediaElement Media()
        {
            PhoneApplicationPage page = (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
            return (MediaElement)page.FindName("media");
        }

        private static byte[] TemporaryFile()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream file = storage.OpenFile("tmpsound.mp3", FileMode.Open, FileAccess.Read))
            {
                MemoryStream bytes = new MemoryStream();
                file.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        [Fact]
        public void ClipsArePlayedJoinedAtTheVolumeLevel()
        {
            // A level of 75 appears as a MediaElement volume of 0.75.
            m_player.setVolumeLevel(75);
            Assert.True(m_player.play(new int[] { 0, 1 }, 2, 0));
            WaitUntilPlayable();
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, TemporaryFile());
            Assert.Equal(0.75, Media().Volume);
        }

        [Fact]
        public void NoPlayStartsWhilePlayingOrInactive()
        {
            ManualResetEventSlim hold = new ManualResetEventSlim();
            // Blocking the dispatcher for up to 5 seconds keeps play's queued work pending, so
            // canPlay stays false and a second play is refused.
            Deployment.Current.Dispatcher.BeginInvoke(() => hold.Wait(5000));
            try
            {
                Assert.True(m_player.play(new int[] { 0 }, 1, 0));
                Assert.False(m_player.canPlay());
                Assert.False(m_player.play(new int[] { 1 }, 1, 0));
            }
            finally
            {
                // Released in finally so that a failed assertion does not leave the UI thread
                // blocked.
                hold.Set();
            }
            WaitUntilPlayable();

            m_player.setActive(false);
            Assert.False(m_player.play(new int[] { 0 }, 1, 0));
        }

        [Fact]
        public void AMissingClipEndsTheSequenceWithoutPlaying()
        {
            m_player.setVolumeLevel(30);
            // Clip 5 does not exist, so only clip 0 reaches the file and the volume stays 0
            // despite the level of 30.
            Assert.True(m_player.play(new int[] { 0, 5, 1 }, 3, 0));
            ManualResetEventSlim queued = new ManualResetEventSlim();
            // A marker queued after play's work shows that the work has run before the checks.
            Deployment.Current.Dispatcher.BeginInvoke(queued.Set);
            Assert.True(queued.Wait(5000));
            Assert.True(m_player.canPlay());
            Assert.Equal(0, Media().Volume);
            Assert.Equal(new byte[] { 1, 2, 3 }, TemporaryFile());
        }
    }
}
