using System;
using System.Runtime.InteropServices;

public class MemTool
{
	
	public unsafe static bool memcpy(byte* dst, byte[] src, uint len)
	{
		try
		{
			// Only the array side is bounds-checked. An overrun there throws after the earlier
			// bytes are copied, and it is logged and reported as false.
			for (int i = 0; i < (long)((ulong)len); i++)
			{
				dst[i] = src[i];
			}
		}
		catch (Exception ex)
		{
			Core.TraceLog(ex.Message);
			return false;
		}
		return true;
	}

    public unsafe static bool memcpy(byte[] dst, byte* src, uint len)
	{
		try
		{
			for (int i = 0; i < (long)((ulong)len); i++)
			{
				dst[i] = src[i];
			}
		}
		catch (Exception ex)
		{
			Core.TraceLog(ex.Message);
			return false;
		}
		return true;
	}


    public unsafe static bool memcpy(byte* dst, byte* src, uint len)
	{
		try
		{
			for (int i = 0; i < (long)((ulong)len); i++)
			{
				dst[i] = src[i];
			}
		}
		catch (Exception ex)
		{
			Core.TraceLog(ex.Message);
			return false;
		}
		return true;
	}


	public static bool memcpy(byte[] dst, byte[] src, uint len)
	{
		// Unlike the other overloads, errors throw here instead of returning false.
		Array.Copy(src, 0L, dst, 0L, (long)len);
		return true;
	}

	public static bool CharToUshort(char[] src, ushort[] dst, uint len)
	{
		try
		{
			for (int i = 0; i < (long)((ulong)len); i++)
			{
				dst[i] = src[i];
			}
		}
		catch (Exception ex)
		{
			Core.TraceLog(ex.Message);
			return false;
		}
		return true;
	}

	public static object BytesToStuct(byte[] bytes, int offset, Type type)
	{
		int num = Marshal.SizeOf(type);
		// Returns null when fewer than SizeOf(type) bytes remain after offset.
		if (num > bytes.Length - offset)
		{
			return null;
		}
		IntPtr intPtr = Marshal.AllocHGlobal(num);
		object result;
		try
		{
			Marshal.Copy(bytes, offset, intPtr, num);
			result = Marshal.PtrToStructure(intPtr, type);
		}
		finally
		{
			// Frees the unmanaged copy even when marshalling throws.
			Marshal.FreeHGlobal(intPtr);
		}
		return result;
	}

	public static byte[] StructToBytes(object structObj)
	{
		int num = Marshal.SizeOf(structObj);
		IntPtr intPtr = Marshal.AllocHGlobal(num);
		byte[] array;
		try
		{
			// false: the buffer is freshly allocated, so there is no old content to release.
			Marshal.StructureToPtr(structObj, intPtr, false);
			array = new byte[num];
			Marshal.Copy(intPtr, array, 0, num);
		}
		finally
		{
			Marshal.FreeHGlobal(intPtr);
		}
		return array;
	}

	public static uint StructSizeof(Type structtype)
	{
		return (uint)Marshal.SizeOf(structtype);
	}
}
