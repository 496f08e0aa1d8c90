/*
 * Writes big-endian numbers through a wrapped OutputStream, the counterpart of DataInputStream's
 * reads; arrays, flush and close pass straight through.
 */
using System;

namespace CSPlatform
{
    /// <summary>
    /// Java's DataOutputStream: writes big-endian numbers and arrays.
    /// </summary>
    public class DataOutputStream
    {
        private OutputStream m_out;

        public DataOutputStream(OutputStream output)
        {
            m_out = output;
        }

        public void writeInt(int v)
        {
            writeBigEndian(v, 4);
        }

        public void writeLong(long v)
        {
            writeBigEndian(v, 8);
        }

        public void write(sbyte[] b, int off, int len)
        {
            m_out.write(b, off, len);
        }

        public void flush()
        {
            m_out.flush();
        }

        public void close()
        {
            m_out.close();
        }

        private void writeBigEndian(long v, int size)
        {
            byte[] bytes = new byte[size];
            // This loop fills the buffer from the last byte backwards and shifts v right at each
            // step, so writeInt(258) writes 00 00 01 02; the byte cast keeps only the low eight
            // bits.
            for (int i = size - 1; i >= 0; i--, v >>= 8)
            {
                bytes[i] = (byte)v;
            }
            m_out.write(bytes, 0, size);
        }
    }
}
