// Stand-in for the game's server, which is not rebuilt here: a plain console program that lets
// the network client's jobs run. It keeps accounts, roles and short messages in memory while it
// runs, answers each client message from what the client sent, and prints one line for every
// client message it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MyNet;

public class GameServer
{
    /// <summary>
    /// The messages that a CLIENT_CUSTOM builds when its first argument is the message's name, and
    /// the arguments that follow the name, in the order of the message's layout:
    ///   b byte, w 16-bit, i 32-bit, f float, n 33-byte name, s the rest of the arguments as text,
    ///   r a record by name (sent as its index in the record table),
    ///   P (property name, value) pairs for as long as the next argument is a string,
    ///   V the values of whole rows, G (row, col, value) grids, M (type, mark, text) menu items,
    ///   * the rest repeats, once per item.
    /// Counts are computed from what follows; a value takes the type of its property or column.
    /// </summary>
    static readonly Dictionary<SERVER_MESSAGE_ENUM, string> CustomLayouts = new Dictionary<SERVER_MESSAGE_ENUM, string>
    {
        // ident serial, x y z orient, dest x y z orient, move rotate jump gravity, mode, properties
        { SERVER_MESSAGE_ENUM.SERVER_ADD_OBJECT, "i i f f f f f f f f f f f f i P" },
        { SERVER_MESSAGE_ENUM.SERVER_ADD_MORE_OBJECT, "* i i f f f f f f f f f f f f i P" },
        { SERVER_MESSAGE_ENUM.SERVER_REMOVE_OBJECT, "i i" },
        { SERVER_MESSAGE_ENUM.SERVER_SCENE_PROPERTY, "P" },
        // is view item (0 or 1), ident serial (or view item), properties
        { SERVER_MESSAGE_ENUM.SERVER_OBJECT_PROPERTY, "b i i P" },
        { SERVER_MESSAGE_ENUM.SERVER_EXIT_SCENE, "" },
        // is view item, ident serial, record, first row, rows
        { SERVER_MESSAGE_ENUM.SERVER_RECORD_ADDROW, "b i i r w V" },
        { SERVER_MESSAGE_ENUM.SERVER_RECORD_DELROW, "b i i r w" },
        { SERVER_MESSAGE_ENUM.SERVER_RECORD_GRID, "b i i r G" },
        { SERVER_MESSAGE_ENUM.SERVER_RECORD_CLEAR, "b i i r" },
        // view capacity, properties
        { SERVER_MESSAGE_ENUM.SERVER_CREATE_VIEW, "w w P" },
        { SERVER_MESSAGE_ENUM.SERVER_DELETE_VIEW, "w" },
        { SERVER_MESSAGE_ENUM.SERVER_VIEW_PROPERTY, "w P" },
        // view item, properties
        { SERVER_MESSAGE_ENUM.SERVER_VIEW_ADD, "w w P" },
        { SERVER_MESSAGE_ENUM.SERVER_VIEW_REMOVE, "w w" },
        // view, old item, new item
        { SERVER_MESSAGE_ENUM.SERVER_VIEW_CHANGE, "w w w" },
        // ident serial, x y z orient
        { SERVER_MESSAGE_ENUM.SERVER_LOCATION, "i i f f f f" },
        // ident serial, x y z orient, move rotate jump gravity, mode
        { SERVER_MESSAGE_ENUM.SERVER_MOVING, "i i f f f f f f f f i" },
        { SERVER_MESSAGE_ENUM.SERVER_ALL_DEST, "* i i f f f f f f f f i" },
        // ident serial, link ident serial, x y z orient
        { SERVER_MESSAGE_ENUM.SERVER_LINK_TO, "i i i i f f f f" },
        { SERVER_MESSAGE_ENUM.SERVER_LINK_MOVE, "i i i i f f f f" },
        { SERVER_MESSAGE_ENUM.SERVER_UNLINK, "i i" },
        // type, text
        { SERVER_MESSAGE_ENUM.SERVER_SYSTEM_INFO, "w s" },
        { SERVER_MESSAGE_ENUM.SERVER_WARNING, "w s" },
        // gm id, gm name, text
        { SERVER_MESSAGE_ENUM.SERVER_FROM_GMCC, "i n s" },
        // queue, position
        { SERVER_MESSAGE_ENUM.SERVER_QUEUE, "i i" },
        { SERVER_MESSAGE_ENUM.SERVER_IDLE, "" },
        // ident serial, menu items
        { SERVER_MESSAGE_ENUM.SERVER_MENU, "i i M" },
        { SERVER_MESSAGE_ENUM.SERVER_CLEAR_MENU, "" },
        { SERVER_MESSAGE_ENUM.SERVER_ERROR_CODE, "i" },
        // reason; the connection is closed after it
        { SERVER_MESSAGE_ENUM.SERVER_TERMIRATE, "i" },
    };

