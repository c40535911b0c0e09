/*
 * Every callback is turned into one text line. Each override hands its own name and arguments to
 * Print, which renders each argument with Text and writes the finished line to m_Writer. Text is
 * public and static, so the roles command in Program renders values in the same way. Output goes
 * to standard output until SetWriter replaces the writer. No callback changes any state, and every
 * callback returns 0, so callbacks may arrive in any order and in any number.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// The game's part of the library: prints one line per callback, the callback's name and its
/// arguments (byte and char arrays as text, custom argument lists with their types).
/// </summary>
public class ExampleHandler : IGameMsgHandler
{
    /// <summary>
    /// Print reads this field on every callback, so a writer installed by SetWriter takes effect
    /// from the next line on.
    /// </summary>
    private TextWriter m_Writer = Console.Out;

    /// <summary>
    /// The writer is wrapped with TextWriter.Synchronized, so writes from several threads go
    /// through one lock and each Print line comes out whole. The caller keeps ownership of the
    /// writer: nothing here flushes or disposes it.
    /// </summary>
    public void SetWriter(TextWriter writer)
    {
        m_Writer = TextWriter.Synchronized(writer);
    }

    /// <summary>
    /// The line is the name followed by each rendered argument after a single space:
    /// Print("OnQueue", 3, 12) writes "OnQueue 3 12", and Print("OnIdle") writes just "OnIdle".
    /// Strings are not quoted, so one with spaces reads as several words, and an empty string
    /// leaves a doubled space ("", 1 gives "Name  1"). The whole line goes out in one WriteLine
    /// call, and the 0 returned here is what every override passes back.
    /// </summary>
    private int Print(string name, params object[] args)
    {
        m_Writer.WriteLine(name + string.Concat(args.Select(arg => " " + Text(arg))));
        return 0;
    }

    public static string Text(object arg)
    {
        // Byte arrays are decoded as UTF-8, so a name sent as bytes prints as its text. Bytes that
        // are not valid UTF-8 come out as replacement characters instead of throwing.
        if (arg is byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
        // A char array becomes a string of exactly those characters, with nothing trimmed.
        if (arg is char[] chars)
        {
            return new string(chars);
        }
        // An IMarsList prints as its items in brackets, separated by commas, each prefixed with
        // its type by ListItem. A list holding int 3 and string hi gives "[int 3, string hi]", and
        // an empty list gives "[]".
        if (arg is IMarsList list)
        {
            return "[" + string.Join(", ", Enumerable.Range(0, (int)list.GetCount()).Select(i => ListItem(list, (uint)i))) + "]";
        }
        // A null argument prints as the word null. Anything else uses its own ToString, so a bool
        // prints as True or False and a float uses the current culture's decimal separator.
        return arg == null ? "null" : arg.ToString();
    }

    private static string ListItem(IMarsList list, uint i)
    {
        // The item's MARSType picks the getter, so each value is read with the accessor that
        // matches its stored type. A type not in this switch gives "null", the same text Text
        // gives for a null argument.
        switch (list.GetType(i))
        {
            case MARSType.MRSTY_BOOL: return "bool " + list.GetBool(i);
            case MARSType.MRSTY_INT: return "int " + list.GetInt(i);
            case MARSType.MRSTY_LONG: return "long " + list.GetLong(i);
            case MARSType.MRSTY_FLOAT: return "float " + list.GetFloat(i);
            case MARSType.MRSTY_DOUBLE: return "double " + list.GetDouble(i);
            case MARSType.MRSTY_UTF8STR: return "string " + list.GetUtf8String(i);
            // An object item prints as its ident and serial joined by a hyphen, for example
            // "object 5-1".
            case MARSType.MRSTY_OBJECT: return "object " + list.GetObject(i).GetIdent() + "-" + list.GetObject(i).GetSerial();
        }
        return "null";
    }

    /// <summary>
    /// addr arrives as bytes, so Text shows it decoded as UTF-8 text after the version number.
    /// </summary>
    public override int OnSetVersion(int version, byte[] addr) { return Print("OnSetVersion", version, addr); }
    public override int OnConnect(bool res) { return Print("OnConnect", res); }
    /// <summary>
    /// code and pdata are both byte arrays, so both are printed decoded as UTF-8, whatever bytes
    /// they hold.
    /// </summary>
    public override int OnSetVerify(int width, int height, byte[] code, byte[] pdata) { return Print("OnSetVerify", width, height, code, pdata); }
    public override int OnSetEncode() { return Print("OnSetEncode"); }
    public override int OnErrorCode(int error_code) { return Print("OnErrorCode", error_code); }
    public override int OnAccountCreate(int result) { return Print("OnAccountCreate", result); }
    public override int OnSendYiyanSuc(int result) { return Print("OnSendYiyanSuc", result); }
    /// <summary>
    /// The ten strings print in order after iID. Because strings are not quoted, the number of
    /// words on the line can differ from eleven.
    /// </summary>
    public override int OnGetYiyanSuc(int iID, string str0, string str1, string str2, string str3, string str4, string str5, string str6, string str7, string str8, string str9) { return Print("OnGetYiyanSuc", iID, str0, str1, str2, str3, str4, str5, str6, str7, str8, str9); }
    public override int OnLoginSucceed(int roles) { return Print("OnLoginSucceed", roles); }
    public override int OnChooseSucceed() { return Print("OnChooseSucceed"); }
    /// <summary>
    /// info is a char array, so Text turns it into a string before it is printed.
    /// </summary>
    public override int OnWorldInfo(int info_type, char[] info) { return Print("OnWorldInfo", info_type, info); }
    /// <summary>
    /// The name OnTeriminate is kept exactly as the base class spells it, since an override must
    /// match that name to compile.
    /// </summary>
    public override int OnTeriminate(int reason) { return Print("OnTeriminate", reason); }
    public override int OnPropertyTable(int property_num) { return Print("OnPropertyTable", property_num); }
    public override int OnRecordTable(int record_num) { return Print("OnRecordTable", record_num); }
    public override int OnSpeech(string ident, string content) { return Print("OnSpeech", ident, content); }
    public override int OnSystemInfo(int type, string info) { return Print("OnSystemInfo", type, info); }
    public override int OnMenu(string ident, int count) { return Print("OnMenu", ident, count); }
    public override int OnClearMenu() { return Print("OnClearMenu"); }
    /// <summary>
    /// args is rendered by Text; when it is an IMarsList, every item shows with its type on this
    /// one line, for example "OnCustom [string hi, int 2]".
    /// </summary>
    public override int OnCustom(MarsList args) { return Print("OnCustom", args); }
    public override int OnIdle() { return Print("OnIdle"); }
    public override int OnWarning(int type, string info) { return Print("OnWarning", type, info); }
    public override int OnFromGmcc(int gm_id, string gm_name, string info) { return Print("OnFromGmcc", gm_id, gm_name, info); }
    public override int OnServerInfo(int server_num) { return Print("OnServerInfo", server_num); }
    public override int OnQueue(int queue, int position) { return Print("OnQueue", queue, position); }
    public override int OnEntryScene(string player_ident, int scene_property_num) { return Print("OnEntryScene", player_ident, scene_property_num); }
    public override int OnExitScene() { return Print("OnExitScene"); }
    public override int OnAddObject(string ident, int property_num) { return Print("OnAddObject", ident, property_num); }
    public override int OnBeforeRemoveObject(string ident) { return Print("OnBeforeRemoveObject", ident); }
    public override int OnRemoveObject(string ident) { return Print("OnRemoveObject", ident); }
    public override int OnSceneProperty(int property_num) { return Print("OnSceneProperty", property_num); }
    public override int OnObjectProperty(string ident, int property_num) { return Print("OnObjectProperty", ident, property_num); }
    public override int OnObjectPropertyChange(string ident, string prop_name) { return Print("OnObjectPropertyChange", ident, prop_name); }
    public override int OnViewObjProperty(string view_ident, string item_ident, int property_num) { return Print("OnViewObjProperty", view_ident, item_ident, property_num); }
    public override int OnViewObjPropertyChange(string view_ident, string item_ident, string prop_name) { return Print("OnViewObjPropertyChange", view_ident, item_ident, prop_name); }
    public override int OnCreateView(string view_ident, int capacity, int property_num) { return Print("OnCreateView", view_ident, capacity, property_num); }
    public override int OnDeleteView(string view_ident) { return Print("OnDeleteView", view_ident); }
    public override int OnViewProperty(string view_ident, int property_num) { return Print("OnViewProperty", view_ident, property_num); }
    public override int OnViewAdd(string view_ident, string item_ident, int property_num) { return Print("OnViewAdd", view_ident, item_ident, property_num); }
    public override int OnViewRemove(string view_ident, string item_ident) { return Print("OnViewRemove", view_ident, item_ident); }
    public override int OnViewChange(string view_ident, string old_item_ident, string new_item_ident) { return Print("OnViewChange", view_ident, old_item_ident, new_item_ident); }
    public override int OnViewRecordAddRow(string view_ident, string record_name, int start_row, int row_num) { return Print("OnViewRecordAddRow", view_ident, record_name, start_row, row_num); }
    public override int OnViewRecordBeforeRemoveRow(string view_ident, string record_name, int row) { return Print("OnViewRecordBeforeRemoveRow", view_ident, record_name, row); }
    public override int OnViewRecordRemoveRow(string view_ident, string record_name, int row) { return Print("OnViewRecordRemoveRow", view_ident, record_name, row); }
    public override int OnViewRecordGrid(string view_ident, string record_name, int grid_num) { return Print("OnViewRecordGrid", view_ident, record_name, grid_num); }
    public override int OnViewRecordClear(string view_ident, string record_name) { return Print("OnViewRecordClear", view_ident, record_name); }
    public override int OnViewObjRecordAddRow(string view_ident, string item_ident, string record_name, int start_row, int row_num) { return Print("OnViewObjRecordAddRow", view_ident, item_ident, record_name, start_row, row_num); }
    public override int OnViewObjRecordBeforeRemoveRow(string view_ident, string item_ident, string record_name, int row) { return Print("OnViewObjRecordBeforeRemoveRow", view_ident, item_ident, record_name, row); }
    public override int OnViewObjRecordRemoveRow(string view_ident, string item_ident, string record_name, int row) { return Print("OnViewObjRecordRemoveRow", view_ident, item_ident, record_name, row); }
    public override int OnViewObjRecordGrid(string view_ident, string item_ident, string record_name, int grid_num) { return Print("OnViewObjRecordGrid", view_ident, item_ident, record_name, grid_num); }
    public override int OnViewObjRecordClear(string view_ident, string item_ident, string record_name) { return Print("OnViewObjRecordClear", view_ident, item_ident, record_name); }
    public override int OnViewObjRecordSingleGrid(string view_ident, string item_ident, string record_name, int row, int col) { return Print("OnViewObjRecordSingleGrid", view_ident, item_ident, record_name, row, col); }
    public override int OnRecordAddRow(string ident, string record_name, int start_row, int row_num) { return Print("OnRecordAddRow", ident, record_name, start_row, row_num); }
    public override int OnRecordBeforeRemoveRow(string ident, string record_name, int row) { return Print("OnRecordBeforeRemoveRow", ident, record_name, row); }
    public override int OnRecordRemoveRow(string ident, string record_name, int row) { return Print("OnRecordRemoveRow", ident, record_name, row); }
    public override int OnRecordGrid(string ident, string record_name, int grid_num) { return Print("OnRecordGrid", ident, record_name, grid_num); }
    public override int OnRecordClear(string ident, string record_name) { return Print("OnRecordClear", ident, record_name); }
    public override int OnRecordSingleGrid(string ident, string record_name, int row, int col) { return Print("OnRecordSingleGrid", ident, record_name, row, col); }
    public override int OnSceneRecordAddRow(string record_name, int start_row, int row_num) { return Print("OnSceneRecordAddRow", record_name, start_row, row_num); }
    public override int OnSceneRecordBeforeRemoveRow(string record_name, int row) { return Print("OnSceneRecordBeforeRemoveRow", record_name, row); }
    public override int OnSceneRecordRemoveRow(string record_name, int row) { return Print("OnSceneRecordRemoveRow", record_name, row); }
    public override int OnSceneRecordGrid(string record_name, int grid_num) { return Print("OnSceneRecordGrid", record_name, grid_num); }
    public override int OnSceneRecordClear(string record_name) { return Print("OnSceneRecordClear", record_name); }
    public override int OnSceneRecordSingleGrid(string record_name, int row, int col) { return Print("OnSceneRecordSingleGrid", record_name, row, col); }
    public override int OnLocation(string ident) { return Print("OnLocation", ident); }
    public override int OnMoving(string ident) { return Print("OnMoving", ident); }
    public override int OnAllDestination(int object_num) { return Print("OnAllDestination", object_num); }
    /// <summary>
    /// The four link floats print after the two idents, each formatted by float.ToString in the
    /// current culture.
    /// </summary>
    public override int OnLinkTo(string ident, string link_ident, float link_x, float link_y, float link_z, float link_orient) { return Print("OnLinkTo", ident, link_ident, link_x, link_y, link_z, link_orient); }
    public override int OnLinkMove(string ident, string link_ident, float link_x, float link_y, float link_z, float link_orient) { return Print("OnLinkMove", ident, link_ident, link_x, link_y, link_z, link_orient); }
    public override int OnUnLink(string ident) { return Print("OnUnLink", ident); }
    public override int OnServerChargeValidstring(string valid_string) { return Print("OnServerChargeValidstring", valid_string); }
}
