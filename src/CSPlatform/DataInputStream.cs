/*
 * Reads big-endian integers from a wrapped InputStream. readInt and readLong fill a buffer of 4 or
 * 8 bytes through readFully, which loops over InputStream.read until the buffer is full, and then
 * fold the bytes together most significant first.
 */
using System;
using System.IO;

namespace CSPlatform
{
    /// <summary>
    /// Java's DataInputStream: reads big-endian numbers and whole arrays.
    /// </summary>
    public class DataInputStream
    {
        private InputStream m_in;

        public DataInputStream(InputStream input)
        {
            m_in = input;
        }

        public int readInt()
        {
            return (int)readBigEndian(4);
        }

        public long readLong()
        {
            return readBigEndian(8);
        }

        /// <summary>
        /// Fills b, or throws EndOfStreamException when the stream ends first.
        /// </summary>
        public void readFully(byte[] b)
        {
            for (int off = 0; off < b.Length; )
            {
                int count = m_in.read(b, off, b.Length - off);
                // InputStream.read gives -1 at the end; a short positive count just loops again
                // for the rest of the buffer.
                if (count < 0)
                {
                    throw new EndOfStreamException();
                }
                off += count;
            }
        }

        public void readFully(sbyte[] b)
        {
            // The array cast reinterprets the same memory, so the bytes read land in the caller's
            // sbyte array.
            readFully((byte[])(Array)b);
        }

        public void close()
        {
            m_in.close();
        }

        private long readBigEndian(int size)
        {
            byte[] bytes = new byte[size];
            readFully(bytes);
            long value = 0;
            foreach (byte b in bytes)
            {
                // Each byte is taken as unsigned, so bytes 00 00 01 02 give 258, and FF FF FF FF
                // gives 4294967295 as a long, which readInt's cast cuts to -1.
                value = (value << 8) | b;
            }
            return value;
        }
    }
}