    // The property table and the record table sent on CLIENT_CHOOSE_ROLE: properties, and the
    // columns of the one record, of each type the client reads.
    static readonly string[] PropNames = { "Name", "Index", "Param", "Level", "Camp", "Exp", "Speed", "Weight" };
    static readonly OUTER_DATA_TYPE_ENUM[] PropTypes =
    {
        OUTER_DATA_TYPE_ENUM.OUTER_TYPE_UTF8STR, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DWORD, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_UTF8STR,
        OUTER_DATA_TYPE_ENUM.OUTER_TYPE_BYTE, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_WORD, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_QWORD,
        OUTER_DATA_TYPE_ENUM.OUTER_TYPE_FLOAT, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DOUBLE,
    };
    const string RecordName = "Bag";
    static readonly OUTER_DATA_TYPE_ENUM[] RecordCols =
    {
        OUTER_DATA_TYPE_ENUM.OUTER_TYPE_BYTE, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_WORD, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DWORD,
        OUTER_DATA_TYPE_ENUM.OUTER_TYPE_QWORD, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_FLOAT, OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DOUBLE,
        OUTER_DATA_TYPE_ENUM.OUTER_TYPE_UTF8STR,
    };

    const int Version = 768;
    const byte ENDMARK = 0xEE;

    class Role
    {
        public int nIndex;
        public string strName;
        public string strParam;
    }

    class Account
    {
        public string strPassword;
        public List<Role> Roles = new List<Role>();
    }

    class Session
    {
        public Socket Sock;
        public Account Account;
        public int nPlayerIdent;
        public int nPlayerSerial;
    }

    private TextWriter m_Log;
    private TcpListener m_Listener;
    private string m_strAddress;
    private Dictionary<string, Account> m_Accounts = new Dictionary<string, Account>();
    private Dictionary<int, List<string>> m_Yiyans = new Dictionary<int, List<string>>();
    private List<Session> m_Sessions = new List<Session>();
    private int m_nNextIdent;

