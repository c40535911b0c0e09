/*
 * Stores an ordered, growable sequence of tagged values, each a var_data_t whose nType says which
 * of its fields holds the data. Entries are added only at the end through the Inc methods, each of
 * which doubles the backing array when it is full, then read back by index with conversions
 * between numeric kinds and defaults for out-of-range indexes. Copying from another list, by the
 * copy constructor, Concat or Append, runs through InnerAppend, which reads each source entry's
 * type and re-adds it with the matching Inc call. Clear keeps the allocated array and only resets
 * the count.
 */
using System;
using System.Collections.Generic;
using System.Text;

#pragma warning disable 169
#pragma warning disable 649

public class MarsList : IMarsList
{
    /// <summary>
    /// Number of entries in use; every getter treats indexes at or beyond it as absent.
    /// </summary>
    private UInt32 m_nSize;
    /// <summary>
    /// Length of m_pData, kept equal to it after each growth.
    /// </summary>
    private UInt32 m_nCapacity;
    private var_data_t[] m_pData;

    //栈缓存的大小
    const Int32 STACK_SIZE = 8;

    //字符串缓存的大小
    const Int32 BUFFER_SIZE = 64;

    /// <summary>
    /// One list entry; only the field matching nType is meaningful, and other fields may still hold
    /// data from an entry that Clear discarded.
    /// </summary>
    public struct var_data_t
    {
        public MARSType nType;
        public bool boolValue;
        public Int32 intValue;
        public Int64 int64Value;
        public float floatValue;
        public double doubleValue;
        public byte[] utf8strValue;
        public GAMEID objValue;
    }

    public MarsList() {
        m_nSize = 0;
        m_nCapacity = STACK_SIZE;
        m_pData = new var_data_t[STACK_SIZE];
    }

    /// <summary>
    /// Starts from the default 8-slot array and appends every entry of src, growing as needed.
    /// </summary>
    public MarsList(MarsList src) 
    {
        m_nSize = 0;
        m_nCapacity = STACK_SIZE;
        m_pData = new var_data_t[STACK_SIZE];

        this.InnerAppend(src, 0, src.GetCount());
    }
    
    /// <summary>
    /// The end is fixed at the source count before copying, so concatenating a list with itself
    /// duplicates its entries once instead of looping.
    /// </summary>
    override public bool Concat(IMarsList src) 
    {
        this.InnerAppend(src, 0, src.GetCount());

        return true;
    }

    /// <summary>
    /// Appends src entries [start, start + count); with 5 entries, start 2 and count 3 copies
    /// indexes 2 to 4, while count 4 or start 5 returns false with nothing added. A start of 0 on
    /// an empty source also fails, even with count 0.
    /// </summary>
    override public bool Append(IMarsList src, UInt32 start, UInt32 count) 
    {
        if (start >= src.GetCount()) 
            return false;

        var end = start + count;
        if (end > src.GetCount())
            return false;

        this.InnerAppend(src, start, end);
        return true;
    }

    /// <summary>
    /// Keeps capacity and the old entries; the next appends overwrite slots from index 0.
    /// </summary>
    override public void Clear() 
    {
        m_nSize = 0;
    }
    
    override public bool IsEmpty() 
    {
        return m_nSize == 0;
    }

    override public UInt32 GetCount() 
    {
        return m_nSize;
    }

    /// <summary>
    /// Out-of-range indexes report MRSTY_NULL, which InnerAppend's switch then skips.
    /// </summary>
    override public MARSType GetType(UInt32 index) 
    {
        if (index >= m_nSize)
            return MARSType.MRSTY_NULL;

        return m_pData[index].nType;
    }

    override public bool IncBool(bool val) 
    {
        // Growth doubles capacity: the ninth append to a fresh list finds 8 of 8 slots used,
        // copies them into a 16-slot array and writes slot 8.
        if (m_nSize >= m_nCapacity) { //内存不够了，需要扩展
            UInt32 newcap = m_nCapacity * 2;
            var_data_t[] pData = new var_data_t[newcap];
            m_pData.CopyTo(pData, 0);
            m_pData = pData;

            m_nCapacity = newcap;
        }

        m_pData[m_nSize].nType = MARSType.MRSTY_BOOL;
        m_pData[m_nSize].boolValue = val;
        m_nSize++;

        return true;
    }
    
    override public bool IncInt(Int32 val) 
    {
        if (m_nSize >= m_nCapacity) { //内存不够了，需要扩展
            UInt32 newcap = m_nCapacity * 2;
            var_data_t[] pData = new var_data_t[newcap];
            m_pData.CopyTo(pData, 0);
            m_pData = pData;

            m_nCapacity = newcap;
        }

        m_pData[m_nSize].nType = MARSType.MRSTY_INT;
        m_pData[m_nSize].intValue = val;
        m_nSize++;

        return true;
    }
    
