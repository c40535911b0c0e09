/*
 * Serializes values into a growable byte buffer at the write cursor m_nPosi. Each Write method
 * adds the bytes it needs to the cursor, calls ExpandBuffer if that sum passes m_nMaxLen, stores
 * the value through a pointer in the machine's native byte order, and then advances the cursor.
 * Strings carry a 4-byte int length prefix that counts their zero terminator. Expansion swaps in a
 * new array, so GetData should be called after the last write.
 */
using System;

public class StoreFactory
{
	//缓冲区
	private byte[] m_pData;

	//缓冲区最大长度
	private uint m_nMaxLen;

	//当前写入位置
	private uint m_nPosi;
	
	//以一个定长缓冲初始化
	public StoreFactory(byte[] pdata, uint len)
	{
		// The caller's array is used directly, so writes land in it until the first expansion
		// replaces it.
		this.m_pData = pdata;
		this.m_nMaxLen = len;
		this.m_nPosi = 0u;
	}

	~StoreFactory()
	{
	}

	//设置当前写入位置
	public void Seek(uint len)
	{
		// Moves the cursor only. Bytes beyond it are kept, and GetLength then reports the new
		// cursor rather than the furthest byte written.
		this.m_nPosi = len;
	}

	//取得缓冲区地址
	public byte[] GetData()
	{
		return this.m_pData;
	}

	//取得缓冲大小
	public uint GetMaxLen()
	{
		return this.m_nMaxLen;
	}

	//计算已经写入数据长度
	public uint GetLength()
	{
		return this.m_nPosi;
	}

	//计算剩余空间长度
	public uint GetRemain()
	{
		return this.m_nMaxLen - this.m_nPosi;
	}


    public unsafe void Write(byte* buf, uint len)
	{
		uint need_size = this.m_nPosi + len;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			MemTool.memcpy(arr + this.m_nPosi, buf, len);
		}
		this.m_nPosi += len;
	}

	public unsafe void WriteBool(bool data)
	{
		uint need_size = this.m_nPosi + 1u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		// The bool is stored as the single byte the runtime uses for it.
		fixed (byte* arr = this.m_pData)
		{
			*(bool*)(arr + this.m_nPosi) = data;
		}
		this.m_nPosi += 1u;
	}


	public unsafe void WriteByte(byte data)
	{
		uint need_size = this.m_nPosi + 1u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			*(arr + this.m_nPosi) = data;
		}
		this.m_nPosi += 1u;
	}

	//写入一个16位的值
    public unsafe void WriteWord(ushort data)
	{
		uint need_size = this.m_nPosi + 2u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			*(ushort*)(arr + this.m_nPosi) = data;
		}
		this.m_nPosi += 2u;
	}

	//写入一个32位的值
    public unsafe void WriteInt(int data)
	{
		uint need_size = this.m_nPosi + 4u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			*(int*)(arr + this.m_nPosi) = data;
		}
		this.m_nPosi += 4u;
	}

	//写入一个64位的值
    public unsafe void WriteInt64(long data)
	{
		uint need_size = this.m_nPosi + 8u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			*(long*)(arr + this.m_nPosi) = data;
		}
		this.m_nPosi += 8u;
	}

	//写入一个单精度浮点
    public unsafe void WriteFloat(float data)
	{
		uint need_size = this.m_nPosi + 4u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			// The float's 4 bytes are copied one at a time in memory order, which gives the same
			// layout as a direct store.
			byte* ptr = (byte*)(&data);
			for (int i = 0; i < 4; i++)
			{
				*(arr + (this.m_nPosi + i)) = (*ptr);
				ptr++;
			}
		}
		this.m_nPosi += 4u;
	}

	//写入一个双精度浮点
    public unsafe void WriteDouble(double data)
	{
		uint need_size = this.m_nPosi + 8u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			byte* ptr = (byte*)(&data);
			for (int i = 0; i < 8; i++)
			{
				*(arr + (this.m_nPosi + i)) = (*ptr);
				ptr++;
			}
		}
		this.m_nPosi += 8u;
	}

	//写入一个字符串
    public unsafe void WriteString(byte[] data)
	{
		uint len = (uint)data.Length;
		// Space is needed for a 4-byte prefix, the data and one zero byte. For example, a 5-byte
		// array takes 10 bytes, and the prefix holds 6.
		uint need_size = this.m_nPosi + 4u + len + 1u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			*(int*)(arr + this.m_nPosi) = (int)len + 1;
		}
		this.m_nPosi += 4u;
		fixed (byte* arr = this.m_pData)
		{
			MemTool.memcpy(arr + this.m_nPosi, data, len);
			*(sbyte*)(arr + (this.m_nPosi + len)) = 0;
		}
		// The cursor advances past the data and its terminator.
		this.m_nPosi += len + 1u;
	}

	//写入一个64位的整型
    public unsafe void WriteObject(GAMEID data)
	{
		uint need_size = this.m_nPosi + 8u;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		// The serial goes into the high 32 bits and the ident into the low bits. For example,
		// ident 5 and serial 2 give 0x0000000200000005.
		long value = data.m_nIdent + ((long)data.m_nSerial << 32);
		fixed (byte* arr = this.m_pData)
		{
			byte* ptr = (byte*)(&value);
			for (int i = 0; i < 8; i++)
			{
				*(arr + (this.m_nPosi + i)) = (*ptr);
				ptr++;
			}
		}
		this.m_nPosi += 8u;
	}
	
	//写入一个Unicode字符串
    public unsafe void WriteUCS2(ushort[] data)
	{
		// Only the characters before the first zero, or the whole array if it has no zero, are
		// counted.
		uint count = 0u;
		for (int i = 0; i < data.Length; i++)
		{
			if (data[i] == 0)
			{
				break;
			}
			count += 1u;
		}
		// The size in bytes includes a 2-byte terminator. For example, 3 characters give 8 bytes,
		// and that 8 is also written as the prefix.
		uint size = (count + 1u) * 2u;
		uint need_size = this.m_nPosi + 4u + size;
		if (need_size > this.m_nMaxLen)
		{
			this.ExpandBuffer(need_size);
		}
		fixed (byte* arr = this.m_pData)
		{
			*(int*)(arr + this.m_nPosi) = (int)size;
		}
		this.m_nPosi += 4u;
		fixed (byte* arr = this.m_pData)
		{
			fixed (ushort* buf = data)
			{
				// size - 2 bytes are copied, which is exactly count characters, and the terminator
				// is written after them.
				MemTool.memcpy(arr + this.m_nPosi, (byte*)buf, size - 2u);
				*(ushort*)(arr + (this.m_nPosi + size - 2u)) = 0;
			}
		}
		this.m_nPosi += size;
	}

	/// <summary>
	/// Throws once the current capacity exceeds 16777216 bytes. Otherwise the capacity doubles, or
	/// becomes twice the need when doubling is not enough. For example, capacity 100 with need 250
	/// gives 500, and capacity 0 with need 4 gives 8.
	/// </summary>
	private void ExpandBuffer(uint need_size)
	{
		if (this.m_nMaxLen > 16777216u)
		{
			throw new Exception("Out range");
		}
		uint new_size = this.m_nMaxLen * 2u;
		if (need_size > new_size)
		{
			new_size = need_size * 2u;
		}
		byte[] new_data = new byte[new_size];
		this.m_pData.CopyTo(new_data, 0);
		this.m_pData = new_data;
		this.m_nMaxLen = new_size;
	}
}