    public static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: GameServer <port>");
            Environment.Exit(2);
        }
        GameServer server = new GameServer(Console.Out);
        Console.WriteLine("game server stand-in listening on 127.0.0.1:" + server.Start(int.Parse(args[0])));
        Thread.Sleep(Timeout.Infinite);
    }

    public GameServer(TextWriter log)
    {
        m_Log = log;
    }

    /// <summary>
    /// Listens on 127.0.0.1 at the port (0: a free one) and returns the port.
    /// </summary>
    public int Start(int port)
    {
        m_Listener = new TcpListener(IPAddress.Loopback, port);
        m_Listener.Start();
        port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
        m_strAddress = "127.0.0.1:" + port;
        new Thread(AcceptLoop) { IsBackground = true }.Start();
        return port;
    }

    public void Stop()
    {
        m_Listener.Stop();
        lock (m_Sessions)
        {
            foreach (Session s in m_Sessions)
            {
                s.Sock.Close();
            }
        }
    }

    void AcceptLoop()
    {
        try
        {
            while (true)
            {
                Session s = new Session();
                s.Sock = m_Listener.AcceptSocket();
                lock (m_Sessions)
                {
                    m_Sessions.Add(s);
                }
                new Thread(() => Serve(s)) { IsBackground = true }.Start();
            }
        }
        catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
        {
            // Stop closed the listener, before or during AcceptSocket.
        }
    }

    // Reads frames as SocketClient writes them: ended by 0xEE 0xEE, a 0xEE inside sent as 0xEE 0x00.
    void Serve(Session s)
    {
        byte[] buf = new byte[4096];
        List<byte> frame = new List<byte>();
        byte prior = 0;
        try
        {
            int n;
            while ((n = s.Sock.Receive(buf)) > 0)
            {
                for (int i = 0; i < n; ++i)
                {
                    byte data = buf[i];
                    if (data == ENDMARK && prior == ENDMARK)
                    {
                        frame.RemoveAt(frame.Count - 1);
                        if (frame.Count > 0)
                        {
                            Handle(s, frame.ToArray());
                        }
                        frame.Clear();
                        prior = 0;
                        continue;
                    }
                    if (!(data == 0 && prior == ENDMARK))
                    {
                        frame.Add(data);
                    }
                    prior = data;
                }
            }
        }
        catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
        {
            // The client or Stop closed the connection.
        }
        s.Sock.Close();
        lock (m_Sessions)
        {
            m_Sessions.Remove(s);
        }
    }

    void Send(Session s, StoreFactory msg)
    {
        byte[] data = msg.GetData();
        List<byte> wire = new List<byte>();
        for (uint i = 0; i < msg.GetLength(); ++i)
        {
            wire.Add(data[i]);
            if (data[i] == ENDMARK)
            {
                wire.Add(0);
            }
        }
        wire.Add(ENDMARK);
        wire.Add(ENDMARK);
        s.Sock.Send(wire.ToArray());
    }

    static StoreFactory NewMsg(SERVER_MESSAGE_ENUM type)
    {
        StoreFactory msg = new StoreFactory(new byte[256], 256);
        msg.WriteByte((byte)type);
        return msg;
    }

    void SendError(Session s, int code)
    {
        StoreFactory msg = NewMsg(SERVER_MESSAGE_ENUM.SERVER_ERROR_CODE);
        msg.WriteInt(code);
        Send(s, msg);
    }

    void Print(string line)
    {
        m_Log.WriteLine(line);
    }

    void Handle(Session s, byte[] data)
    {
        LoadFactory ar = new LoadFactory(data, (uint)data.Length);
        CLIENT_MESSAGE_ENUM type = (CLIENT_MESSAGE_ENUM)ar.ReadByte();
        try
        {
            switch (type)
            {
                case CLIENT_MESSAGE_ENUM.CLIENT_GET_VERSION:
                    Print("CLIENT_GET_VERSION");
                    StoreFactory version = NewMsg(SERVER_MESSAGE_ENUM.SERVER_SET_VERSION);
                    version.WriteInt(Version);
                    version.WriteString(Encoding.UTF8.GetBytes(m_strAddress));
                    Send(s, version);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_ACCOUNT_CREATE:
                    AccountCreate(s, ar);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_LOGIN:
                    Login(s, ar);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_CREATE_ROLE:
                    CreateRole(s, ar);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_CHOOSE_ROLE:
                    ChooseRole(s, ar);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_READY:
                    Print("CLIENT_READY");
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_SPEECH:
                    string text = ReadFixed(ar, ar.GetRemain());
                    Print("CLIENT_SPEECH text=" + text);
                    StoreFactory speech = NewMsg(SERVER_MESSAGE_ENUM.SERVER_SPEECH);
                    speech.WriteInt(s.nPlayerIdent);
                    speech.WriteInt(s.nPlayerSerial);
                    WriteBytes(speech, Encoding.UTF8.GetBytes(text));
                    Send(s, speech);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_REQUEST_MOVE:
                    RequestMove(s, ar);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_CUSTOM:
                    Custom(s, ar);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_SEND_YIYAN:
                case CLIENT_MESSAGE_ENUM.CLIENT_SEND_YIYANCHS:
                    SendYiyan(s, ar, type);
                    break;
                case CLIENT_MESSAGE_ENUM.CLIENT_GET_YIYAN:
                case CLIENT_MESSAGE_ENUM.CLIENT_GET_YIYANCHS:
                    GetYiyan(s, ar, type);
                    break;
                default:
                    Print(type + " (not answered)");
                    break;
            }
        }
        catch (Exception ex) when (!(ex is SocketException || ex is ObjectDisposedException))
        {
            Print(type + " malformed: " + ex.Message);
        }
    }

    void AccountCreate(Session s, LoadFactory ar)
    {
        string account = ReadFixed(ar, 33);
        string password = ReadFixed(ar, 17);
        Print("CLIENT_ACCOUNT_CREATE account=" + account + " password=" + password);
        lock (m_Accounts)
        {
            if (m_Accounts.ContainsKey(account))
            {
                SendError(s, GameError.CAS_ERR_ACCOUNT_DUPLICATE);
                return;
            }
            m_Accounts.Add(account, new Account { strPassword = password });
        }
        StoreFactory msg = NewMsg(SERVER_MESSAGE_ENUM.SERVER_ACCOUNT_CREATE);
        msg.WriteInt(GameError.OUTER_RESULT_SUCCEED);
        Send(s, msg);
    }

    void Login(Session s, LoadFactory ar)
    {
        int version = ar.ReadInt();
        string verify = ReadFixed(ar, 16);
        string account = Encoding.UTF8.GetString(ar.ReadString());
        string password = Encoding.UTF8.GetString(ar.ReadString());
        string login_string = Encoding.UTF8.GetString(ar.ReadString());
        int login_type = ar.GetRemain() >= 4 ? ar.ReadInt() : (int)LOGIN_TYPE_ENUM.LOGIN_TYPE_NORMAL;
        Print("CLIENT_LOGIN version=" + version + " verify=" + verify + " account=" + account + " password=" + password
            + " login_string=" + login_string + " type=" + login_type);
        lock (m_Accounts)
        {
            Account acc;
            if (!m_Accounts.TryGetValue(account, out acc))
            {
                SendError(s, GameError.CAS_ERR_NO_ACCOUNT);
                return;
            }
            // A reconnect by login string is let in for a known account.
            if (login_type != (int)LOGIN_TYPE_ENUM.LOGIN_TYPE_RECONNECT && acc.strPassword != password)
            {
                SendError(s, GameError.CAS_ERR_ACCOUNT_PSWD);
                return;
            }
            s.Account = acc;
            SendRoles(s);
        }
    }

    void SendRoles(Session s)
    {
        StoreFactory msg = NewMsg(SERVER_MESSAGE_ENUM.SERVER_LOGIN_SUCCED);
        msg.WriteInt(s.GetHashCode());
        msg.WriteInt(s.Account.Roles.Count);
        foreach (Role role in s.Account.Roles)
        {
            // flags, index, name, parameter text
            msg.WriteWord(4);
            WriteTyped(msg, new MarsList() + 0 + role.nIndex + role.strName + role.strParam, 0);
        }
        Send(s, msg);
    }

    void CreateRole(Session s, LoadFactory ar)
    {
        int index = ar.ReadInt();
        string name = ReadFixed(ar, 33);
        MarsList args = ReadTyped(ar, ar.ReadWord());
        Print("CLIENT_CREATE_ROLE index=" + index + " name=" + name + " args=" + Format(args));
        if (s.Account == null)
        {
            return;
        }
        lock (m_Accounts)
        {
            if (m_Accounts.Values.Any(acc => acc.Roles.Any(r => r.strName == name)))
            {
                SendError(s, GameError.MGS_ERR_ROLE_DUPLICATE);
                return;
            }
            string param = string.Join(" ", Enumerable.Range(0, (int)args.GetCount()).Select(i => ValueText(args, (uint)i)));
            s.Account.Roles.Add(new Role { nIndex = index, strName = name, strParam = param });
            SendRoles(s);
        }
    }

    void ChooseRole(Session s, LoadFactory ar)
    {
        string name = ReadFixed(ar, 33);
        string verify = ReadFixed(ar, 16);
        Print("CLIENT_CHOOSE_ROLE name=" + name + " verify=" + verify);
        Role role = null;
        lock (m_Accounts)
        {
            if (s.Account != null)
            {
                role = s.Account.Roles.Find(r => r.strName == name);
            }
        }
        if (role == null)
        {
            SendError(s, GameError.MGS_ERR_ROLE_NOT_FOUND);
            return;
        }

        s.nPlayerIdent = Interlocked.Increment(ref m_nNextIdent);
        s.nPlayerSerial = 1;
        Send(s, NewMsg(SERVER_MESSAGE_ENUM.SERVER_CHOOSE_SUCCED));

        StoreFactory props = NewMsg(SERVER_MESSAGE_ENUM.SERVER_PROPERTY_TABLE);
        props.WriteWord((ushort)PropNames.Length);
        for (int i = 0; i < PropNames.Length; ++i)
        {
            WriteBytes(props, Encoding.UTF8.GetBytes(PropNames[i] + "\0"));
            props.WriteByte((byte)PropTypes[i]);
        }
        Send(s, props);

        StoreFactory records = NewMsg(SERVER_MESSAGE_ENUM.SERVER_RECORD_TABLE);
        records.WriteWord(1);
        WriteBytes(records, Encoding.UTF8.GetBytes(RecordName + "\0"));
        records.WriteWord((ushort)RecordCols.Length);
        foreach (OUTER_DATA_TYPE_ENUM col in RecordCols)
        {
            records.WriteByte((byte)col);
        }
        Send(s, records);

        StoreFactory entry = NewMsg(SERVER_MESSAGE_ENUM.SERVER_ENTRY_SCENE);
        entry.WriteInt(s.GetHashCode());
        entry.WriteInt(s.nPlayerIdent);
        entry.WriteInt(s.nPlayerSerial);
        entry.WriteWord(0);
        Send(s, entry);

        IMarsList player = new MarsList() + s.nPlayerIdent + s.nPlayerSerial;
        for (int i = 0; i < 13; ++i)
        {
            player = player + 0;
        }
        player = player + "Name" + role.strName + "Index" + role.nIndex + "Param" + role.strParam;
        Send(s, Build(SERVER_MESSAGE_ENUM.SERVER_ADD_OBJECT, player, 0));

        // A first row in the bag: one value of each column type.
        IMarsList row = new MarsList() + 0 + s.nPlayerIdent + s.nPlayerSerial + RecordName + 0
            + 1 + 20 + 300 + 4000L + 1.5f + 2.5 + "sword";
        Send(s, Build(SERVER_MESSAGE_ENUM.SERVER_RECORD_ADDROW, row, 0));
    }

    void RequestMove(Session s, LoadFactory ar)
    {
        int mode = ar.ReadByte();
        int count = ar.ReadWord();
        float[] values = new float[Math.Max(count, 8)];
        for (int i = 0; i < count; ++i)
        {
            values[i] = ar.ReadFloat();
        }
        Print("CLIENT_REQUEST_MOVE mode=" + mode + " args=" + string.Join(" ", values.Take(count)));

        StoreFactory msg = NewMsg(SERVER_MESSAGE_ENUM.SERVER_MOVING);
        msg.WriteInt(s.nPlayerIdent);
        msg.WriteInt(s.nPlayerSerial);
        for (int i = 0; i < 8; ++i)
        {
            msg.WriteFloat(values[i]);
        }
        msg.WriteInt(mode);
        Send(s, msg);
    }

    void Custom(Session s, LoadFactory ar)
    {
        ar.Seek(ar.GetLength() + 16 + 4);   // verify, serial
        MarsList args = ReadTyped(ar, ar.ReadWord());
        Print("CLIENT_CUSTOM args=" + Format(args));

        SERVER_MESSAGE_ENUM type;
        if (Enum.TryParse(args.GetUtf8String(0), out type) && CustomLayouts.ContainsKey(type))
        {
            Send(s, Build(type, args, 1));
            if (type == SERVER_MESSAGE_ENUM.SERVER_TERMIRATE)
            {
                s.Sock.Shutdown(SocketShutdown.Both);
            }
            return;
        }

        StoreFactory msg = NewMsg(SERVER_MESSAGE_ENUM.SERVER_CUSTOM);
        msg.WriteWord((ushort)args.GetCount());
        WriteTyped(msg, args, 0);
        Send(s, msg);
    }

    void SendYiyan(Session s, LoadFactory ar, CLIENT_MESSAGE_ENUM type)
    {
        int id = ar.ReadInt();
        ar.Seek(ar.GetLength() + 4 + 4);    // connection, serial
        string text = ReadFixed(ar, 141);
        Print(type + " id=" + id + " text=" + text);
        lock (m_Yiyans)
        {
            if (!m_Yiyans.ContainsKey(id))
            {
                m_Yiyans.Add(id, new List<string>());
            }
            m_Yiyans[id].Add(text);
        }
        StoreFactory msg = NewMsg(SERVER_MESSAGE_ENUM.SERVER_SEND_YIYAN_SUC);
        msg.WriteInt(GameError.OUTER_RESULT_SUCCEED);
        Send(s, msg);
    }

    void GetYiyan(Session s, LoadFactory ar, CLIENT_MESSAGE_ENUM type)
    {
        int id = ar.ReadInt();
        int serial = ar.ReadInt();
        Print(type + " id=" + id + " serial=" + serial);

        StoreFactory msg = NewMsg(SERVER_MESSAGE_ENUM.SERVER_GET_YIYAN_SUC);
        msg.WriteInt(id);
        msg.WriteInt(0);
        msg.WriteInt(serial);
        lock (m_Yiyans)
        {
            List<string> texts;
            m_Yiyans.TryGetValue(id, out texts);
            for (int i = 0; i < 10; ++i)
            {
                byte[] text = new byte[141];
                if (texts != null && serial + i < texts.Count)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(texts[serial + i]);
                    Array.Copy(bytes, text, Math.Min(bytes.Length, text.Length));
                }
                WriteBytes(msg, text);
            }
        }
        Send(s, msg);
    }

    /// <summary>
    /// Builds the message from args[first..] as CustomLayouts gives its layout.
    /// </summary>
    static StoreFactory Build(SERVER_MESSAGE_ENUM type, IMarsList args, uint first)
    {
        StoreFactory msg = NewMsg(type);
        string[] fields = CustomLayouts[type].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        uint pos = first;
        if (fields.Length > 0 && fields[0] == "*")
        {
            uint count_at = BeginCount(msg);
            int items = 0;
            for (; pos < args.GetCount(); ++items)
            {
                WriteFields(msg, fields.Skip(1), args, ref pos);
            }
            EndCount(msg, count_at, items);
        }
        else
        {
            WriteFields(msg, fields, args, ref pos);
        }
        return msg;
    }

    static void WriteFields(StoreFactory msg, IEnumerable<string> fields, IMarsList args, ref uint pos)
    {
        foreach (string field in fields)
        {
            uint count_at;
            int items = 0;
            switch (field)
            {
                case "b":
                    msg.WriteByte((byte)args.GetInt(pos++));
                    break;
                case "w":
                    msg.WriteWord((ushort)args.GetInt(pos++));
                    break;
                case "i":
                    msg.WriteInt(args.GetInt(pos++));
                    break;
                case "f":
                    msg.WriteFloat(args.GetFloat(pos++));
                    break;
                case "n":
                    byte[] name = new byte[33];
                    byte[] bytes = args.GetUtf8Bytes(pos++);
                    Array.Copy(bytes, name, Math.Min(bytes.Length, 32));
                    WriteBytes(msg, name);
                    break;
                case "s":
                    string text = string.Join(" ", Enumerable.Range((int)pos, (int)(args.GetCount() - pos)).Select(i => ValueText(args, (uint)i)));
                    WriteBytes(msg, Encoding.UTF8.GetBytes(text));
                    pos = args.GetCount();
                    break;
                case "r":
                    // A name not in the record table goes as the first index past it.
                    msg.WriteWord((ushort)(args.GetUtf8String(pos++) == RecordName ? 0 : 1));
                    break;
                case "P":
                    count_at = BeginCount(msg);
                    for (; pos < args.GetCount() && args.GetType(pos) == MARSType.MRSTY_UTF8STR; pos += 2, ++items)
                    {
                        // A name not in the property table goes as the first index past it.
                        int index = Array.IndexOf(PropNames, args.GetUtf8String(pos));
                        if (index < 0)
                        {
                            index = PropNames.Length;
                        }
                        msg.WriteWord((ushort)index);
                        WriteValue(msg, index < PropTypes.Length ? PropTypes[index] : OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DWORD, args, pos + 1);
                    }
                    EndCount(msg, count_at, items);
                    break;
                case "V":
                    msg.WriteWord((ushort)((args.GetCount() - pos) / RecordCols.Length));
                    for (int col = 0; pos < args.GetCount(); ++pos, col = (col + 1) % RecordCols.Length)
                    {
                        WriteValue(msg, RecordCols[col], args, pos);
                    }
                    break;
                case "G":
                    count_at = BeginCount(msg);
                    for (; pos < args.GetCount(); pos += 3, ++items)
                    {
                        int col = args.GetInt(pos + 1);
                        msg.WriteWord((ushort)args.GetInt(pos));
                        msg.WriteByte((byte)col);
                        WriteValue(msg, RecordCols[Math.Min(col, RecordCols.Length - 1)], args, pos + 2);
                    }
                    EndCount(msg, count_at, items);
                    break;
                case "M":
                    count_at = BeginCount(msg);
                    for (; pos < args.GetCount(); pos += 3, ++items)
                    {
                        msg.WriteByte((byte)args.GetInt(pos));
                        msg.WriteWord((ushort)args.GetInt(pos + 1));
                        msg.WriteString(args.GetUtf8Bytes(pos + 2));
                    }
                    EndCount(msg, count_at, items);
                    break;
            }
        }
    }

    static uint BeginCount(StoreFactory msg)
    {
        uint at = msg.GetLength();
        msg.WriteWord(0);
        return at;
    }

    static void EndCount(StoreFactory msg, uint at, int count)
    {
        uint end = msg.GetLength();
        msg.Seek(at);
        msg.WriteWord((ushort)count);
        msg.Seek(end);
    }

    static void WriteValue(StoreFactory msg, OUTER_DATA_TYPE_ENUM type, IMarsList args, uint i)
    {
        switch (type)
        {
            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_BYTE: msg.WriteByte((byte)args.GetInt(i)); break;
            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_WORD: msg.WriteWord((ushort)args.GetInt(i)); break;
            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DWORD: msg.WriteInt(args.GetInt(i)); break;
            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_QWORD: msg.WriteInt64(args.GetLong(i)); break;
            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_FLOAT: msg.WriteFloat(args.GetFloat(i)); break;
            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DOUBLE: msg.WriteDouble(args.GetDouble(i)); break;
            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_UTF8STR: msg.WriteString(args.GetUtf8Bytes(i)); break;
        }
    }

    // Typed values as the client's custom and role messages carry them: a MARSType byte, then the value.
    static MarsList ReadTyped(LoadFactory ar, int count)
    {
        MarsList args = new MarsList();
        for (int i = 0; i < count; ++i)
        {
            switch ((MARSType)ar.ReadByte())
            {
                case MARSType.MRSTY_INT: args.IncInt(ar.ReadInt()); break;
                case MARSType.MRSTY_LONG: args.IncLong(ar.ReadInt64()); break;
                case MARSType.MRSTY_FLOAT: args.IncFloat(ar.ReadFloat()); break;
                case MARSType.MRSTY_DOUBLE: args.IncDouble(ar.ReadDouble()); break;
                case MARSType.MRSTY_UTF8STR: args.IncUtf8Bytes(ar.ReadString()); break;
                case MARSType.MRSTY_OBJECT: args.IncObject(ar.ReadObject()); break;
                default: throw new Exception("unknown argument type");
            }
        }
        return args;
    }

    static void WriteTyped(StoreFactory msg, IMarsList args, uint first)
    {
        for (uint i = first; i < args.GetCount(); ++i)
        {
            msg.WriteByte((byte)args.GetType(i));
            switch (args.GetType(i))
            {
                case MARSType.MRSTY_INT: msg.WriteInt(args.GetInt(i)); break;
                case MARSType.MRSTY_LONG: msg.WriteInt64(args.GetLong(i)); break;
                case MARSType.MRSTY_FLOAT: msg.WriteFloat(args.GetFloat(i)); break;
                case MARSType.MRSTY_DOUBLE: msg.WriteDouble(args.GetDouble(i)); break;
                case MARSType.MRSTY_UTF8STR: msg.WriteString(args.GetUtf8Bytes(i)); break;
                case MARSType.MRSTY_OBJECT: msg.WriteObject(args.GetObject(i)); break;
            }
        }
    }

    static void WriteBytes(StoreFactory msg, byte[] bytes)
    {
        foreach (byte b in bytes)
        {
            msg.WriteByte(b);
        }
    }

    // A fixed-size text field, up to its first zero byte.
    static string ReadFixed(LoadFactory ar, uint size)
    {
        byte[] buf = new byte[size];
        ar.Read(buf, size);
        int len = Array.IndexOf(buf, (byte)0);
        return Encoding.UTF8.GetString(buf, 0, len < 0 ? buf.Length : len);
    }

    static string ValueText(IMarsList args, uint i)
    {
        switch (args.GetType(i))
        {
            case MARSType.MRSTY_INT: return args.GetInt(i).ToString();
            case MARSType.MRSTY_LONG: return args.GetLong(i).ToString();
            case MARSType.MRSTY_FLOAT: return args.GetFloat(i).ToString();
            case MARSType.MRSTY_DOUBLE: return args.GetDouble(i).ToString();
            case MARSType.MRSTY_UTF8STR: return args.GetUtf8String(i);
            case MARSType.MRSTY_OBJECT: return args.GetObject(i).GetIdent() + "-" + args.GetObject(i).GetSerial();
        }
        return "";
    }

    static string Format(IMarsList args)
    {
        return "[" + string.Join(", ", Enumerable.Range(0, (int)args.GetCount())
            .Select(i => args.GetType((uint)i).ToString().Substring(6).ToLower() + " " + ValueText(args, (uint)i))) + "]";
    }
}
