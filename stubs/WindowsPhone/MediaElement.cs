// Stands in for the Windows Phone runtime: the MediaElement, the phone's speaker. Playing reads
// the source to its end on the UI thread, then raises MediaEnded, or MediaFailed for no bytes.
using System;
using System.IO;

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        private Stream m_source;

        public bool AutoPlay { get; set; }

        public double Volume { get; set; }

        public Uri Source { get; set; }

        public event RoutedEventHandler MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public void SetSource(Stream stream)
        {
            m_source = stream;
            if (AutoPlay)
            {
                Deployment.Current.Dispatcher.BeginInvoke(Play);
            }
        }

        private void Play()
        {
            long played = 0;
            byte[] buffer = new byte[4096];
            for (int count; (count = m_source.Read(buffer, 0, buffer.Length)) > 0; )
            {
                played += count;
            }
            if (played == 0)
            {
                MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs());
            }
            else
            {
                MediaEnded?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
