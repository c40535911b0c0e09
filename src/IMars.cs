using UnityEngine;

/// <summary>
/// Abstract base for a script variable. Every member is abstract, so each subclass sets the
/// conversion rules between kinds, such as what GetInt returns after SetDouble. Its GetType hides
/// object.GetType, so through an IMars reference it returns MARSType; cast to object to get the
/// runtime class.
/// </summary>
public abstract class IMars
{
    //
    // Summary:
    //     Returns the variable type this object refers to.
    //
    // Returns:
    //     The variable type this object refers to.
    public abstract MARSType GetType();

    /// <summary>
    /// Yes/no kind checks. The subclass decides which MARSType values make each one true, and
    /// nothing here ties IsNumber to IsInteger or IsReal.
    /// </summary>
    public abstract bool IsInteger();
    public abstract bool IsReal();
    public abstract bool IsNumber();

    //
    // Summary:
    //     Gets the boolean value of the variable.
    //
    // Returns:
    //     The boolean value of the variable.
    public abstract bool GetBool();

    //
    // Summary:
    //     Gets the 32-bit integer value of the variable.
    //
    // Returns:
    //     The 32-bit integer value of the variable.
    public abstract int GetInt();

    //
    // Summary:
    //     Gets the 64-bit integer value of the variable.
    //
    // Returns:
    //     The 64-bit integer value of the variable.
    public abstract long GetLong();

    //
    // Summary:
    //     Gets the float value of the variable.
    //
    // Returns:
    //     The float value of the variable.
    public abstract float GetFloat();

    //
    // Summary:
    //     Gets the double value of the variable.
    //
    // Returns:
    //     The double value of the variable.
    public abstract double GetDouble();

    //
    // Summary:
    //     Gets the Utf8 bytes of the variable.
    //
    // Returns:
    //     The Utf8 bytes of the variable.
    public abstract byte[] GetUtf8Bytes();

    //
    // Summary:
    //     Gets the Utf8 string of the variable.
    //
    // Returns:
    //     The Utf8 string of the variable.
    public abstract string GetUtf8String();

    //
    // Summary:
    //     Gets the id of the GameObject this variable refers to.
    //
    // Returns:
    //     The id of the GameObject this variable refers to.
    public abstract GAMEID GetObject();

    //
    // Summary:
    //     Sets the variable to Unknown type.
    public abstract void SetUnknown();

    //
    // Summary:
    //     Sets the variable to bool.
    public abstract void SetBool(bool val);

    //
    // Summary:
    //     Sets the variable to a 32-bit integer.
    public abstract void SetInt(int val);

    //
    // Summary:
    //     Sets the variable to a 64-bit integer.
    public abstract void SetLong(long val);

    //
    // Summary:
    //     Sets the variable to a float.
    public abstract void SetFloat(float val);

    //
    // Summary:
    //     Sets the variable to a double.
    public abstract void SetDouble(double val);

    //
    // Summary:
    //     Sets the variable to an array of Utf8 bytes.
    public abstract void SetUtf8Bytes(byte[] val);

    //
    // Summary:
    //     Sets the variable to a Utf8-encoded string.
    public abstract void SetUtf8String(string val);

    //
    // Summary:
    //     Sets the variable to a GameObject, using its id.
    public abstract void SetObject(GAMEID val);

    //
    // Summary:
    //     Assigns the value of another variable to the current instance.
    public abstract void Assign(IMars src);
}