    override public bool IncLong(Int64 val) 
    {
        if (m_nSize >= m_nCapacity) { //内存不够了，需要扩展
            UInt32 newcap = m_nCapacity * 2;
            var_data_t[] pData = new var_data_t[newcap];
            m_pData.CopyTo(pData, 0);
            m_pData = pData;

            m_nCapacity = newcap;
        }

        m_pData[m_nSize].nType = MARSType.MRSTY_LONG;
        m_pData[m_nSize].int64Value = val;
        m_nSize++;

        return true;
    }

    override public bool IncFloat(float val) 
    {
        if (m_nSize >= m_nCapacity) { //内存不够了，需要扩展
            UInt32 newcap = m_nCapacity * 2;
            var_data_t[] pData = new var_data_t[newcap];
            m_pData.CopyTo(pData, 0);
            m_pData = pData;

            m_nCapacity = newcap;
        }

        m_pData[m_nSize].nType = MARSType.MRSTY_FLOAT;
        m_pData[m_nSize].floatValue = val;
        m_nSize++;

        return true;
    }
    
    override public bool IncDouble(double val) 
    {
        if (m_nSize >= m_nCapacity) { //内存不够了，需要扩展
            UInt32 newcap = m_nCapacity * 2;
            var_data_t[] pData = new var_data_t[newcap];
            m_pData.CopyTo(pData, 0);
            m_pData = pData;

            m_nCapacity = newcap;
        }

        m_pData[m_nSize].nType = MARSType.MRSTY_DOUBLE;
        m_pData[m_nSize].doubleValue = val;
        m_nSize++;

        return true;
    }
    
    /// <summary>
    /// Copies the bytes into a new array before storing, so the caller can reuse val without
    /// changing the entry.
    /// </summary>
    override public bool IncUtf8Bytes(byte[] val) 
    {
        UInt32 len = (UInt32)val.Length;
        byte[] value = new byte[len];

        val.CopyTo(value, 0);

        if (m_nSize >= m_nCapacity) { //内存不够了，需要扩展
            UInt32 newcap = m_nCapacity * 2;
            var_data_t[] pData = new var_data_t[newcap];
            m_pData.CopyTo(pData, 0);
            m_pData = pData;

            m_nCapacity = newcap;
        }

        m_pData[m_nSize].nType = MARSType.MRSTY_UTF8STR;
        m_pData[m_nSize].utf8strValue = value;
        m_nSize++;

        return true;
    }
    
    override public bool IncUtf8String(string val) 
    {
        // Encodes to UTF-8 and stores a separate copy of those bytes, so the entry holds bytes,
        // not the string.
        byte[] tmp = Encoding.UTF8.GetBytes(val);
        UInt32 len = (UInt32)tmp.Length;
        byte[] value = new byte[len];

        tmp.CopyTo(value, 0);

        if (m_nSize >= m_nCapacity) { //内存不够了，需要扩展
            UInt32 newcap = m_nCapacity * 2;
            var_data_t[] pData = new var_data_t[newcap];
            m_pData.CopyTo(pData, 0);
            m_pData = pData;

            m_nCapacity = newcap;
        }

        m_pData[m_nSize].nType = MARSType.MRSTY_UTF8STR;
        m_pData[m_nSize].utf8strValue = value;
        m_nSize++;

        return true;
    }

    override public bool IncObject(GAMEID val) 
    {
        if (m_nSize >= m_nCapacity) { //内存不够了，需要扩展
            UInt32 newcap = m_nCapacity * 2;
            var_data_t[] pData = new var_data_t[newcap];
            m_pData.CopyTo(pData, 0);
            m_pData = pData;

            m_nCapacity = newcap;
        }

        m_pData[m_nSize].nType = MARSType.MRSTY_OBJECT;
        // Stores val as given, without building a new GAMEID as Mars.SetObject does.
        m_pData[m_nSize].objValue = val;
        m_nSize++;

        return true;
    }

    override public bool GetBool(UInt32 index) 
    {
        if (index >= m_nSize)
            return false;

        // As in Mars, only bool and integer entries convert; other kinds fall through to false.
        switch (m_pData[index].nType) {
            case MARSType.MRSTY_BOOL:
                return m_pData[index].boolValue;
            case MARSType.MRSTY_INT:
                return m_pData[index].intValue != 0;
            case MARSType.MRSTY_LONG:
                return m_pData[index].int64Value != 0;
        }

        return false;
    }
    
    override public Int32 GetInt(UInt32 index) 
    {
        if (index >= m_nSize)
            return 0;

        switch (m_pData[index].nType) {
            case MARSType.MRSTY_BOOL:
                return Convert.ToInt32(m_pData[index].boolValue);
            case MARSType.MRSTY_INT:
                return m_pData[index].intValue;
            case MARSType.MRSTY_LONG:
                // Casts truncate: a long keeps its low 32 bits in an unchecked context, and a
                // float or double drops its fraction toward zero.
                return (int)m_pData[index].int64Value;
            case MARSType.MRSTY_FLOAT:
                return (int)m_pData[index].floatValue;
            case MARSType.MRSTY_DOUBLE:
                return (int)m_pData[index].doubleValue;
        }

        return 0;
    }
    
