/*
 * Parses INI-style text held in a byte array into sections and key/value items, then answers
 * lookups by section name or by index. LoadFormString clears the previous result and calls Build,
 * which walks the bytes once and writes NUL bytes in place to end each name and value. Build
 * records only byte offsets into the kept buffer, so every getter reads its text back out of
 * m_pBuffer. Items sit in one flat list, and each section owns the contiguous run that starts at
 * its nItemStart. Lookups compare a hash first and then the text, scanning linearly and returning
 * the first match.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

public class IniReader
{
    public IniReader()
    {
        m_pBuffer = null; 
        m_nLength = 0;
        m_Sections = new List<section_t>();
        m_Items = new List<item_t>();
    }

    /// <summary>
    /// Only the name is stored; nothing here reads a file, so the text must still be supplied
    /// through LoadFormString.
    /// </summary>
    public IniReader(string filename)
    {
        this.m_strFileName = filename;
        m_pBuffer = null;
        m_nLength = 0;
        m_Sections = new List<section_t>();
        m_Items = new List<item_t>();
    }

    public void Release() 
    {

    }
    
    public void SetFileName(string filename)
    {
        this.m_strFileName = filename;
    }

    public string GetFileName()
    {
        return this.m_strFileName;
    }

    /// <summary>
    /// nNamePos is a byte offset into m_pBuffer. The section's items are m_Items[nItemStart]
    /// through m_Items[nItemStart + nItemCount - 1].
    /// </summary>
    private class section_t
    {
        public uint nNamePos;
        public uint nHash;
        public uint nItemStart;
        public uint nItemCount;
    };

    /// <summary>
    /// Both positions are byte offsets into m_pBuffer. An item with no '=' has nValuePos at the
    /// buffer's final NUL, so its value reads as an empty string.
    /// </summary>
    private class item_t
    {
        public uint nNamePos;
        public uint nHash;
        public uint nValuePos;
    };

    /// <summary>
    /// Any earlier parse is dropped before Build runs, so a reader holds one text at a time. If the
    /// array already ends in a 0 byte, Build parses that very array and keeps it, writing NULs into
    /// it; otherwise it works on a terminated copy. An empty array succeeds and yields no sections.
    /// </summary>
    public bool LoadFormString(byte[] str)
    {
        if (m_pBuffer != null)
        {
            m_pBuffer = null;
            m_nLength = 0;
        }

        m_Sections.Clear();
        m_Items.Clear();

        return Build(str, (uint)str.Length);
    }

    public bool CreateHashIndex() { return false; }

    public bool FindSection(string section)
    {
        section_t pSection = GetSection(section);
        if (pSection == null)
            return false;

        return true;
    }

    /// <summary>
    /// Uses the same match rule as GetSection but compares raw UTF-8 bytes through
    /// StaticFunc.IsEqual, and it yields the position in m_Sections for the index-based getters.
    /// index is 0 on a miss as well, so the return value must be checked.
    /// </summary>
    public unsafe bool FindSectionIndex(string section, out uint index)
    {
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(section);
        uint nHashCode = InLine.GetHashValue(buffer);

        int count = m_Sections.Count;
        for (int i = 0; i < count; i++)
        {
            byte[] buf = null;
            fixed (byte* p = m_pBuffer)
            {
                buf = InLine.StrGetBytes(p + m_Sections[i].nNamePos);
            }

            if (m_Sections[i].nHash == nHashCode
                && StaticFunc.IsEqual(buf, buffer))
            {
                index = (uint)i;
                return true;
            }
        }

        index = 0;
        return false;
    }
    /// <summary>
    /// GetItem finds the key, and the section's run is then scanned for that same object to turn it
    /// into an index relative to nItemStart. For example, with nItemStart 5 and the match at
    /// m_Items[7], item_index is 2. With duplicate keys, this is the first one.
    /// </summary>
    public bool FindSectionItemIndex(uint sect_index, string key, out uint item_index)
    {
        if ( sect_index >= m_Sections.Count)
        {
            item_index = 0;
            return false;
        }

        section_t pSection = m_Sections[(int)sect_index];

        item_t pItem = GetItem(pSection, key);
        if (pItem == null)
        {
            item_index = 0;
            return false;
        }

        for (int i = 0; i < pSection.nItemCount; i++)
        {
            if (pItem == m_Items[(int)(pSection.nItemStart + i)])
            {
                item_index = (uint)i;
                return true;
            }
        }

        item_index = 0;
        return false;
    }
    public uint GetSectionCount()
    {
        return (uint)m_Sections.Count;
    }
    /// <summary>
    /// There is no range check here: index must be below GetSectionCount, or the list indexer
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public unsafe string GetSectionByIndex(uint index)
    {
        fixed (byte* p = m_pBuffer)
        {
            return InLine.StrGetString(p + m_Sections[(int)index].nNamePos);
        }
    }
    public unsafe uint GetSectionList(IMarsList result)
    {
        result.Clear();

        int count = m_Sections.Count;
        fixed (byte* p = m_pBuffer)
        {
            for (int i = 0; i < count; i++)
            {
                result.IncUtf8Bytes(InLine.StrGetBytes( p + m_Sections[i].nNamePos));
            }
        }

        return result.GetCount();
    }
    public uint GetSectionItemCount(uint sect_index)
    {
        if (sect_index >= m_Sections.Count)
        {
            return 0;
        }
        section_t pSection = m_Sections[(int)sect_index];
        if (pSection == null)
        {
            return 0;
        }

        return pSection.nItemCount;
    }
    /// <summary>
    /// Every bad index returns an empty string, which cannot be told apart from a real empty key
    /// such as the one on a line "=x".
    /// </summary>
    public unsafe string GetSectionItemKey(uint sect_index, uint item_index)
    {
        if (sect_index >= m_Sections.Count)
        {
            return "";
        }
        section_t pSection = m_Sections[(int)sect_index];
        if (pSection == null)
        {
            return "";
        }

        if (item_index >= pSection.nItemCount)
        {
            return "";
        }
        item_t pItem = m_Items[(int)(pSection.nItemStart + item_index)];
        if (pItem == null)
        {
            return "";
        }

        fixed (byte* p = m_pBuffer)
        {
            return InLine.StrGetString(p + pItem.nNamePos);
        }
    }
    /// <summary>
    /// An item written without '=' returns the empty string, because its value offset points at the
    /// buffer's final NUL.
    /// </summary>
    public unsafe string GetSectionItemValue(uint sect_index, uint item_index)
    {
        if (sect_index >= m_Sections.Count)
        {
            return "";
        }
        section_t pSection = m_Sections[(int)sect_index];

        if (item_index >= pSection.nItemCount)
        {
            return "";
        }
        item_t pItem = m_Items[(int)(pSection.nItemStart + item_index)];
        if (pItem == null)
        {
            return "";
        }

        fixed (byte* p = m_pBuffer)
        {
            return InLine.StrGetString(p + pItem.nValuePos);
        }
    }
    public bool FindItem(string section, string key)
    {
        section_t pSection = GetSection(section);
        if (pSection == null)
            return false;

        item_t pItem = GetItem(pSection, key);
        if (pItem == null)
            return false;

        return true;
    }
    public uint GetItemCount(string section)
    {
        section_t pSection = GetSection(section);
        if (pSection == null)
        {
            return 0;
        }

        return pSection.nItemCount;
    }
    public unsafe uint GetItemList(string section, IMarsList result)
    {
        result.Clear();

        section_t pSection = GetSection(section);
        if (pSection == null)
        {
            return 0;
        }

        uint nEnd = pSection.nItemStart + pSection.nItemCount;
        fixed (byte* p = m_pBuffer)
        {
            for (uint i = pSection.nItemStart; i < nEnd; i++)
            {
                result.IncUtf8Bytes(InLine.StrGetBytes(p + m_Items[(int)i].nNamePos));
            }
        }

        return result.GetCount();
    }
    /// <summary>
    /// Collects the value of every item in the section whose key equals key, in file order. A key
    /// repeated on several lines yields all its values here, while the single-key getters return
    /// only the first.
    /// </summary>
    public unsafe uint GetItemValueList(string section, string key, IMarsList result)
    {
        result.Clear();

        section_t pSection = GetSection(section);
        if (pSection == null)
        {
            return 0;
        }
        uint nEnd = pSection.nItemStart + pSection.nItemCount;
        for (uint i = pSection.nItemStart; i < nEnd; i++)
        {
            fixed (byte* p = m_pBuffer)
            {
                string strKey = InLine.StrGetString(p + m_Items[(int)i].nNamePos);
                if (strKey == key)
                {
                    result.IncUtf8Bytes(InLine.StrGetBytes(p + m_Items[(int)i].nValuePos));
                }
            }
        }

        return result.GetCount();
    }
    /// <summary>
    /// int.Parse uses the current culture and throws FormatException when the value is not a whole
    /// number, including the empty value of a line without '='. Only a missing section or key
    /// yields def.
    /// </summary>
    public int ReadInteger(string section, string key, int def)
    {
        string buffer = GetData(section, key);
        if (buffer != null)
        {
            return int.Parse(buffer);
        }
        return def;
    }
    /// <summary>
    /// value and the return value are the same string, and both are null when the section or key is
    /// absent.
    /// </summary>
    public string ReadString(string section, string key, out string value)
    {
        value = GetData(section, key);
        return value;
    }
    public string ReadString(string section, string key, string def)
    {
        string szValue = GetData(section, key);
        if (szValue != null)
        {
            return szValue;
        }

        return def;
    }
    /// <summary>
    /// Parsing uses the invariant culture, so "1.5" is read with a dot as the decimal separator on
    /// every machine. Text that is not a number throws FormatException.
    /// </summary>
    public float ReadFloat(string section, string key, float def)
    {
        string buffer = GetData(section, key);
        if (buffer != null)
        {
            return float.Parse(buffer, System.Globalization.CultureInfo.InvariantCulture);
        }

        return def;
    }
    /// <summary>
    /// The index overloads skip the search for the section name but still search for the key inside
    /// that section; an out-of-range index returns def.
    /// </summary>
    public unsafe int ReadInteger(uint sect_index, string key, int def)
    {
        if (sect_index >= m_Sections.Count)
        {
            return def;
        }

        section_t pSection = m_Sections[(int)sect_index];
        item_t pItem = GetItem(pSection, key);
        if (pItem == null)
        {
            return def;
        }
        fixed (byte* p = m_pBuffer)
        {
            string val = InLine.StrGetString(p + pItem.nValuePos);
            return int.Parse(val);
        }
    }
    public unsafe string ReadString(uint sect_index, string key, out string value)
    {
        if (sect_index >= m_Sections.Count)
        {
            value = null;
            return value;
        }

        section_t pSection = m_Sections[(int)sect_index];

        item_t pItem = GetItem(pSection, key);
        if (pItem == null)
        {
            value = null;
            return value;
        }
        fixed (byte* p = m_pBuffer)
        {
            value = InLine.StrGetString(p + pItem.nValuePos);
        }
        return value;
    }
    public unsafe string ReadString(uint sect_index, string key, string def)
    {
        if (sect_index >= m_Sections.Count)
        {
            return def;
        }

        section_t pSection = m_Sections[(int)sect_index];
        item_t pItem = GetItem(pSection, key);
        if (pItem == null)
        {
            return def;
        }
        fixed (byte* p = m_pBuffer)
        {
            return InLine.StrGetString(p + pItem.nValuePos);
        }
    }
    public unsafe float ReadFloat(uint sect_index, string key, float def)
    {
        if (sect_index >= m_Sections.Count)
        {
            return def;
        }

        section_t pSection = m_Sections[(int)sect_index];

        item_t pItem = GetItem(pSection, key);
        if (pItem == null)
        {
            return def;
        }
        fixed (byte* p = m_pBuffer)
        {
            string buffer = InLine.StrGetString(p + pItem.nValuePos);

            return float.Parse(buffer, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Makes one pass over the bytes, keeping three pieces of state. token marks where the current
    /// line's text begins, nCount counts characters from there with leading spaces skipped, and
    /// equal holds the first '=' on the line. A newline, a carriage return or the first NUL
    /// finishes a line, while ']' opens a new section at once. Names and values are ended by NULs
    /// written into the buffer itself.
    /// </summary>
    private unsafe bool Build(byte[] buffer, uint buffer_size)
    {
        uint nCount = 0;
        bool bSection = false;
        section_t pSection = null;

        if (buffer_size == 0)
        {
            m_pBuffer = buffer;
            m_nLength = buffer_size;
            return true;
        }

        // LoadFormString passes the array's own length, so on that path this clamp changes
        // nothing.
        if (buffer_size > buffer.Length)
        {
            buffer_size = (uint)buffer.Length;
        }

        // A trailing NUL is required, because the unnamed section and valueless items point at
        // buffer_size - 1 and must read as empty strings. For the 3 bytes "a=1", the copy is
        // "a=1\0" and buffer_size becomes 4.
        if (buffer_size == 0 || buffer[buffer_size - 1] != 0)
        {
            byte[] terminated = new byte[buffer_size + 1];
            Array.Copy(buffer, terminated, buffer_size);
            buffer = terminated;
            buffer_size++;
        }

        fixed(byte* ptr = buffer)
        {
            byte* token = ptr;
            byte* equal = null;
            byte* end = ptr + buffer_size;

            for (byte* pCur = ptr; pCur < end; pCur++)
            {
                switch (*pCur)
                {
                    // The first NUL ends the last line, which is recorded as if a newline came.
                    case 0x00:
                        // Pulling end in stops the loop after this byte, so any text after an
                        // embedded NUL is ignored.
                        end = pCur + 1;
                        goto case 0x0A;
                    // A line is recorded when a newline arrives.
                    case 0x0A: // '\n'
                    case 0x0D: // '\r'
                        {
                            *pCur = 0;
                            // The byte that ended the line was just overwritten with NUL to close
                            // its text. Clearing bSection keeps a '[' left open without ']' from
                            // carrying into the next line.
                            bSection = false;
                            // Blank or whitespace-only lines are skipped. In a CRLF pair, the '\n'
                            // lands here because the '\r' already finished the line.
                            if (nCount == 0)
                                continue;
                            // A line whose first non-space character is ';', or that starts with
                            // "//", is a comment and produces no item.
                            if (';' == token[0])
                            {
                                nCount = 0;
                                equal = null;
                                continue;
                            }
                            if (nCount >= 2 && token[0] == '/' && token[1] == '/')
                            {
                                nCount = 0;
                                equal = null;
                                continue;
                            }
                            // Items that come before any header go into an unnamed section, whose
                            // name offset is the final NUL, so its name reads as empty.
                            if (pSection == null)
                            {
                                pSection = new section_t();
                                m_Sections.Add(pSection);
                                pSection.nNamePos = buffer_size - 1;
                                pSection.nHash = InLine.GetHashValue("");
                                pSection.nItemStart = (uint)m_Items.Count;
                                pSection.nItemCount = 0;
                            }
                            // Trailing spaces and 0x05 bytes are overwritten with NUL, working
                            // back from the line's end; tabs are not trimmed here. For "k = v  ",
                            // the two final spaces become NUL, leaving the value "v".
                            byte* ptr2 = token + nCount - 1;
                            while (ptr2 >= token)
                            {
                                if (*ptr2 == ' ' || *ptr2 == 0x05)
                                {
                                    *ptr2 = 0;
                                    ptr2--;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            item_t pItem = new item_t();
                            m_Items.Add(pItem);
                            // Without '=', the whole line is the key and the value is the empty
                            // string at the final NUL.
                            if (equal == null)
                            {
                                pItem.nNamePos = (uint)(token - ptr);
                                pItem.nHash = InLine.GetHashValue(InLine.StrGetBytes(token));
                                pItem.nValuePos = buffer_size - 1;
                            }
                            else
                            {
                                *equal = 0;
                                // The '=' was replaced by NUL, which splits the line in two.
                                // Spaces and tabs before it are cut from the key, and those after
                                // it are zeroed and skipped to find where the value starts. For
                                // "key = 1", the key is "key" and the value offset lands on '1'.
                                byte* namebegin = token;
                                ptr2 = equal - 1;
                                while (ptr2 >= namebegin)
                                {
                                    if (*ptr2 == ' ' || *ptr2 == '\t')
                                    {
                                        *ptr2 = 0;
                                        ptr2--;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                byte* valuebegin = equal + 1;
                                while (*valuebegin != 0)
                                {
                                    if (*valuebegin == ' ' || *valuebegin == '\t')
                                    {
                                        *valuebegin = 0;
                                        valuebegin++;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                pItem.nNamePos = (uint)(namebegin - ptr);
                                pItem.nHash = InLine.GetHashValue( InLine.StrGetBytes(namebegin) );
                                pItem.nValuePos = (uint)(valuebegin - ptr);
                            }
                            // The item belongs to the most recent section. Because items are
                            // appended in order, that section's run stays contiguous.
                            pSection.nItemCount++;
                            nCount = 0;
                            equal = null;
                            continue;
                        }

                    // Only the first '=' splits the line, so in "a=b=c" the key is "a" and the
                    // value is "b=c".
                    case 0x3D: // '='
                        if (equal == null)
                        {
                            equal = pCur;
                        }
                        break;

                    // '[' starts a header only as the first non-space character; anywhere else it
                    // is ordinary text. nCount stays 0, so spaces right after '[' are skipped and
                    // the name starts at the next counted character.
                    case 0x5B: // '['
                        if (nCount == 0)
                        {
                            bSection = true;
                            *pCur = 0;
                            token = pCur + 1;
                            continue;
                        }
                        break;

                    // A ']' with no open '[' on this line is ordinary text. Otherwise a new
                    // section starts at the current end of m_Items, and its name keeps any
                    // trailing spaces, so "[a ]" is named "a ". Text after ']' on the same line
                    // starts a fresh token and becomes an item of the new section.
                    case 0x5D: // ']'
                        if (!bSection)
                        {
                            break;
                        }

                        *pCur = 0;
                        pSection = new section_t();
                        m_Sections.Add(pSection);
                        pSection.nNamePos = (uint)(token - ptr);
                        pSection.nHash = InLine.GetHashValue( InLine.StrGetBytes(token) );
                        pSection.nItemStart = (uint)m_Items.Count;
                        pSection.nItemCount = 0;
                        nCount = 0;
                        equal = null;
                        bSection = false;
                        continue;

                    // Leading spaces and 0x05 bytes are skipped without starting a token. A
                    // leading tab is not skipped, so it becomes part of the key.
                    case 0x05:
                    case 0x20: // ' '
                        //空格
                        if (nCount == 0)
                            continue;
                        break;

                    default:
                        break;
                }

                if (0 == nCount)
                {
                    token = pCur;
                }

                nCount++;
            }
        }

        // The buffer that was actually parsed, copy or original, is kept, because every offset
        // recorded above points into it.
        m_pBuffer = buffer;
        m_nLength = buffer_size;

        return true;
    }

    /// <summary>
    /// Serves the name-based Read methods: null means the section or key is missing, while a key
    /// without '=' yields an empty string.
    /// </summary>
    private unsafe string GetData(string section, string key)
    {
        section_t pSection = GetSection(section);
        if (pSection == null)
            return null;

        item_t pItem = GetItem(pSection, key);
        if (pItem == null)
            return null;

        fixed (byte* p = m_pBuffer)
        {
            return InLine.StrGetString(p + pItem.nValuePos);
        }
    }

    /// <summary>
    /// Sections are compared by hash first and then by decoded text. A repeated header name creates
    /// a separate section, but only the first is ever returned here. With no sections, the name is
    /// not even hashed.
    /// </summary>
    private unsafe section_t GetSection(string name)
    {
        int nendpos = m_Sections.Count;
        if (nendpos == 0)
            return null;

        byte[] nametemp = System.Text.Encoding.UTF8.GetBytes(name);
        uint nHashCode = InLine.GetHashValue(nametemp);

        fixed (byte* p = m_pBuffer)
        {
            for (int i = 0; i < nendpos;i++ )
            {
                string str = InLine.StrGetString(p + m_Sections[i].nNamePos);
                if (m_Sections[i].nHash == nHashCode && str == name)
                {
                    return m_Sections[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Searches only this section's run of m_Items, so the same key under another section never
    /// matches; with duplicate keys, the first line wins.
    /// </summary>
    private unsafe item_t GetItem(section_t pSection, string name)
    {
        uint nEnd = pSection.nItemStart + pSection.nItemCount;
        byte[] nametemp = System.Text.Encoding.UTF8.GetBytes(name);
        uint nHashCode = InLine.GetHashValue(nametemp);

        fixed (byte* p = m_pBuffer)
        {
            for (int i = (int)pSection.nItemStart; i < nEnd; i++)
            {
                string str = InLine.StrGetString(p + m_Items[i].nNamePos);
                if (m_Items[i].nHash == nHashCode && str == name)
                {
                    return m_Items[i];
                }
            }
        }
        return null;
    }

    string m_strFileName;
    /// <summary>
    /// Holds the parsed text with NULs written in. Every nNamePos and nValuePos is an offset into
    /// this array, so it cannot be replaced without rebuilding both lists.
    /// </summary>
    byte[] m_pBuffer;
    uint m_nLength;
    List<section_t> m_Sections;
    List<item_t> m_Items;
};
