using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using MyNet;
using Xunit;

/// <summary>
/// Collects the lines written to it, from any thread.
/// </summary>
public class Lines : TextWriter
{
    private readonly List<string> m_Lines = new List<string>();
    private int m_nNext;

    public override Encoding Encoding { get { return Encoding.UTF8; } }

    public override void WriteLine(string value)
    {
        lock (m_Lines)
        {
            m_Lines.Add(value);
        }
    }

    /// <summary>
    /// The first line from the last one taken on that starts with prefix, or null; taking it moves
    /// past it.
    /// </summary>
    public string Take(string prefix)
    {
        lock (m_Lines)
        {
            for (int i = m_nNext; i < m_Lines.Count; ++i)
            {
                if (m_Lines[i].StartsWith(prefix))
                {
                    m_nNext = i + 1;
                    return m_Lines[i];
                }
            }
            return null;
        }
    }

    public int Count(string prefix)
    {
        lock (m_Lines)
        {
            return m_Lines.FindAll(line => line.StartsWith(prefix)).Count;
        }
    }
}

/// <summary>
/// The game server stand-in on a free port, and a client joined as the example joins it: a core,
/// a SocketClient created through it and the example's handler, its lines collected in Calls.
/// </summary>
public sealed class Net : IDisposable
{
    public readonly Lines ServerLog = new Lines();
    public readonly Lines Calls = new Lines();
    public readonly GameServer Server;
    public readonly int Port;
    public readonly Core Core = new Core();
    public readonly SocketClient Sock;

    public Net(bool connect = true)
    {
        // The lines hold numbers; they are written the same on every machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The socket callbacks run on the thread pool; the tests running beside them must not
        // starve it.
        ThreadPool.SetMinThreads(32, 32);
        Server = new GameServer(ServerLog);
        Port = Server.Start(0);
        Core.Initialize();
        Sock = Core.CreateEntity<SocketClient>();
        ExampleHandler handler = Core.CreateEntity<ExampleHandler>();
        handler.SetWriter(Calls);
        Sock.GetGameReceiver().SetGameMsgHander(handler);
        Core.SetMainEntity(Sock);
        if (connect)
        {
            Sock.Connect("127.0.0.1", Port);
            Wait("OnConnect True");
        }
    }

    public NetSender Sender { get { return Sock.GetGameSender(); } }
    public NetClient Client { get { return Sock.GetNetClient(); } }
    public NetWorldObj Player { get { return Client.GetCurrentPlayer(); } }

    /// <summary>
    /// Runs frames until a callback line that starts with prefix arrives, and returns it.
    /// </summary>
    public string Wait(string prefix)
    {
        string line = null;
        Until(() => (line = Calls.Take(prefix)) != null, "callback " + prefix);
        return line;
    }

    /// <summary>
    /// Runs frames until the stand-in prints a line that starts with prefix, and returns it.
    /// </summary>
    public string WaitServer(string prefix)
    {
        string line = null;
        Until(() => (line = ServerLog.Take(prefix)) != null, "server line " + prefix);
        return line;
    }

    /// <summary>
    /// Runs frames until done, for at most 5 seconds.
    /// </summary>
    public void Until(Func<bool> done, string what)
    {
        DateTime end = DateTime.Now.AddSeconds(5);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "no " + what);
            Core.Update();
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// A new account logged in, a role made and chosen: the player is in the scene, with its
    /// property and record tables.
    /// </summary>
    public void Enter(string name)
    {
        Sender.AccountCreate(Bytes(name), Bytes("pw"));
        Wait("OnAccountCreate");
        Sender.Login(Bytes(name), Bytes("pw"));
        Wait("OnLoginSucceed");
        Sender.CreateRole(new MarsList() + 1 + name);
        Wait("OnLoginSucceed");
        Sender.ChooseRole(Bytes(name));
        Wait("OnRecordAddRow");
    }

    /// <summary>
    /// The player's ident and serial, as server messages carry them.
    /// </summary>
    public IMarsList PlayerId()
    {
        string[] parts = Player.GetIdent().Split('-');
        return new MarsList() + int.Parse(parts[0]) + int.Parse(parts[1]);
    }

    /// <summary>
    /// An object's ident (serial 1) and place, as SERVER_ADD_OBJECT carries them: location
    /// (x, 2, 3, 0.5), the same destination, move speed 1 and mode 2.
    /// </summary>
    public static IMarsList Placed(int ident, float x)
    {
        return new MarsList() + ident + 1 + x + 2f + 3f + 0.5f + x + 2f + 3f + 0.5f + 1f + 0f + 0f + 0f + 2;
    }

    /// <summary>
    /// Sends a custom message and runs frames until the callback line arrives.
    /// </summary>
    public string Custom(IMarsList args, string callback)
    {
        Assert.True(Sender.Custom(args));
        return Wait(callback);
    }

    public static byte[] Bytes(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    public void Dispose()
    {
        Core.ShutDown();
        Server.Stop();
    }
}
