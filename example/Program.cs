/*
 * A console program drives the client library. Main builds a Core, a SocketClient and an
 * ExampleHandler, attaches the handler to the socket's receiver, and connects to the address and
 * port given on the command line. A background thread only queues typed lines. The main thread
 * alternates Core.Update, running each queued line through Run, and a short sleep, so every
 * library call happens on the main thread. Run maps a command to one NetSender or SocketClient
 * call, or prints a read of the client's replica through Show and Props. Any line it cannot match
 * prints Usage.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MyNet;

/// <summary>
/// Does what a game does with the library: a core, a socket with the game's message handler,
/// Core.Update once a frame, and between frames the commands typed on standard input.
/// </summary>
public static class Program
{
    /// <summary>
    /// Run prints this whenever a line matches no command with its argument count, or when a number
    /// in the line fails to parse.
    /// </summary>
    const string Usage = "commands: version | account <name> <password> | login <name> <password> | verify <name> <password> <code>"
        + " | relogin <name> <login-string> | role <index> <name> [args...] | choose <name> | ready | say <text...>"
        + " | custom <args...> | move <mode> <floats...> | yiyan|yiyanchs <id> <text> | getyiyan|getyiyanchs <id> <serial>"
        + " | roles | show [ident] | view <id> [item] | disconnect | connect <address> <port> | quit";

    public static int Main(string[] args)
    {
        // A wrong argument count exits with code 2. args[1] is parsed only at the Connect call, so
        // a port that is not a number throws there, after the core and entities already exist.
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: example <address> <port>");
            return 2;
        }

        // The core is initialized before any entity is created from it. The handler and the main
        // entity are both set before Connect is called.
        Core core = new Core();
        core.Initialize();
        SocketClient sock = core.CreateEntity<SocketClient>();
        ExampleHandler handler = core.CreateEntity<ExampleHandler>();
        sock.GetGameReceiver().SetGameMsgHander(handler);
        core.SetMainEntity(sock);
        sock.Connect(args[0], int.Parse(args[1]));

        // Standard input is read on its own thread, so the frames go on while nothing is typed.
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // At end of input ReadLine returns null and "quit" is queued, so exhausting or closing
        // standard input shuts the client down just as typing quit does. Being a background
        // thread, it does not keep the process alive after Main returns while it is blocked in
        // ReadLine.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            lines.Enqueue("quit");
        }) { IsBackground = true }.Start();

        // Each pass is one frame: one Update, then every line queued so far, then a 20 ms sleep.
        // That caps the loop at about 50 frames a second, and fewer when Update or a command takes
        // time.
        while (true)
        {
            core.Update();
            string line;
            while (lines.TryDequeue(out line))
            {
                // Trim lets " quit " match as well. ShutDown runs before Main returns 0, and any
                // lines queued after quit are never run.
                if (line.Trim() == "quit")
                {
                    core.ShutDown();
                    return 0;
                }
                Run(sock, line, Console.Out);
            }
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Runs one command: a NetSender call or a read of the replica.
    /// </summary>
    public static void Run(SocketClient sock, string line, TextWriter output)
    {
        // Only spaces separate words, so a tab stays inside a word. A blank line has no words and
        // returns without printing usage.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        NetSender sender = sock.GetGameSender();
        try
        {
            // The key is the command plus its argument count: "login name pass" becomes "login/2".
            // A known command with the wrong count, such as "login name" (login/1), misses here;
            // unless the second switch accepts it, the line ends at the usage text.
            switch (words[0] + "/" + (words.Length - 1))
            {
                case "version/0":
                    sender.GetVersion();
                    return;
                case "account/2":
                    sender.AccountCreate(Bytes(words[1]), Bytes(words[2]));
                    return;
                case "login/2":
                    sender.Login(Bytes(words[1]), Bytes(words[2]));
                    return;
                case "verify/3":
                    // LoginVerify and LoginByString take their arrays by ref, so each converted
                    // array needs its own local variable.
                    byte[] account = Bytes(words[1]), password = Bytes(words[2]), code = Bytes(words[3]);
                    sender.LoginVerify(ref account, ref password, ref code);
                    return;
                case "relogin/2":
                    byte[] name = Bytes(words[1]), login_string = Bytes(words[2]);
                    sender.LoginByString(ref name, ref login_string);
                    return;
                case "choose/1":
                    sender.ChooseRole(Bytes(words[1]));
                    return;
                case "ready/0":
                    sender.ClientReady();
                    return;
                case "yiyan/2":
                    sock.SendYiyanContent(int.Parse(words[1]), Bytes(words[2]));
                    return;
                case "yiyanchs/2":
                    sock.SendYiyanContentCHS(int.Parse(words[1]), Bytes(words[2]));
                    return;
                case "getyiyan/2":
                    sock.GetYiyanContent(int.Parse(words[1]), int.Parse(words[2]));
                    return;
                case "getyiyanchs/2":
                    sock.GetYiyanContentCHS(int.Parse(words[1]), int.Parse(words[2]));
                    return;
                case "roles/0":
                    NetAccept receiver = sock.GetGameReceiver();
                    // Each role is printed with its index, name and parameter, the last two
                    // rendered by ExampleHandler.Text, so byte arrays show as text.
                    for (int i = 0; i < receiver.GetRoleCount(); ++i)
                    {
                        output.WriteLine("role " + i + ": " + ExampleHandler.Text(receiver.GetRoleName(i)) + " (" + ExampleHandler.Text(receiver.GetRoleParam(i)) + ")");
                    }
                    return;
                case "show/0":
                case "show/1":
                    NetClient client = sock.GetNetClient();
                    // With no ident the current player is shown; otherwise the scene object with
                    // that ident is shown. Show prints "no such object" when the lookup gives
                    // null.
                    NetWorldObj obj = words.Length == 1 ? client.GetCurrentPlayer() : client.GetSceneObj(words[1]);
                    Show(obj, output);
                    return;
                case "view/1":
                case "view/2":
                    NetView view = sock.GetNetClient().GetViewByIdent(words[1]);
                    // With one word the view itself is described, and with two the named item
                    // inside it. A missing view leaves item null whether or not an item was named,
                    // so both cases print the same message.
                    NetObj item = view != null && words.Length == 3 ? view.GetViewObjByIdent(words[2]) : view;
                    if (item == null)
                    {
                        output.WriteLine("no such view or item");
                        return;
                    }
                    // view == item tells the two cases apart, and only the view case prints the
                    // capacity.
                    output.WriteLine((view == item ? "view " + words[1] + " capacity " + view.GetCapacity() : "item " + words[2]) + ":" + Props(item));
                    return;
                case "disconnect/0":
                    sock.Disconnect();
                    return;
                case "connect/2":
                    sock.Connect(words[1], int.Parse(words[2]));
                    return;
            }
            // Commands that take any number of arguments.
            string rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "role" when words.Length >= 3:
                    // The index must parse as an int, the name is taken as a string, and the
                    // remaining words follow as typed by Typed. "role 0 hero 3 1.5 x" gives 0,
                    // "hero", then int 3, float 1.5 and string x.
                    sender.CreateRole(new MarsList() + int.Parse(words[1]) + words[2] + Typed(words.Skip(3)));
                    return;
                case "say" when words.Length >= 2:
                    // rest is the text after the command word, with outer spaces trimmed but inner
                    // spacing kept, so "say  hi   there" sends "hi   there".
                    sender.Speech(Bytes(rest));
                    return;
                case "custom" when words.Length >= 2:
                    sender.Custom(Typed(words.Skip(1)));
                    return;
                case "move" when words.Length >= 2:
                    // The list is the mode, the float count, then the floats: "move 1 2.5 3" gives
                    // int 1, int 2, float 2.5, float 3, and "move 1" gives mode 1 with count 0.
                    // Floats parse with the invariant culture, so a point is the decimal separator
                    // whatever the system culture. A word that is not a number throws
                    // FormatException and leads to the usage line.
                    IMarsList move = new MarsList() + int.Parse(words[1]) + (words.Length - 2);
                    foreach (string word in words.Skip(2))
                    {
                        move = move + float.Parse(word, CultureInfo.InvariantCulture);
                    }
                    sender.RequestMove(move);
                    return;
            }
        }
        catch (FormatException)
        {
            // A number that does not parse falls through to the usage line.
        }
        output.WriteLine(Usage);
    }

    static byte[] Bytes(string text)
    {
        // Returns the UTF-8 bytes of the text with no terminating zero; every command argument
        // sent as bytes goes through here.
        return Encoding.UTF8.GetBytes(text);
    }

    // An integer goes as int, a number with a point as float, anything else as a string.
    static IMarsList Typed(System.Collections.Generic.IEnumerable<string> words)
    {
        IMarsList args = new MarsList();
        foreach (string word in words)
        {
            int i;
            float f;
            // int.TryParse fails outside the int range, so 99999999999 has no point and goes as a
            // string. 1e5 also stays a string, because only words containing a point try float. -4
            // goes as an int and 2.5 as a float.
            if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                args.IncInt(i);
            }
            else if (word.Contains('.') && float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
            {
                args.IncFloat(f);
            }
            else
            {
                args.IncUtf8String(word);
            }
        }
        return args;
    }

    // The object's properties, location, destination, mode and link, and each record's rows.
    static void Show(NetWorldObj obj, TextWriter output)
    {
        if (obj == null)
        {
            output.WriteLine("no such object");
            return;
        }
        // The same eight variables are reused for the location, destination and link position, so
        // each line is written out before the next Get call overwrites them.
        float x, y, z, orient, move, rotate, jump, gravity;
        output.WriteLine("object " + obj.GetIdent() + ":" + Props(obj));
        obj.GetLocation(out x, out y, out z, out orient);
        output.WriteLine("  location " + x + " " + y + " " + z + " " + orient);
        obj.GetDestination(out x, out y, out z, out orient, out move, out rotate, out jump, out gravity);
        output.WriteLine("  destination " + x + " " + y + " " + z + " " + orient + " speeds " + move + " " + rotate + " " + jump + " " + gravity + " mode " + obj.GetMode());
        obj.GetLinkPos(out x, out y, out z, out orient);
        // An empty link ident prints as "none", and the link position is still printed after it.
        output.WriteLine("  link " + (obj.GetLinkIdent() == "" ? "none" : obj.GetLinkIdent()) + " " + x + " " + y + " " + z + " " + orient);

        MarsList records = new MarsList();
        // Each item of records is read as a record name; a record with no rows still prints its
        // heading line.
        obj.GetRecordList(new MarsList(), records);
        for (uint r = 0; r < records.GetCount(); ++r)
        {
            string name = records.GetUtf8String(r);
            output.WriteLine("  record " + name + ": " + obj.GetRecordRows(name) + " rows");
            for (int row = 0; row < obj.GetRecordRows(name); ++row)
            {
                string cells = "";
                for (int col = 0; col < obj.GetRecordCols(name); ++col)
                {
                    // The column's type picks the query. Any type not listed, such as a string
                    // column, falls to the UTF-8 string query.
                    switch (obj.GetRecordColType(name, (uint)col))
                    {
                        case MARSType.MRSTY_INT: cells += " " + obj.QueryRecordInt(name, row, col); break;
                        case MARSType.MRSTY_LONG: cells += " " + obj.QueryRecordInt64(name, row, col); break;
                        case MARSType.MRSTY_FLOAT: cells += " " + obj.QueryRecordFloat(name, row, col); break;
                        case MARSType.MRSTY_DOUBLE: cells += " " + obj.QueryRecordDouble(name, row, col); break;
                        default: cells += " " + obj.QueryRecordUtf8String(name, row, col); break;
                    }
                }
                output.WriteLine("    row " + row + ":" + cells);
            }
        }
    }

    /// <summary>
    /// Each property comes back as " name=value" with a leading space, so it appends straight after
    /// a heading like "object 5:" to give "object 5: Name=hero Index=0". An object with no
    /// properties gives an empty string. Types other than the four numeric ones are read as
    /// strings.
    /// </summary>
    static string Props(NetObj obj)
    {
        MarsList names = new MarsList();
        obj.GetPropList(new MarsList(), names);
        string text = "";
        for (uint i = 0; i < names.GetCount(); ++i)
        {
            string name = names.GetUtf8String(i);
            switch (obj.GetPropType(name))
            {
                case MARSType.MRSTY_INT: text += " " + name + "=" + obj.QueryPropInt(name); break;
                case MARSType.MRSTY_LONG: text += " " + name + "=" + obj.QueryPropLong(name); break;
                case MARSType.MRSTY_FLOAT: text += " " + name + "=" + obj.QueryPropFloat(name); break;
                case MARSType.MRSTY_DOUBLE: text += " " + name + "=" + obj.QueryPropDouble(name); break;
                default: text += " " + name + "=" + obj.QueryPropString(name); break;
            }
        }
        return text;
    }
}
