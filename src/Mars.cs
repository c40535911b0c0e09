/*
 * Holds one value of a tagged kind, which is bool, 32- or 64-bit integer, float, double, UTF-8
 * byte string or GAMEID, in separate fields, with m_nType recording which field is current. Each
 * setter and constructor writes one field and sets the tag; getters switch on the tag and convert
 * between numeric kinds, returning a default when the stored kind has no conversion. Fields of
 * other kinds keep stale data, which the tag hides from every getter. Copying from another IMars,
 * by constructor or Assign, reads the source's tag first and then calls only the matching getter.
 */
using System;
using System.Text;

public class Mars : IMars
{
    private bool m_boolValue;
    private int m_intValue;
    private Int64 m_int64Value;
    private float m_floatValue;
    private double m_doubleValue;
    private byte[] m_utf8strValue;
    private GAMEID m_objValue;
    /// <summary>
    /// Tag deciding which field the getters read; under MRSTY_NULL every getter returns its
    /// default.
    /// </summary>
    MARSType m_nType;

    public Mars()
    {
        m_nType = MARSType.MRSTY_NULL;
        m_int64Value = 0;
    }

    /// <summary>
    /// Copies by tag, so only the field matching the source's kind is filled; string bytes are
    /// cloned through InnerSetUtf8Str.
    /// </summary>
    public Mars(IMars src)
    {
        m_nType = src.GetType();

        switch (m_nType)
        {
            case MARSType.MRSTY_BOOL:
                m_boolValue = src.GetBool();
                break;
            case MARSType.MRSTY_INT:
                m_intValue = src.GetInt();
                break;
            case MARSType.MRSTY_LONG:
                m_int64Value = src.GetLong();
                break;
            case MARSType.MRSTY_FLOAT:
                m_floatValue = src.GetFloat();
                break;
            case MARSType.MRSTY_DOUBLE:
                m_doubleValue = src.GetDouble();
                break;
            case MARSType.MRSTY_UTF8STR:
                InnerSetUtf8Str(src.GetUtf8Bytes());
                break;
            case MARSType.MRSTY_OBJECT:
                m_objValue = src.GetObject();
                break;
        }
    }

    /// <summary>
    /// The type argument is ignored here and in the following constructors; the overload picked by
    /// the value's static type fixes the tag, so Mars(t, 5) is always MRSTY_INT.
    /// </summary>
    public Mars(MARSType type, bool value)
    {
        m_nType = MARSType.MRSTY_BOOL;
        m_boolValue = value;
    }

    public Mars(MARSType type, int value)
    {
        m_nType = MARSType.MRSTY_INT;
        m_intValue = value;
    }

    public Mars(MARSType type, Int64 value)
    {
        m_nType = MARSType.MRSTY_LONG;
        m_int64Value = value;
    }

    public Mars(MARSType type, float value)
    {
        m_nType = MARSType.MRSTY_FLOAT;
        m_floatValue = value;
    }

    public Mars(MARSType type, double value)
    {
        m_nType = MARSType.MRSTY_DOUBLE;
        m_doubleValue = value;
    }

    public Mars(MARSType type, byte[] value)
    {
        m_nType = MARSType.MRSTY_UTF8STR;
        InnerSetUtf8Str(value);
    }

    /// <summary>
    /// Stores the UTF-8 encoding, so GetUtf8Bytes later returns encoded bytes, for example two
    /// bytes for "é".
    /// </summary>
    public Mars(MARSType type, string value)
    {
        m_nType = MARSType.MRSTY_UTF8STR;
        InnerSetUtf8Str(Encoding.UTF8.GetBytes(value));
    }

    public Mars(MARSType type, GAMEID value)
    {
        m_nType = MARSType.MRSTY_OBJECT;
        m_objValue = value;
    }

    override public MARSType GetType()
    {
        return m_nType;
    }
    
    /// <summary>
    /// MRSTY_BOOL counts as neither integer nor real, though the numeric getters still turn it into
    /// 1 or 0.
    /// </summary>
    override public bool IsInteger()
    {
        return m_nType == MARSType.MRSTY_INT || m_nType == MARSType.MRSTY_LONG;
    }

    override public bool IsReal()
    {
        return m_nType == MARSType.MRSTY_FLOAT || m_nType == MARSType.MRSTY_DOUBLE;
    }
    
    override public bool IsNumber()
    {
        return this.IsInteger() || this.IsReal();
    }

    /// <summary>
    /// Only bool and integer kinds convert; floats, doubles, strings and objects give false even
    /// when nonzero.
    /// </summary>
    override public bool GetBool()
    {
        switch (m_nType) {
            case MARSType.MRSTY_BOOL:
                return m_boolValue;
            case MARSType.MRSTY_INT:
                return m_intValue != 0;
            case MARSType.MRSTY_LONG:
                return m_int64Value != 0;
        }

        return false;
    }

    override public int GetInt()
    {
        switch (m_nType) {
            case MARSType.MRSTY_BOOL:
                return Convert.ToInt32(m_boolValue);
            case MARSType.MRSTY_INT:
                return m_intValue;
            case MARSType.MRSTY_LONG:
                // Casts truncate: a long keeps its low 32 bits in an unchecked context, and 2.9 or
                // -2.9 becomes 2 or -2.
                return (int)m_int64Value;
            case MARSType.MRSTY_FLOAT:
                return (int)m_floatValue;
            case MARSType.MRSTY_DOUBLE:
                return (int)m_doubleValue;
        }

        return 0;
    }

