using System;
using System.IO;

namespace CSPlatform
{
    /// <summary>
    /// Java's InputStream over a System.IO.Stream.
    /// </summary>
    public class InputStream
    {
        private Stream m_stream;

        public InputStream(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// The next byte, or -1 at the end.
        /// </summary>
        public int read()
        {
            return m_stream.ReadByte();
        }

        /// <summary>
        /// The count of bytes read, or -1 at the end.
        /// </summary>
        public int read(byte[] b, int off, int len)
        {
            int count = m_stream.Read(b, off, len);
            return (count == 0 && len > 0) ? -1 : count;
        }

        /// <summary>
        /// The bytes left where the stream knows its length, else 0.
        /// </summary>
        public int available()
        {
            return m_stream.CanSeek ? (int)(m_stream.Length - m_stream.Position) : 0;
        }

        public void close()
        {
            m_stream.Close();
        }
    }

    public class ByteArrayInputStream : InputStream
    {
        public ByteArrayInputStream(byte[] buf) : base(new MemoryStream(buf, false))
        {
        }

        public ByteArrayInputStream(sbyte[] buf) : this((byte[])(Array)buf)
        {
        }
    }
}
