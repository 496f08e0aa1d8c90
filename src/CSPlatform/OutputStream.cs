/*
 * Adapts a System.IO.Stream to Java-style write, flush and close calls. Signed arrays are
 * reinterpreted as unsigned ones without copying, and ByteArrayOutputStream collects its writes in
 * a MemoryStream.
 */
using System;
using System.IO;

namespace CSPlatform
{
    /// <summary>
    /// Java's OutputStream over a System.IO.Stream.
    /// </summary>
    public class OutputStream
    {
        private Stream m_stream;

        public OutputStream(Stream stream)
        {
            m_stream = stream;
        }

        public void write(byte[] b, int off, int len)
        {
            m_stream.Write(b, off, len);
        }

        public void write(sbyte[] b, int off, int len)
        {
            write((byte[])(Array)b, off, len);
        }

        public void flush()
        {
            m_stream.Flush();
        }

        public void close()
        {
            m_stream.Close();
        }

        /// <summary>
        /// Subclasses reach the wrapped stream through this method, as ByteArrayOutputStream does
        /// to read its MemoryStream.
        /// </summary>
        protected Stream getStream()
        {
            return m_stream;
        }
    }

    public class ByteArrayOutputStream : OutputStream
    {
        public ByteArrayOutputStream() : base(new MemoryStream())
        {
        }

        public ByteArrayOutputStream(int size) : base(new MemoryStream(size))
        {
        }

        public byte[] toUnSignedByteArray()
        {
            // ToArray copies every byte written so far, whatever the stream's current position.
            return ((MemoryStream)getStream()).ToArray();
        }
    }
}
