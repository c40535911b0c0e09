/*
 * Static helpers for tolerance-based floating-point comparison, a multiplicative hash, and turning
 * zero-terminated native byte strings into managed byte arrays or UTF-8 strings. The ordered
 * comparisons build on DoubleEqual and FloatEqual, so values within the tolerance count as equal
 * rather than less or greater. The pointer helpers depend on StrLen to decide how many bytes to
 * copy, which also bounds how far they read.
 */
using System;
using System.Text;

public class InLine
{
    private const double DOUBLE_DELTA = 2.220446049250313e-16;    // 浮点误差值
    private const double FLOAT_DELTA = 1.1920928955078125e-07;    // 浮点误差值

    /// <summary>
    /// The tolerance is absolute, not scaled: DoubleEqual(1e6, 1e6 + 1e-9) is false because the gap
    /// far exceeds DOUBLE_DELTA, so at large magnitudes only exact equality matches.
    /// </summary>
    static public bool DoubleEqual(double value1, double value2)
    {
        return (value1 == value2) || (Math.Abs(value1 - value2) < DOUBLE_DELTA);
    }

    static public bool FloatEqual(float value1, float value2)
    {
        return (value1 == value2) || (Math.Abs((double)(value1 - value2)) < FLOAT_DELTA);
    }

    static public bool GreaterThan(double value1, double value2)
    {
        return ((value1 > value2) && !DoubleEqual(value1, value2));
    }

    static public bool GreaterThanOrEqual(double value1, double value2)
    {
        return ((value1 > value2) || DoubleEqual(value1, value2));
    }

    static public bool IsZero(double value)
    {
        return Math.Abs(value) < DOUBLE_DELTA;
    }

    static public bool IsZero(float value)
    {
        return Math.Abs((double)value) < FLOAT_DELTA;
    }

    static public bool LessThan(double value1, double value2)
    {
        return ((value1 < value2) && !DoubleEqual(value1, value2));
    }

    static public bool LessThan(float value1, float value2)
    {
        return (value1 < value2) && !(FloatEqual(value1, value2));
    }

    static public bool LessThanOrEqual(double value1, double value2)
    {
        return ((value1 < value2) || DoubleEqual(value1, value2));
    }

    static public UInt32 GetHashValue(byte[] name)
    {
        UInt32 id = 0;

        // Each byte folds in as id * 131 + b, wrapping modulo 2^32 in an unchecked context; for
        // bytes 97, 98 the result is 97 * 131 + 98 = 12805.
        for (int i = 0;i < name.Length;i++)
        {
            id = id * 131 + name[i];
        }

        return id;
    }

    /// <summary>
    /// Folds UTF-16 chars rather than UTF-8 bytes, so it agrees with the byte[] overload only for
    /// ASCII text.
    /// </summary>
    static public UInt32 GetHashValue(string name)
    {
        UInt32 id = 0;

        for (int i = 0; i < name.Length; i++)
        {
            id = id * 131 + name[i];
        }

        return id;
    }

    static public unsafe UInt32 StrLen(byte *p)
    {
        UInt32 i = 0;

        // Stops at the first zero byte or once the count passes 10000, so a buffer with no zero in
        // reach yields at most 10001.
        while (*(p + i) != 0)
        {
            i++;
            if (i > 10000)
                break;
        }

        return i;
    }

    /// <summary>
    /// Counts UTF-8 bytes, not chars: "é" gives 2.
    /// </summary>
    static public UInt32 StrLen(string value)
    {
        byte[] pByte = ToBytes(value);

        return (UInt32)pByte.Length;
    }

    static public unsafe byte[] StrGetBytes(byte *p)
    {
        UInt32 len = InLine.StrLen(p);
        byte[] buf = new byte[len];

        for (UInt32 i = 0; i < len; i++)
        {
            buf[i] = *(p + i);
        }

        return buf;
    }

    static public unsafe string StrGetString(byte *p)
    {
        UInt32 len = InLine.StrLen(p);
        byte[] buf = new byte[len];

        for (UInt32 i = 0; i < len; i++)
        {
            buf[i] = *(p + i);
        }

        return Encoding.UTF8.GetString(buf);
    }

    static public byte[] ToBytes(string s)
    {
        return Encoding.UTF8.GetBytes(s);
    }
}