    override public Int64 GetLong()
    {
        switch (m_nType) {
            case MARSType.MRSTY_BOOL:
                return Convert.ToInt64(m_boolValue);
            case MARSType.MRSTY_INT:
                return m_intValue;
            case MARSType.MRSTY_LONG:
                return m_int64Value;
            case MARSType.MRSTY_FLOAT:
                return (Int64)m_floatValue;
            case MARSType.MRSTY_DOUBLE:
                return (Int64)m_doubleValue;
        }

        return 0;
    }

    override public float GetFloat()
    {
        switch (m_nType) {
            case MARSType.MRSTY_BOOL:
                // A bool becomes 1 or 0 through Convert.ToInt16, then widens to float.
                return Convert.ToInt16(m_boolValue);
            case MARSType.MRSTY_INT:
                return m_intValue;
            case MARSType.MRSTY_LONG:
                return m_int64Value;
            case MARSType.MRSTY_FLOAT:
                return m_floatValue;
            case MARSType.MRSTY_DOUBLE:
                return (float)m_doubleValue;
        }

        return 0;
    }

    override public double GetDouble()
    {
        switch (m_nType) {
            case MARSType.MRSTY_BOOL:
                return Convert.ToDouble(m_boolValue);
            case MARSType.MRSTY_INT:
                return m_intValue;
            case MARSType.MRSTY_LONG:
                return m_int64Value;
            case MARSType.MRSTY_FLOAT:
                return m_floatValue;
            case MARSType.MRSTY_DOUBLE:
                return m_doubleValue;
        }

        return 0;
    }

    /// <summary>
    /// Returns the stored array itself, so changes the caller makes to it alter this value;
    /// non-string kinds give null, unlike GetUtf8String, which gives an empty string.
    /// </summary>
    override public byte[] GetUtf8Bytes()
    {
        if (m_nType != MARSType.MRSTY_UTF8STR)
            return null;

        return m_utf8strValue;
    }

    override public string GetUtf8String()
    {
        if (m_nType != MARSType.MRSTY_UTF8STR)
            return "";

        return Encoding.UTF8.GetString(m_utf8strValue);
    }

    override public GAMEID GetObject()
    {
        if (m_nType != MARSType.MRSTY_OBJECT)
            return GAMEID.zero;

        return m_objValue;
    }

    /// <summary>
    /// Resets the tag to MRSTY_NULL; other fields keep their data, but no getter reads them under
    /// this tag.
    /// </summary>
    override public void SetUnknown()
    {
        m_nType = MARSType.MRSTY_NULL;
        m_int64Value = 0;
    }
    
    override public void SetBool(bool val)
    {
        m_nType = MARSType.MRSTY_BOOL;
        m_boolValue = val;
    }
    
    override public void SetInt(int val)
    {
        m_nType = MARSType.MRSTY_INT;
        m_intValue = val;
    }

    override public void SetLong(Int64 val)
    {
        m_nType = MARSType.MRSTY_LONG;
        m_int64Value = val;
    }

    override public void SetFloat(float val)
    {
        m_nType = MARSType.MRSTY_FLOAT;
        m_floatValue = val;
    }
    
    override public void SetDouble(double val)
    {
        m_nType = MARSType.MRSTY_DOUBLE;
        m_doubleValue = val;
    }
    
    override public void SetUtf8Bytes(byte[] val)
    {
        m_nType = MARSType.MRSTY_UTF8STR;
        InnerSetUtf8Str(val);
    }

    override public void SetUtf8String(string val)
    {
        m_nType = MARSType.MRSTY_UTF8STR;
        InnerSetUtf8Str(Encoding.UTF8.GetBytes(val));
    }

    override public void SetObject(GAMEID val)
    {
        m_nType = MARSType.MRSTY_OBJECT;
        m_objValue = new GAMEID(val);
    }

    /// <summary>
    /// Same tag-driven copy as the copying constructor, except that the object value is rebuilt
    /// with new GAMEID.
    /// </summary>
    override public void Assign(IMars src)
    {
        this.m_nType = src.GetType();
        
        switch (m_nType) {
            case MARSType.MRSTY_BOOL:
                m_boolValue = src.GetBool();
                break;
            case MARSType.MRSTY_INT:
                m_intValue = src.GetInt();
                break;
            case MARSType.MRSTY_LONG:
                m_int64Value = src.GetLong();
                break;
            case MARSType.MRSTY_FLOAT:
                m_floatValue = src.GetFloat();
                break;
            case MARSType.MRSTY_DOUBLE:
                m_doubleValue = src.GetDouble();
                break;
            case MARSType.MRSTY_UTF8STR:
                InnerSetUtf8Str(src.GetUtf8Bytes());
                break;
            case MARSType.MRSTY_OBJECT:
                m_objValue = new GAMEID(src.GetObject());
                break;
        }
    }

    /// <summary>
    /// Clones the input so later edits to the caller's array don't reach the stored string.
    /// </summary>
    private void InnerSetUtf8Str(byte[] val)
    {
        m_utf8strValue = (byte[])val.Clone();
    }
}
