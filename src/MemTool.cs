/*
 * Copies bytes between managed arrays and raw pointers, copies chars into ushorts, and converts
 * marshalable structs to and from byte arrays. Each copy helper except the array-to-array memcpy
 * catches exceptions, logs the message through Core.TraceLog and returns false. Bytes written
 * before the failure stay written.
 */
using System;
using System.Runtime.InteropServices;

public class MemTool
{
	
	/// <summary>
	/// Only the managed array is bounds-checked. An index past src throws and leads to a false
	/// result after the bytes before it have been written.
	/// </summary>
	public unsafe static bool memcpy(byte* dst, byte[] src, uint len)
	{
		try
		{
			for (int i = 0; i < len; i++)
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
			for (int i = 0; i < len; i++)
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
			for (int i = 0; i < len; i++)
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


	/// <summary>
	/// Unlike the other overloads, this one lets Array.Copy exceptions propagate. Whenever it
	/// returns, it returns true.
	/// </summary>
	public static bool memcpy(byte[] dst, byte[] src, uint len)
	{
		Array.Copy(src, 0, dst, 0, len);
		return true;
	}

	public static bool CharToUshort(char[] src, ushort[] dst, uint len)
	{
		try
		{
			for (int i = 0; i < len; i++)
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

	/// <summary>
	/// Returns null when fewer than Marshal.SizeOf(type) bytes remain after offset. Otherwise the
	/// bytes pass through temporary unmanaged memory, which is freed even if PtrToStructure throws.
	/// </summary>
	public static object BytesToStuct(byte[] bytes, int offset, Type type)
	{
		int size = Marshal.SizeOf(type);
		if (size > bytes.Length - offset)
		{
			return null;
		}
		IntPtr buffer = Marshal.AllocHGlobal(size);
		object result;
		try
		{
			Marshal.Copy(bytes, offset, buffer, size);
			result = Marshal.PtrToStructure(buffer, type);
		}
		finally
		{
			Marshal.FreeHGlobal(buffer);
		}
		return result;
	}

	/// <summary>
	/// The size comes from the marshaled layout of the instance. StructureToPtr is given false
	/// because the freshly allocated buffer holds no old structure to release.
	/// </summary>
	public static byte[] StructToBytes(object structObj)
	{
		int size = Marshal.SizeOf(structObj);
		IntPtr buffer = Marshal.AllocHGlobal(size);
		byte[] bytes;
		try
		{
			Marshal.StructureToPtr(structObj, buffer, false);
			bytes = new byte[size];
			Marshal.Copy(buffer, bytes, 0, size);
		}
		finally
		{
			Marshal.FreeHGlobal(buffer);
		}
		return bytes;
	}

	public static uint StructSizeof(Type structtype)
	{
		return (uint)Marshal.SizeOf(structtype);
	}
}
