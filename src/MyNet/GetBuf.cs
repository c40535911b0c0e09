using System;
using System.Collections.Generic;

namespace MyNet
{
    /// <summary>
    /// The queue of received frames. The socket thread puts them; the main loop peeks and erases
    /// them in the order they were put. It holds at most max_count frames and max_size bytes.
    /// </summary>
    public class GetBuf
    {
        public GetBuf(int max_count, int max_size)
        {
            m_nMaxCount = max_count;
            m_nMaxSize = max_size;
            m_Frames = new Queue<byte[]>();
            m_nSize = 0;
            // Peek hands out the oldest frame in this buffer, which is longer than any frame, so a
            // frame shorter than its layout is still read as that layout and then refused by its
            // length check.
            m_pPeekBuf = new byte[max_size];
            m_nPeekLen = 0;
        }

        /// <summary>
        /// Keeps a copy of the first len bytes, since the caller reuses its buffer. Returns false
        /// when the frame would pass either bound.
        /// </summary>
        public bool Put(byte[] pdata, uint len)
        {
            byte[] frame = new byte[len];
            Array.Copy(pdata, frame, len);

            lock (m_Frames)
            {
                if (m_Frames.Count >= m_nMaxCount || m_nSize + len > m_nMaxSize)
                {
                    return false;
                }
                m_Frames.Enqueue(frame);
                m_nSize += (int)len;
            }
            return true;
        }

        public bool IsEmpty()
        {
            lock (m_Frames)
            {
                return m_Frames.Count == 0;
            }
        }

        /// <summary>
        /// The bytes past len are zero. The buffer is only valid until the next Peek.
        /// </summary>
        public bool Peek(out byte[] pdata, out uint len)
        {
            lock (m_Frames)
            {
                if (m_Frames.Count == 0)
                {
                    pdata = null;
                    len = 0;
                    return false;
                }

                byte[] frame = m_Frames.Peek();
                frame.CopyTo(m_pPeekBuf, 0);
                if (m_nPeekLen > frame.Length)
                {
                    Array.Clear(m_pPeekBuf, frame.Length, m_nPeekLen - frame.Length);
                }
                m_nPeekLen = frame.Length;

                pdata = m_pPeekBuf;
                len = (uint)frame.Length;
                return true;
            }
        }

        public void Erase()
        {
            lock (m_Frames)
            {
                if (m_Frames.Count > 0)
                {
                    m_nSize -= m_Frames.Dequeue().Length;
                }
            }
        }

        public void Clear()
        {
            lock (m_Frames)
            {
                m_Frames.Clear();
                m_nSize = 0;
            }
        }

        private Queue<byte[]> m_Frames;
        private int m_nMaxCount;
        private int m_nMaxSize;
        private int m_nSize;
        private byte[] m_pPeekBuf;
        private int m_nPeekLen;
    }
}
