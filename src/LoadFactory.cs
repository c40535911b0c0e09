/*
 * Reads typed values in sequence from a byte array, advancing one cursor by the size of each value
 * read. Every read first checks the cursor plus the needed size against the length given to the
 * constructor, not the array's own length, and throws an Exception with "Out range" when that
 * limit would be passed. Multi-byte numbers are taken in the machine's native byte order straight
 * from the buffer. Strings carry a 4-byte count that includes a terminating zero, and a successful
 * read moves the cursor past the value, including any prefix and terminator.
 */
using System;

public class LoadFactory
{
    private byte[] m_pData;
    /// <summary>
    /// Logical end of readable data; reads are bounded by this, so it must not exceed pdata.Length.
    /// </summary>
    private UInt32 m_nMaxLen;
    /// <summary>
    /// Cursor: offset of the next byte to read, which also equals the number of bytes consumed so
    /// far.
    /// </summary>
    private UInt32 m_nPosi;

    public LoadFactory(byte[] pdata, UInt32 len)
    {
        m_pData = pdata;
        m_nMaxLen = len;
        m_nPosi = 0;
    }

    ~LoadFactory()
    {
        
    }

    /// <summary>
    /// Sets the cursor to an absolute offset without a range check; a following read throws if the
    /// offset leaves too little room.
    /// </summary>
    public void Seek(UInt32 len)
    {
        m_nPosi = len;
    }

    public UInt32 GetMaxLen()
    {
        return m_nMaxLen;
    }

    public UInt32 GetLength()
    {
        return m_nPosi;
    }

    public UInt32 GetRemain()
    {
        return m_nMaxLen - m_nPosi;
    }

    /// <summary>
    /// Copies len bytes at the cursor into buf; the cursor advances only after the copy, since the
    /// throw exits first.
    /// </summary>
    public unsafe void Read(byte[] buf, UInt32 len)
    {
        if (m_nPosi + len > m_nMaxLen)
        {
            throw new Exception("Out range");
        }
        else
        {
            fixed (byte* p = m_pData)
            {
                MemTool.memcpy(buf, p + m_nPosi, len);
            }
        }

        m_nPosi += len;
    }

