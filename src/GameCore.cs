/*
 * Declares the shared vocabulary of the entity system: GAMEID pairs an ident with a serial,
 * IEntity is the base class that a Core holds and deletes by that ID, IMarsList is the typed
 * argument list Init receives, and IMarsTable is the string-keyed table an entity can keep as its
 * customs. An entity gets its core and ID through setters after construction, so SetCore must have
 * run before Release or anything that relies on GetCore.
 */
using System.Security.Cryptography;

/// <summary>
/// An ID counts as empty only when both ident and serial are 0. The fields are public, so the copy
/// constructor gives an independent value, while plain assignment shares one instance.
/// </summary>
public class GAMEID
{
    public GAMEID()
    {
        m_nIdent = 0;
        m_nSerial = 0;
    }

    public GAMEID(GAMEID value)
    {
        m_nIdent = value.m_nIdent;
        m_nSerial = value.m_nSerial;
    }

    public GAMEID(int ident, int serial)
    {
        m_nIdent = ident;
        m_nSerial = serial;
    }

    /// <summary>
    /// Every read of zero returns this same instance, whose fields are public and writable; IsEmpty
    /// tests the same all-zero condition without using it.
    /// </summary>
    static private GAMEID m_ZeroID = new GAMEID(0, 0);
    static public GAMEID zero { get { return m_ZeroID; } }

    public bool IsEmpty() { return (m_nIdent == 0 && m_nSerial == 0); }
    public int GetIdent() { return m_nIdent; }
    public int GetSerial() { return m_nSerial; }

    public int m_nIdent;
    public int m_nSerial;
}

public abstract class IEntity
{
    IMarsTable m_pCustoms;
    Core m_pCore;
    GAMEID m_nIdent;
    bool m_bDeleted;

    public IEntity()
    {
        // Each entity starts with its own all-zero GAMEID, so GetID().IsEmpty() is true until
        // SetID assigns one.
        m_nIdent = new GAMEID(0, 0);
        m_pCustoms = null;
        m_bDeleted = false;
        m_pCore = null;
    }

    public virtual bool Init(IMarsList args) { return true; }
    public virtual bool Shut() { return true; }
    public virtual void Update(float dt){ }
    /// <summary>
    /// Deletion goes through the owning Core by ID. If SetCore was never called, m_pCore is null
    /// and this throws NullReferenceException.
    /// </summary>
    public virtual void Release() { m_pCore.DeleteEntity(GetID()); }
    /// <summary>
    /// Returns the namespace-qualified runtime type, so a subclass reports its own name without
    /// overriding.
    /// </summary>
    public virtual string GetClassName() { return this.GetType().FullName; }
    public bool GetDeleted() { return m_bDeleted; }
    public Core GetCore() { return m_pCore; }
    public IMarsTable GetCustoms() { return m_pCustoms; }
    public GAMEID GetID() { return m_nIdent; }
    public void SetCustoms(IMarsTable val) { m_pCustoms = val; }
    public void SetID(GAMEID val) { m_nIdent = val; }
    public void SetDeleted(bool val) { m_bDeleted = val; }
    public void SetCore(Core pCore) { m_pCore = pCore; }
}

public abstract class IIntFace
{
    public abstract bool Init(IMarsList args);
    public abstract bool Shut();
};

public abstract class IMarsList
{
    public abstract bool Concat(IMarsList args);
    public abstract bool Append(IMarsList src, uint start, uint count);
    public abstract void Clear();
    public abstract bool IsEmpty();

    public abstract uint GetCount();
    public abstract MARSType GetType(uint index);

    // 初始化Value堆栈
    public abstract bool IncBool(bool val);
    public abstract bool IncInt(int val);
    public abstract bool IncLong(long val);
    public abstract bool IncFloat(float val);
    public abstract bool IncDouble(double val);
    public abstract bool IncUtf8Bytes(byte[] val);
    public abstract bool IncUtf8String(string val);
    public abstract bool IncObject(GAMEID val);

    public abstract bool GetBool(uint index);
    public abstract int GetInt(uint index);
    public abstract long GetLong(uint index);
    public abstract float GetFloat(uint index);
    public abstract double GetDouble(uint index);
    public abstract byte[] GetUtf8Bytes(uint index);
    public abstract string GetUtf8String(uint index);
    public abstract GAMEID GetObject(uint index);

    /// <summary>
    /// Each overload appends to the left-hand list and returns that same list. So args + 1 + "x"
    /// pushes an int and then a string onto args itself, in that order. The Inc results are
    /// discarded.
    /// </summary>
    public static IMarsList operator +(IMarsList a, bool val) { a.IncBool(val); return a; }
    public static IMarsList operator +(IMarsList a, byte val) { a.IncInt(val); return a; }
    public static IMarsList operator +(IMarsList a, short val) { a.IncInt(val); return a; }
    public static IMarsList operator +(IMarsList a, int val) { a.IncInt(val); return a; }
    /// <summary>
    /// uint and ulong are cast without a check, so values above the signed maximum wrap:
    /// 4294967295u is appended as the int -1.
    /// </summary>
    public static IMarsList operator +(IMarsList a, uint val) { a.IncInt((int)val); return a; }
    public static IMarsList operator +(IMarsList a, long val) { a.IncLong(val); return a; }
    public static IMarsList operator +(IMarsList a, ulong val) { a.IncLong((long)val); return a; }
    public static IMarsList operator +(IMarsList a, float val) { a.IncFloat(val); return a; }
    public static IMarsList operator +(IMarsList a, double val) { a.IncDouble(val); return a; }
    public static IMarsList operator +(IMarsList a, byte[] val) { a.IncUtf8Bytes(val); return a; }
    public static IMarsList operator +(IMarsList a, string val) { a.IncUtf8String(val); return a; }
    public static IMarsList operator +(IMarsList a, char[] val) { a.IncUtf8String(new string(val)); return a; }
    public static IMarsList operator +(IMarsList a, IMarsList val) { a.Concat(val); return a; }
};

public abstract class IMarsTable
{
    public abstract uint GetCount();
    public abstract uint GetKeyList(IMarsList result);
    public abstract IMars GetValue(string key);
    public abstract bool Exist(string key);
    public abstract IMars Add(string key, IMars value);
    public abstract bool Remove(string key);
    public abstract void Clear();
    public abstract void Assign(string key, IMars value);
};