    override public Int64 GetLong(UInt32 index) 
    {
        if (index >= m_nSize)
            return 0;

        switch (m_pData[index].nType) {
            case MARSType.MRSTY_BOOL:
                return Convert.ToInt64(m_pData[index].boolValue);
            case MARSType.MRSTY_INT:
                return m_pData[index].intValue;
            case MARSType.MRSTY_LONG:
                return m_pData[index].int64Value;
            case MARSType.MRSTY_FLOAT:
                return (Int64)m_pData[index].floatValue;
            case MARSType.MRSTY_DOUBLE:
                return (Int64)m_pData[index].doubleValue;
        }

        return 0;
    }
    
    override public float GetFloat(UInt32 index) 
    {
        if (index >= m_nSize)
            return 0;

        switch (m_pData[index].nType) {
            case MARSType.MRSTY_BOOL:
                // A bool converts to 1 or 0 before widening to float.
                return Convert.ToInt32(m_pData[index].boolValue);
            case MARSType.MRSTY_INT:
                return m_pData[index].intValue;
            case MARSType.MRSTY_LONG:
                return m_pData[index].int64Value;
            case MARSType.MRSTY_FLOAT:
                return m_pData[index].floatValue;
            case MARSType.MRSTY_DOUBLE:
                return (float)m_pData[index].doubleValue;
        }

        return 0;
    }
    
    /// <summary>
    /// Every numeric kind widens to double exactly, except long values beyond 2^53, which round.
    /// </summary>
    override public double GetDouble(UInt32 index) 
    {
        if (index >= m_nSize)
            return 0;

        switch (m_pData[index].nType) {
            case MARSType.MRSTY_BOOL:
                return Convert.ToDouble(m_pData[index].boolValue);
            case MARSType.MRSTY_INT:
                return m_pData[index].intValue;
            case MARSType.MRSTY_LONG:
                return m_pData[index].int64Value;
            case MARSType.MRSTY_FLOAT:
                return m_pData[index].floatValue;
            case MARSType.MRSTY_DOUBLE:
                return m_pData[index].doubleValue;
        }
        
        return 0;
    }

    /// <summary>
    /// Out-of-range or non-string entries give a new empty array rather than null; a string entry
    /// returns the stored array itself, so edits by the caller change the list.
    /// </summary>
    override public byte[] GetUtf8Bytes(UInt32 index) 
    {
        if (index >= m_nSize)
            return new byte[0];

        if (m_pData[index].nType != MARSType.MRSTY_UTF8STR)
            return new byte[0];

        return m_pData[index].utf8strValue;
    }

    override public string GetUtf8String(UInt32 index) 
    {
        if (index >= m_nSize)
            return "";

        if (m_pData[index].nType != MARSType.MRSTY_UTF8STR)
            return "";

        return Encoding.UTF8.GetString(m_pData[index].utf8strValue);
    }

    /// <summary>
    /// Missing or non-object entries give a GAMEID built from (0, 0).
    /// </summary>
    override public GAMEID GetObject(UInt32 index) 
    {
        if (index >= m_nSize)
            return new GAMEID(0, 0);

        if (m_pData[index].nType != MARSType.MRSTY_OBJECT)
            return new GAMEID(0, 0);

        return m_pData[index].objValue;
    }

    /// <summary>
    /// Copies the half-open range [start, end) by re-adding each entry with the Inc call for its
    /// type, so strings are copied again; a type not listed in the switch adds nothing, leaving
    /// this list shorter than the range.
    /// </summary>
    private void InnerAppend(IMarsList src, UInt32 start, UInt32 end) 
    {
        if (start >= end)
            return;

        for (UInt32 i = start; i < end; i++) {
            switch (src.GetType(i)) {
                case MARSType.MRSTY_BOOL:
                    this.IncBool(src.GetBool(i));
                    break;
                case MARSType.MRSTY_INT:
                    this.IncInt(src.GetInt(i));
                    break;
                case MARSType.MRSTY_LONG:
                    this.IncLong(src.GetLong(i));
                    break;
                case MARSType.MRSTY_FLOAT:
                    this.IncFloat(src.GetFloat(i));
                    break;
                case MARSType.MRSTY_DOUBLE:
                    this.IncDouble(src.GetDouble(i));
                    break;
                case MARSType.MRSTY_UTF8STR:
                    this.IncUtf8Bytes(src.GetUtf8Bytes(i));
                    break;
                case MARSType.MRSTY_OBJECT:
                    this.IncObject(src.GetObject(i));
                    break;
            }
        }
    }
}
