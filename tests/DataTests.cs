/*
 * Exercises a scripting value type with its list and table containers, an INI text reader, a
 * binary writer and reader pair with struct byte conversion, and numeric, string and array
 * comparison helpers, all as xUnit facts. Each test builds data through one API and reads it back
 * through another. The asserted numbers therefore record the contracts other code relies on:
 * conversion between value kinds, append bounds, duplicate-key order, parsing rules and the exact
 * byte layout of the stream. The tests share no state; only the culture check changes a
 * thread-wide setting, and it restores it in a finally block.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Xunit;

public class ValueTests
{
    [Fact]
    public void Job03_ScriptValues()
    {
        // A value built as MRSTY_DOUBLE reports real and number but not integer, and 2.5 narrows
        // to float exactly.
        Mars value = new Mars(MARSType.MRSTY_DOUBLE, 2.5);
        Assert.True(value.IsReal() && value.IsNumber() && !value.IsInteger());
        Assert.Equal(2.5f, value.GetFloat());
        // The copy constructor takes the value rather than sharing it: after the source becomes a
        // string, the copy still reads 2.5. Assign then copies the string across.
        Mars copy = new Mars(value);
        value.SetUtf8String("abc");
        Assert.Equal(2.5, copy.GetDouble());
        copy.Assign(value);
        Assert.Equal("abc", copy.GetUtf8String());

        // The + operators append to the same list.
        IMarsList list = new MarsList();
        // Ten operands but nine elements, since list is the start: bool, then byte and uint both
        // stored as INT, long as LONG, float as FLOAT, then double, string, char array and byte
        // array. The char and byte arrays both read back as UTF-8 strings at indexes 7 and 8.
        IMarsList same = list + true + (byte)2 + 3u + 4L + 1.5f + 2.5 + "s" + new[] { 'c' } + new byte[] { 65 };
        Assert.Same(list, same);
        Assert.Equal(9u, list.GetCount());
        Assert.Equal(new[] { MARSType.MRSTY_BOOL, MARSType.MRSTY_INT, MARSType.MRSTY_INT, MARSType.MRSTY_LONG, MARSType.MRSTY_FLOAT },
            new[] { list.GetType(0), list.GetType(1), list.GetType(2), list.GetType(3), list.GetType(4) });
        Assert.Equal("c", list.GetUtf8String(7));
        Assert.Equal("A", list.GetUtf8String(8));
        // Adding a list to a list appends its elements, so the one-element list puts 9 at index 9.
        list = list + (new MarsList() + 9);
        Assert.Equal(9, list.GetInt(9));

        MarsTable table = new MarsTable();
        table.Add("hp", new Mars(MARSType.MRSTY_INT, 1));
        // hp is fetched before Assign, yet reads 2 afterwards, so Assign on an existing key
        // updates the value the table already holds. Assign on the missing key mp adds it, and
        // GetKeyList returns the key count, 2.
        IMars hp = table.GetValue("hp");
        table.Assign("hp", new Mars(MARSType.MRSTY_INT, 2));
        table.Assign("mp", new Mars(MARSType.MRSTY_INT, 3));
        Assert.Equal(2, hp.GetInt());
        Assert.True(table.Exist("mp"));
        Assert.Equal(2u, table.GetKeyList(new MarsList()));
    }

    [Fact]
    public void Mars_ConvertsBetweenKinds()
    {
        Mars value = new Mars();
        MarsList list = new MarsList();
        // 0x100000005 has bit 32 set and low bits 5. GetInt keeps the low 32 bits, so both the
        // value and the list element read 5.
        value.SetLong(0x100000005L);
        list.IncLong(0x100000005L);
        Assert.Equal(5, value.GetInt());        // a long keeps its low 32 bits
        Assert.Equal(5, list.GetInt(0));
        // Reals truncate toward zero: -2.9 gives -2 and 2.9f gives 2, not -3 or 3.
        value.SetDouble(-2.9);
        list.IncFloat(2.9f);
        Assert.Equal(-2, value.GetInt());       // a real is truncated
        Assert.Equal(2, list.GetInt(1));
        Assert.False(value.GetBool());          // a real is not a bool
        Assert.Equal("", value.GetUtf8String());  // nor a string
        Assert.Equal("", list.GetUtf8String(1));
        Assert.Null(value.GetUtf8Bytes());
        // A bool true reads as 1f through GetFloat, both standalone and in a list.
        value.SetBool(true);
        list.IncBool(true);
        Assert.Equal(1f, value.GetFloat());
        Assert.Equal(1f, list.GetFloat(2));
        // Even a numeric-looking string gives 0 from GetInt, so no text is parsed. A string also
        // gives GAMEID.zero from GetObject.
        value.SetUtf8String("7");
        Assert.Equal(0, value.GetInt());        // a string is not a number
        Assert.Equal(0, list.GetInt(99));       // nor is a missing element
        Assert.True(GAMEID.zero == value.GetObject());
    }

    [Fact]
    public void MarsList_GrowsAndAppendsInBounds()
    {
        MarsList list = new MarsList();
        // Twenty appends exercise growth; every element stays readable at its own index.
        for (int i = 0; i < 20; ++i)
        {
            list.IncInt(i);
        }
        Assert.Equal(20u, list.GetCount());
        Assert.Equal(19, list.GetInt(19));

        MarsList part = new MarsList();
        // Append(source, start, count) fails unless start plus count fits in the source's 20
        // elements. 20+1 and 18+3 overrun, while 18+2 ends exactly at 20 and copies 18 and 19. A
        // zero count from an empty list also returns false.
        Assert.False(part.Append(list, 20, 1));
        Assert.False(part.Append(list, 18, 3));
        Assert.True(part.Append(list, 18, 2));
        Assert.Equal(new[] { 18, 19 }, new[] { part.GetInt(0), part.GetInt(1) });
        Assert.False(part.Append(new MarsList(), 0, 0));
        part.Clear();
        Assert.True(part.IsEmpty());
    }

    [Fact]
    public void MarsTable_GrowsKeepsDuplicatesAndRemoves()
    {
        MarsTable table = new MarsTable();
        Assert.False(table.Remove("none"));
        // Twenty distinct keys k0 to k19 all read back their own index after the table has grown.
        for (int i = 0; i < 20; ++i)
        {
            table.Add("k" + i, new Mars(MARSType.MRSTY_INT, i));
        }
        for (int i = 0; i < 20; ++i)
        {
            Assert.Equal(i, table.GetValue("k" + i).GetInt());
        }

        // A duplicate key is added; the newest is found and removed first.
        table.Add("k3", new Mars(MARSType.MRSTY_INT, 33));
        // The count reaches 21 because Add keeps the old k3 beside the new one. Two removals then
        // empty k3 in newest-first order, leaving 19.
        Assert.Equal(21u, table.GetCount());
        Assert.Equal(33, table.GetValue("k3").GetInt());
        Assert.True(table.Remove("k3"));
        Assert.Equal(3, table.GetValue("k3").GetInt());
        Assert.True(table.Remove("k3"));
        Assert.Null(table.GetValue("k3"));
        Assert.Equal(19u, table.GetCount());
        table.Clear();
        Assert.Equal(0u, table.GetKeyList(new MarsList()));
    }
}

public class IniTests
{
    /// <summary>
    /// Encodes the text as UTF-8 and asserts that LoadFormString accepts it, so every INI test
    /// starts from a parsed reader.
    /// </summary>
    static IniReader Load(string text)
    {
        IniReader ini = new IniReader();
        Assert.True(ini.LoadFormString(Encoding.UTF8.GetBytes(text)));
        return ini;
    }

    [Fact]
    public void Job04_IniSettings()
    {
        // server holds five items in order: host, port, rate, peer, peer. The repeated peer key
        // counts twice, so index 4 of the item list is the second peer.
        IniReader ini = Load("[server]\nhost=127.0.0.1\nport=5000\nrate=1.5\npeer=a\npeer=b\n[client]\nname=ann\n");
        Assert.Equal(2u, ini.GetSectionCount());
        MarsList names = new MarsList();
        Assert.Equal(2u, ini.GetSectionList(names));
        Assert.Equal("client", names.GetUtf8String(1));
        Assert.True(ini.FindSection("client") && ini.FindItem("server", "rate"));
        Assert.Equal(5u, ini.GetItemList("server", names));
        Assert.Equal("peer", names.GetUtf8String(4));

        // By name.
        Assert.Equal("127.0.0.1", ini.ReadString("server", "host", ""));
        Assert.Equal(5000, ini.ReadInteger("server", "port", 0));
        Assert.Equal(1.5f, ini.ReadFloat("server", "rate", 0));
        MarsList peers = new MarsList();
        // GetItemValueList gathers every value of a repeated key in file order, a then b.
        Assert.Equal(2u, ini.GetItemValueList("server", "peer", peers));
        Assert.Equal("b", peers.GetUtf8String(1));

        // By index.
        uint sect, item;
        // The index overloads match the by-name ones. client sits at sect+1, and rate is item 2
        // after host and port.
        Assert.True(ini.FindSectionIndex("server", out sect));
        Assert.Equal("server", ini.GetSectionByIndex(sect));
        Assert.Equal(5u, ini.GetSectionItemCount(sect));
        Assert.True(ini.FindSectionItemIndex(sect, "rate", out item));
        Assert.Equal(2u, item);
        Assert.Equal("rate", ini.GetSectionItemKey(sect, item));
        Assert.Equal("1.5", ini.GetSectionItemValue(sect, item));
        Assert.Equal(5000, ini.ReadInteger(sect, "port", 0));
        Assert.Equal(1.5f, ini.ReadFloat(sect, "rate", 0));
        Assert.Equal("ann", ini.ReadString(sect + 1, "name", ""));

        // A machine whose culture writes decimals with a comma reads the same numbers.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, yet ReadFloat still reads "1.5" as 1.5 by both name
        // and index. Restoring the culture in finally keeps the change from reaching later code on
        // this thread.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5f, ini.ReadFloat("server", "rate", 0));
            Assert.Equal(1.5f, ini.ReadFloat(sect, "rate", 0));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void IniReader_ParsingRules()
    {
        // The input covers ';' and '//' comment lines, an item before any section, tabs and spaces
        // around '=', a repeated key, a key with no '=', and a last line with no newline after it.
        IniReader ini = Load("; comment\n// comment\ntop = 1\n[a]\n  key \t=  spaced value  \nkey = second\nflag\n[b]\nlast = kept");
        // Items before the first section go into a section named "".
        Assert.Equal(1, ini.ReadInteger("", "top", 0));
        // The unnamed section has one item, so neither comment line is stored as an item.
        Assert.Equal(1u, ini.GetItemCount(""));
        // Spaces trimmed around the key and the value; a repeated key reads as its first value.
        Assert.Equal("spaced value", ini.ReadString("a", "key", ""));
        // A key without '=' has an empty value.
        Assert.True(ini.FindItem("a", "flag"));
        Assert.Equal("", ini.ReadString("a", "flag", "def"));
        // The last line, with no newline after it, is read.
        Assert.Equal("kept", ini.ReadString("b", "last", ""));
        // A missing key or section gives the default.
        Assert.Equal("def", ini.ReadString("a", "none", "def"));
        Assert.Equal(7, ini.ReadInteger("none", "top", 7));
        // Index 9 is past the three sections "", a and b, so the index overload also falls back to
        // the default.
        Assert.Equal(7, ini.ReadInteger(9, "top", 7));
        string value;
        // The out overload gives null for a missing key, since it takes no default.
        Assert.Null(ini.ReadString("a", "none", out value));
    }
}

public class BinaryTests
{
    /// <summary>
    /// Pack = 1 removes the padding between the byte and the int, so the struct is 5 bytes rather
    /// than 8. The byte checks below depend on this.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct pair_t
    {
        public byte nType;
        public int nValue;
    }

    [Fact]
    public void Job05_BinaryLayouts()
    {
        // The writer starts with a 4-byte buffer, far smaller than the data written, so it must
        // grow. The reader then takes every value back in the same order and ends with nothing
        // left.
        StoreFactory store = new StoreFactory(new byte[4], 4);
        store.WriteBool(true);
        store.WriteByte(7);
        store.WriteWord(65535);
        store.WriteInt(-5);
        store.WriteInt64(1L << 40);
        store.WriteFloat(1.5f);
        store.WriteDouble(2.25);
        store.WriteString(Encoding.UTF8.GetBytes("abc"));
        store.WriteObject(new GAMEID(5, 2));
        // The array has a zero unit at index 2. The read gives h, i, 0 without the x, so the
        // writer stops at the first zero and stores it as the end unit.
        store.WriteUCS2(new ushort[] { 'h', 'i', 0, 'x' });

        LoadFactory load = new LoadFactory(store.GetData(), store.GetLength());
        Assert.True(load.ReadBool());
        Assert.Equal(7, load.ReadByte());
        Assert.Equal(65535, load.ReadWord());
        Assert.Equal(-5, load.ReadInt());
        Assert.Equal(1L << 40, load.ReadInt64());
        Assert.Equal(1.5f, load.ReadFloat());
        Assert.Equal(2.25, load.ReadDouble());
        Assert.Equal("abc", Encoding.UTF8.GetString(load.ReadString()));
        // GetIdent and GetSerial return the two constructor arguments in order.
        GAMEID id = load.ReadObject();
        Assert.Equal(new[] { 5, 2 }, new[] { id.GetIdent(), id.GetSerial() });
        Assert.Equal(new ushort[] { 'h', 'i', 0 }, load.ReadUCS2());
        Assert.Equal(0u, load.GetRemain());

        pair_t pair = new pair_t { nType = 3, nValue = 300 };
        byte[] bytes = MemTool.StructToBytes(pair);
        Assert.Equal(5, bytes.Length);
        Assert.Equal(MemTool.StructSizeof(typeof(pair_t)), (uint)bytes.Length);
        Assert.Equal(300, ((pair_t)MemTool.BytesToStuct(bytes, 0, typeof(pair_t))).nValue);
        // From offset 1 only 4 of the 5 struct bytes remain, so BytesToStuct returns null.
        Assert.Null(MemTool.BytesToStuct(bytes, 1, typeof(pair_t)));
    }

    [Fact]
    public void StoreFactory_WritesTheLayoutsThatLoadFactoryReads()
    {
        StoreFactory store = new StoreFactory(new byte[1], 1);
        store.WriteString(Encoding.UTF8.GetBytes("abc"));
        store.WriteObject(new GAMEID(5, 2));
        store.WriteUCS2(new ushort[] { 'h', 'i' });
        Assert.True(store.GetMaxLen() >= store.GetLength());
        // Lengths are 4-byte little-endian prefixes. The string's 4 counts three letters plus the
        // zero byte. The UCS-2 length 6 counts bytes: two units plus the end unit, each stored low
        // byte first.
        byte[] expected =
        {
            4, 0, 0, 0, (byte)'a', (byte)'b', (byte)'c', 0,     // length counts the end byte
            5, 0, 0, 0, 2, 0, 0, 0,                             // ident, then serial
            6, 0, 0, 0, (byte)'h', 0, (byte)'i', 0, 0, 0,       // bytes, with the end unit
        };
        Assert.Equal(expected, store.GetData().AsSpan(0, (int)store.GetLength()).ToArray());
    }

    [Fact]
    public void LoadFactory_RefusesReadsPastTheEnd()
    {
        // The data declares a 4-byte string but holds abcd with no zero, then 9,0,0,0. With only 6
        // bytes visible, the 4 bytes after the prefix run past the end.
        byte[] data = { 4, 0, 0, 0, (byte)'a', (byte)'b', (byte)'c', (byte)'d', 9, 0, 0, 0 };
        LoadFactory load = new LoadFactory(data, 6);
        Assert.Equal("Out range", Assert.Throws<Exception>(() => load.ReadString()).Message);
        load.Seek(0);
        // After one byte, 5 bytes remain, so an 8-byte Int64 and an 8-byte Read are both refused.
        load.ReadByte();
        Assert.Throws<Exception>(() => load.ReadInt64());
        Assert.Throws<Exception>(() => load.Read(new byte[8], 8));
        Assert.Equal(1u, load.GetLength());     // a refused read leaves the position

        // The declared length must end on a zero byte.
        load = new LoadFactory(data, (uint)data.Length);
        // With the full length visible, the four declared bytes end on 'd' rather than zero.
        Assert.Equal("String no end symbol", Assert.Throws<Exception>(() => load.ReadString()).Message);
        // Offset 8 holds a UCS-2 byte length of 9 with no data after it, so ReadUCS2 throws.
        load.Seek(8);
        Assert.Throws<Exception>(() => load.ReadUCS2());
    }
}

public class HelperTests
{
    [Fact]
    public unsafe void Job16_Helpers()
    {
        // FloatEqual absorbs the rounding error of 0.1f + 0.2f but not a gap of 0.001 at 1. IsZero
        // accepts 1e-8f and rejects 1e-3f, so the float tolerance lies between them.
        Assert.True(InLine.FloatEqual(0.1f + 0.2f, 0.3f));
        Assert.False(InLine.FloatEqual(1f, 1.001f));
        Assert.True(InLine.DoubleEqual(1.0, 1.0 + 1e-17));
        Assert.False(InLine.GreaterThan(1.0 + 1e-17, 1.0));
        Assert.True(InLine.GreaterThanOrEqual(1.0, 1.0) && InLine.LessThanOrEqual(1.0, 1.0));
        Assert.True(InLine.LessThan(1.0, 2.0) && InLine.LessThan(1f, 2f));
        Assert.True(InLine.IsZero(1e-17) && InLine.IsZero(1e-8f) && !InLine.IsZero(1e-3f));

        // The string overload hashes the text's UTF-8 bytes, so "hp" matches its byte array.
        Assert.Equal(133u, InLine.GetHashValue(new byte[] { 1, 2 }));
        Assert.Equal(InLine.GetHashValue(Encoding.UTF8.GetBytes("hp")), InLine.GetHashValue("hp"));
        byte[] text = { (byte)'a', (byte)'b', 0, (byte)'c' };
        // fixed pins the array for pointer access. StrLen stops at the first zero byte, giving 2,
        // and StrGetString returns "ab".
        fixed (byte* p = text)
        {
            Assert.Equal(2u, InLine.StrLen(p));
            Assert.Equal("ab", InLine.StrGetString(p));
        }
        // The string StrLen counts UTF-8 bytes, not characters: é takes two bytes and ! takes one.
        Assert.Equal(3u, InLine.StrLen("é!"));

        // The IsEqual array extensions compare lengths and then elements, so a shorter array is
        // never equal.
        Assert.True(new byte[] { 1, 2 }.IsEqual(new byte[] { 1, 2 }));
        Assert.False(new char[] { 'a' }.IsEqual(new char[] { 'b' }));
        Assert.False(new short[] { 1 }.IsEqual(new short[] { 1, 2 }));
        Assert.True(new ushort[] { 3 }.IsEqual(new ushort[] { 3 }));
        Transform t1 = new Transform(), t2 = new Transform();
        t1.localPosition = t2.localPosition = new Vector3(1, 2, 3);
        Assert.True(t1.IsEqual(t2));
        // Changing only t2's rotation makes IsEqual false, so rotation is compared as well as
        // position.
        t2.localRotation = new Quaternion(0, 0, 0, 1);
        Assert.False(t1.IsEqual(t2));
    }
}