    public unsafe bool ReadBool()
    {
        if (m_nPosi + 1 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        bool val;

        fixed (byte* p = m_pData)
        {
            if (*(p + m_nPosi) != 0)
                val = true;
            else
                val = false;
        }

        m_nPosi += 1;

        return val;
    }

    public unsafe byte ReadByte()
    {
        if (m_nPosi + 1 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        byte val;

        fixed (byte* p = m_pData)
        {
            val = *(p + m_nPosi);
        }

        m_nPosi += 1;

        return val;
    }

    public unsafe UInt16 ReadWord()
    {
        if (m_nPosi + 2 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        UInt16 val;

        fixed (byte* p = m_pData)
        {
            // Reinterprets two bytes at the cursor as a UInt16 in native byte order; bytes 0x01
            // 0x02 read as 0x0201 on a little-endian machine.
            val = *((UInt16*)(p + m_nPosi));
        }

        m_nPosi += 2;

        return val;
    }

    public unsafe int ReadInt()
    {
        if (m_nPosi + 4 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        Int32 val;

        fixed (byte* p = m_pData)
        {
            val = *((Int32*)(p + m_nPosi));
        }

        m_nPosi += 4;

        return val;
    }

    public unsafe Int64 ReadInt64()
    {
        if (m_nPosi + 8 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        Int64 val;

        fixed (byte* p = m_pData)
        {
            val = *((Int64*)(p + m_nPosi));
        }

        m_nPosi += 8;

        return val;
    }

    public unsafe float ReadFloat()
    {
        if (m_nPosi + 4 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        float val;

        fixed (byte* p = m_pData)
        {
            // Copies the four bytes one at a time into the float's own storage, giving the same
            // native-order result as a pointer cast.
            byte* pTmp = (byte*)&val;

            for (int i = 0; i < 4; i++)
            {
                pTmp[i] = *(p + m_nPosi + i);
            }
        }

        m_nPosi += 4;

        return val;
    }

    public unsafe double ReadDouble()
    {
        if (m_nPosi + 8 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        double val;

        fixed (byte* p = m_pData)
        {
            byte* pTmp = (byte*)&val;

            for (int i = 0; i < 8; i++)
            {
                pTmp[i] = *(p + m_nPosi + i);
            }
        }

        m_nPosi += 8;

        return val;
    }

    public unsafe GAMEID ReadObject()
    {
        byte[] buf = new byte[8];

        if (m_nPosi + 8 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        GAMEID val;

        fixed (byte* p = m_pData)
        {
            MemTool.memcpy(buf, p + m_nPosi, 8);

            // The first four bytes become the index and the next four the serial, both in native
            // order through BitConverter.
            int index = BitConverter.ToInt32(buf, 0);
            int serial = BitConverter.ToInt32(buf, 4);

            val = new GAMEID(index, serial);
        }

        m_nPosi += 8;

        return val;
    }

    public unsafe byte[] ReadString()
    {
        if (m_nPosi + 4 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        UInt32 val;

        fixed (byte* p = m_pData)
        {
            val = *((UInt32*)(p + m_nPosi));
        }

        m_nPosi += 4;

        // A zero prefix means an empty string; the cursor has still moved past the 4-byte prefix.
        if (val < 1)
        {
            return new byte[0];
        }
        else
        {
            // The prefix was consumed before this check, so when it throws the cursor already sits
            // after the prefix.
            if (val > m_nMaxLen - m_nPosi)
            {
                throw new Exception("Out range");
            }

            byte[] buf = new byte[val - 1];
            fixed (byte *p = m_pData)
            {
                fixed (byte *pbuf = buf)
                {
                    byte *pTmp = p + m_nPosi;

                    // The prefix counts the terminator: prefix 6 followed by "hello" and a zero
                    // byte returns 5 bytes and moves the cursor 10 bytes in total.
                    if (*(pTmp + val - 1) != 0)
                    {
                        throw new Exception("String no end symbol");
                    }

                    MemTool.memcpy(pbuf, pTmp, val - 1);
                }
            }

            m_nPosi += val;

            return buf;
        }
    }

    /// <summary>
    /// Same layout and checks as ReadString, returning the raw bytes without the terminating zero.
    /// </summary>
    public unsafe byte[] ReadWideStr()
    {
        if (m_nPosi + 4 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        UInt32 val;

        fixed (byte* p = m_pData)
        {
            val = *((UInt32*)(p + m_nPosi));
        }

        m_nPosi += 4;

        if (val < 1)
        {
            return new byte[0];
        }
        else
        {
            if (val > m_nMaxLen - m_nPosi)
            {
                throw new Exception("Out range");
            }

            byte[] buf = new byte[val - 1];
            fixed (byte* p = m_pData)
            {
                fixed (byte* pbuf = buf)
                {
                    byte* pTmp = p + m_nPosi;

                    if (*(pTmp + val - 1) != 0)
                    {
                        throw new Exception("String no end symbol");
                    }

                    MemTool.memcpy(pbuf, pTmp, val - 1);
                }
            }

            m_nPosi += val;

            return buf;
        }
    }

    public unsafe UInt16[] ReadUCS2()
    {
        if (m_nPosi + 4 > m_nMaxLen)
        {
            throw new Exception("Out range");
        }

        UInt32 val;
        UInt16[] pbuf;

        fixed (byte* p = m_pData)
        {
            val = *((UInt32*)(p + m_nPosi));
        }

        m_nPosi += 4;

        if (val > m_nMaxLen - m_nPosi)
        {
            throw new Exception("Out range");
        }

        // Here the prefix is a byte count of 16-bit units and must cover at least the terminating
        // zero unit.
        if (val < 2)
        {
            throw new Exception("String no end symbol");
        }

        // Unlike ReadString the terminator is kept: a prefix of 6 yields three units, the last
        // being zero, and moves the cursor 10 bytes.
        pbuf = new UInt16[val / 2];

        fixed (byte* p = m_pData)
        {
            fixed (UInt16* pvar = pbuf)
            {
                UInt16* pTmp = (UInt16*)(p + m_nPosi);

                if (*(pTmp + val/2 - 1) != 0)
                {
                    throw new Exception("String no end symbol");
                }

                MemTool.memcpy((byte*)pvar, (byte*)pTmp, (val / 2) * 2);
            }
        }

        m_nPosi += val;

        return pbuf;
    }
}
