/*
 * Tests of the game network client, run over real loopback TCP. Each test builds a Net helper that
 * exposes the client core, socket, sender and a test server, and records client callbacks in Calls
 * and server-side messages in ServerLog. The NetJobTests follow one pattern: send through Sender,
 * or through Custom with the name of the callback to wait for, then wait for that callback and
 * query the replicated objects, views or records. The NetRuleTests cover limits and error paths,
 * sometimes with a bare TcpListener in place of the test server. Frames on the wire end with two
 * 0xEE bytes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MyNet;
using Xunit;

/// <summary>
/// Jobs 6 to 15: the network client over a real socket to the game server stand-in.
/// </summary>
public class NetJobTests
{
    /// <summary>
    /// Role names and parameters come back from NetAccept as byte arrays, so they are decoded as
    /// UTF-8 before comparison with expected strings.
    /// </summary>
    static string Text(byte[] bytes)
    {
        return Encoding.UTF8.GetString(bytes);
    }

    [Fact]
    public void Job06_ConnectFramesHandledOnUpdateAndDisconnect()
    {
        using (Net net = new Net())
        {
            // The default Net constructor leaves the socket already CONNECTED, so no Connect call
            // or OnConnect wait is needed here.
            Assert.Equal(WORK_STATE_ENUM.CONNECTED, net.Sock.GetWorkState());

            // Two 0xEE bytes in a row inside the payload and a 0xEE as its last byte: escaped both
            // ways, and whole again at the other end.
            int inner = 0x11EEEE22, last = unchecked((int)0xEE000000);
            // The reply's first list item is the item count, which here is 3: "echo", inner and
            // last. The same is true in Job14, where six items give "int 6".
            Assert.True(net.Sender.Custom(new MarsList() + "echo" + inner + last));
            Thread.Sleep(300);
            // After the pause nothing has been delivered, so callbacks depend on the Update driven
            // by the Wait that follows, not on the arrival of the frame.
            Assert.Equal(0, net.Calls.Count("OnCustom"));   // frames wait for Update
            Assert.Equal("OnCustom [int 3, string echo, int " + inner + ", int " + last + "]", net.Wait("OnCustom"));

            Assert.True(net.Sock.Disconnect());
            Assert.Equal(WORK_STATE_ENUM.UNKNOW, net.Sock.GetWorkState());
            // Once disconnected, the sender refuses to send, so ClientReady reports false rather
            // than queueing the message.
            Assert.False(net.Sender.ClientReady());
        }
    }

    [Fact]
    public void Job07_VersionAndAccounts()
    {
        using (Net net = new Net())
        {
            net.Sender.GetVersion();
            // The version reply carries 768 and the server address as host and port. The port
            // varies per test, so it is read from net.Port.
            Assert.Equal("OnSetVersion 768 127.0.0.1:" + net.Port, net.Wait("OnSetVersion"));
            net.Sender.AccountCreate(Net.Bytes("ann"), Net.Bytes("pw"));
            Assert.Equal("OnAccountCreate " + GameError.OUTER_RESULT_SUCCEED, net.Wait("OnAccountCreate"));
            net.Sender.AccountCreate(Net.Bytes("ann"), Net.Bytes("other"));
            // A second create for the same account name arrives as an error-code callback, not as
            // OnAccountCreate.
            Assert.Equal("OnErrorCode " + GameError.CAS_ERR_ACCOUNT_DUPLICATE, net.Wait("OnErrorCode"));
        }
    }

    [Fact]
    public void Job08_LoginAndRoles()
    {
        using (Net net = new Net())
        {
            net.Sender.AccountCreate(Net.Bytes("bob"), Net.Bytes("pw"));
            net.Wait("OnAccountCreate");
            net.Sender.Login(Net.Bytes("bob"), Net.Bytes("bad"));
            Assert.Equal("OnErrorCode " + GameError.CAS_ERR_ACCOUNT_PSWD, net.Wait("OnErrorCode"));

            byte[] account = Net.Bytes("bob"), pswd = Net.Bytes("pw"), verify = Net.Bytes("1234");
            // LoginVerify takes its arrays by ref. The same account array is reused below for
            // LoginByString.
            Assert.True(net.Sender.LoginVerify(ref account, ref pswd, ref verify));
            Assert.Equal("OnLoginSucceed 0", net.Wait("OnLoginSucceed"));
            // The server log proves what went on the wire: the client adds version 768 and sends
            // the verify string along with the account and password.
            Assert.NotNull(net.ServerLog.Take("CLIENT_LOGIN version=768 verify=1234 account=bob password=pw"));

            // The four items are role index 2, name, and two parameters. The parameters later come
            // back joined as "mage 7".
            Assert.True(net.Sender.CreateRole(new MarsList() + 2 + "bobby" + "mage" + 7));
            // The number after OnLoginSucceed tracks the role count: 0 before the role was created
            // and 1 after.
            Assert.Equal("OnLoginSucceed 1", net.Wait("OnLoginSucceed"));

            // A reconnect by login string: its role list replaces the first one.
            byte[] login_string = Net.Bytes("token");
            Assert.True(net.Sender.LoginByString(ref account, ref login_string));
            Assert.Equal("OnLoginSucceed 1", net.Wait("OnLoginSucceed"));
            NetAccept accept = net.Sock.GetGameReceiver();
            // After the second login the count is still 1, not 2, so the new list replaced the old
            // one rather than being appended to it.
            Assert.Equal(1, accept.GetRoleCount());
            Assert.Equal("bobby", Text(accept.GetRoleName(0)));
            Assert.Equal("mage 7", Text(accept.GetRoleParam(0)));
            // A login string too long for the message is refused.
            byte[] too_long = new byte[600];
            // A 600-byte login string is refused before sending, and the call returns false.
            Assert.False(net.Sender.LoginByString(ref account, ref too_long));

            net.Sender.ChooseRole(Net.Bytes("bobby"));
            net.Wait("OnChooseSucceed");
            // ClientReady succeeds only after a role is chosen, and the server confirms it with
            // CLIENT_READY.
            Assert.True(net.Sender.ClientReady());
            net.WaitServer("CLIENT_READY");
        }
    }

    [Fact]
    public void Job09_SceneReplica()
    {
        using (Net net = new Net())
        {
            // Enter brings the player into a scene. Its Name and Index properties are already set,
            // as the asserts after it show.
            net.Enter("cat");
            NetWorldObj player = net.Player;
            // Scene idents are formatted as two numbers joined by a dash, as in "20-1"; the
            // player's ident matches the client's own.
            Assert.Equal(net.Client.GetPlayerIdent(), player.GetIdent());
            Assert.Equal("cat", player.QueryPropString("Name"));
            Assert.Equal(1, player.QueryPropInt("Index"));

            // One property of each type.
            net.Custom(new MarsList() + "SERVER_OBJECT_PROPERTY" + 0 + net.PlayerId() + "Level" + 7 + "Camp" + 300
                + "Exp" + 5000000000L + "Speed" + 1.5f + "Weight" + 2.25 + "Name" + "kit", "OnObjectProperty ");
            Assert.Equal(7, player.QueryPropInt("Level"));
            Assert.Equal(300, player.QueryPropInt("Camp"));
            Assert.Equal(5000000000L, player.QueryPropLong("Exp"));
            Assert.Equal(1.5f, player.QueryPropFloat("Speed"));
            Assert.Equal(2.25, player.QueryPropDouble("Weight"));
            Assert.Equal("kit", player.QueryPropString("Name"));

            net.Custom(new MarsList() + "SERVER_SCENE_PROPERTY" + "Name" + "world", "OnSceneProperty 1");
            Assert.Equal("world", net.Client.GetCurrentScene().QueryPropString("Name"));

            // Net.Placed(20, 1f) and Net.Placed(21, 2f) become objects "20-1" and "21-1". The
            // callback checked is for the last one added.
            net.Custom(new MarsList() + "SERVER_ADD_MORE_OBJECT" + Net.Placed(20, 1f) + "Name" + "a" + Net.Placed(21, 2f) + "Level" + 3, "OnAddObject 21-1");
            Assert.Equal("a", net.Client.GetSceneObj("20-1").QueryPropString("Name"));
            Assert.Equal(3, net.Client.GetSceneObj("21-1").QueryPropInt("Level"));
            net.Custom(new MarsList() + "SERVER_ADD_OBJECT" + Net.Placed(22, 3f) + "Name" + "orc", "OnAddObject 22-1 1");
            Assert.Equal("orc", net.Client.GetSceneObj("22-1").QueryPropString("Name"));
            // The count is 4: the three objects added here plus one present in the scene after
            // Enter.
            Assert.Equal(4u, net.Client.GetCurrentScene().GetSceneObjCount());

            net.Custom(new MarsList() + "SERVER_REMOVE_OBJECT" + 20 + 1, "OnRemoveObject 20-1");
            Assert.Null(net.Client.GetSceneObj("20-1"));
            net.Custom(new MarsList() + "SERVER_EXIT_SCENE", "OnExitScene");
        }
    }

    [Fact]
    public void Job10_Records()
    {
        using (Net net = new Net())
        {
            net.Enter("dan");
            NetWorldObj player = net.Player;
            string id = player.GetIdent();
            // After Enter the Bag table already has one row of seven columns, with "sword" in
            // column 6 of row 0.
            Assert.Equal(1u, player.GetRecordRows("Bag"));
            Assert.Equal(7u, player.GetRecordCols("Bag"));
            Assert.Equal("sword", player.QueryRecordUtf8String("Bag", 0, 6));

            // The row index 1 is followed by fourteen values that fill two rows of seven columns.
            // The callback reports start row 1 and count 2, so the table grows from 1 to 3 rows.
            net.Custom(new MarsList() + "SERVER_RECORD_ADDROW" + 0 + net.PlayerId() + "Bag" + 1
                + 2 + 3 + 4 + 5L + 6.5f + 7.5 + "axe" + 8 + 9 + 10 + 11L + 12.5f + 13.5 + "bow", "OnRecordAddRow " + id + " Bag 1 2");
            Assert.Equal(3u, player.GetRecordRows("Bag"));
            // Row 1 holds 2, 3, 4, 5L, 6.5f, 7.5, "axe", so column 2 is 4 and column 3 is the long
            // 5.
            Assert.Equal(4, player.QueryRecordInt("Bag", 1, 2));
            Assert.Equal(5L, player.QueryRecordInt64("Bag", 1, 3));
            Assert.Equal(6.5f, player.QueryRecordFloat("Bag", 1, 4));
            Assert.Equal(7.5, player.QueryRecordDouble("Bag", 1, 5));
            Assert.Equal("bow", player.QueryRecordUtf8String("Bag", 2, 6));

            net.Custom(new MarsList() + "SERVER_RECORD_GRID" + 0 + net.PlayerId() + "Bag" + 2 + 6 + "shield", "OnRecordSingleGrid " + id + " Bag 2 6");
            // A single-grid change raises two callbacks: the grid one waited for in Custom, and
            // OnRecordGrid checked here.
            net.Wait("OnRecordGrid " + id + " Bag 1");
            MarsList found = new MarsList();
            // The query list is table name, column, value and start row. The matching row index is
            // appended to found.
            player.FindRecordRow(new MarsList() + "Bag" + 6 + "shield" + 0, found);
            Assert.Equal(2, found.GetInt(0));

            net.Custom(new MarsList() + "SERVER_RECORD_DELROW" + 0 + net.PlayerId() + "Bag" + 1, "OnRecordRemoveRow " + id + " Bag 1");
            Assert.Equal(2u, player.GetRecordRows("Bag"));
            // Removing row 1 shifts the old row 2 up, so "shield" is now found in row 1.
            Assert.Equal("shield", player.QueryRecordUtf8String("Bag", 1, 6));

            net.Custom(new MarsList() + "SERVER_RECORD_CLEAR" + 0 + net.PlayerId() + "Bag", "OnRecordClear " + id + " Bag");
            Assert.Equal(0u, player.GetRecordRows("Bag"));
        }
    }

    [Fact]
    public void Job11_Views()
    {
        using (Net net = new Net())
        {
            net.Enter("eve");
            // View 3 has capacity 20 and one property. The trailing 1 in the callback is that
            // property count.
            net.Custom(new MarsList() + "SERVER_CREATE_VIEW" + 3 + 20 + "Name" + "bag", "OnCreateView 3 20 1");
            NetView view = net.Client.GetViewByIdent("3");
            Assert.Equal(20, view.GetCapacity());
            Assert.Equal("bag", view.QueryPropString("Name"));
            net.Custom(new MarsList() + "SERVER_VIEW_PROPERTY" + 3 + "Level" + 2, "OnViewProperty 3 1");
            Assert.Equal(2, view.QueryPropInt("Level"));

            net.Custom(new MarsList() + "SERVER_VIEW_ADD" + 3 + 1 + "Name" + "potion", "OnViewAdd 3 1 1");
            net.Custom(new MarsList() + "SERVER_VIEW_ADD" + 3 + 2 + "Name" + "elixir", "OnViewAdd 3 2 1");
            // A leading 1 selects a view item in place of a scene object: view 3, item 1.
            net.Custom(new MarsList() + "SERVER_OBJECT_PROPERTY" + 1 + 3 + 1 + "Level" + 9, "OnViewObjProperty 3 1 1");
            Assert.Equal(9, view.GetViewObjByIdent("1").QueryPropInt("Level"));

            // Renamed onto a taken name: the two items swap.
            net.Custom(new MarsList() + "SERVER_VIEW_CHANGE" + 3 + 1 + 2, "OnViewChange 3 1 2");
            Assert.Equal("potion", view.GetViewObjByIdent("2").QueryPropString("Name"));
            Assert.Equal("elixir", view.GetViewObjByIdent("1").QueryPropString("Name"));

            net.Custom(new MarsList() + "SERVER_VIEW_REMOVE" + 3 + 2, "OnViewRemove 3 2");
            Assert.Null(view.GetViewObjByIdent("2"));
            net.Custom(new MarsList() + "SERVER_DELETE_VIEW" + 3, "OnDeleteView 3");
            Assert.Null(net.Client.GetViewByIdent("3"));
        }
    }

    [Fact]
    public void Job12_Movement()
    {
        using (Net net = new Net())
        {
            net.Enter("fay");
            NetWorldObj player = net.Player;
            string id = player.GetIdent();
            float x, y, z, orient, move, rotate, jump, gravity;

            // The list is mode 1, an item count of 5, then the five floats. The destination fills
            // x, y, z, orient and move, and the remaining three stay 0.
            Assert.True(net.Sender.RequestMove(new MarsList() + 1 + 5 + 1.5f + 2.5f + 3.5f + 0.25f + 4f));
            Assert.Equal("CLIENT_REQUEST_MOVE mode=1 args=1.5 2.5 3.5 0.25 4", net.WaitServer("CLIENT_REQUEST_MOVE"));
            net.Wait("OnMoving " + id);
            player.GetDestination(out x, out y, out z, out orient, out move, out rotate, out jump, out gravity);
            Assert.Equal(new[] { 1.5f, 2.5f, 3.5f, 0.25f, 4f, 0f, 0f, 0f }, new[] { x, y, z, orient, move, rotate, jump, gravity });
            Assert.Equal(1, player.GetMode());

            net.Custom(new MarsList() + "SERVER_LOCATION" + net.PlayerId() + 7f + 8f + 9f + 1.5f, "OnLocation " + id);
            player.GetLocation(out x, out y, out z, out orient);
            Assert.Equal(new[] { 7f, 8f, 9f, 1.5f }, new[] { x, y, z, orient });

            // All destinations: each object with an item moves.
            net.Custom(new MarsList() + "SERVER_ADD_OBJECT" + Net.Placed(30, 1f), "OnAddObject 30-1");
            // Each item is an object id, eight floats and a mode. The player gets mode 4 and
            // object 30-1 gets mode 0, hence "OnAllDestination 2".
            net.Custom(new MarsList() + "SERVER_ALL_DEST" + net.PlayerId() + 5f + 5f + 5f + 0f + 1f + 0f + 0f + 0f + 4
                + 30 + 1 + 6f + 6f + 6f + 0f + 0f + 0f + 0f + 0f + 0, "OnAllDestination 2");
            // The player's OnMoving count is 2: one from RequestMove above and one from this
            // message.
            Assert.Equal(2, net.Calls.Count("OnMoving " + id));
            Assert.Equal(1, net.Calls.Count("OnMoving 30-1"));
            player.GetDestination(out x, out y, out z, out orient, out move, out rotate, out jump, out gravity);
            Assert.Equal(new[] { 5f, 5f, 5f, 1f }, new[] { x, y, z, move });
            Assert.Equal(4, player.GetMode());
            NetWorldObj other = net.Client.GetSceneObj("30-1");
            other.GetDestination(out x, out y, out z, out orient, out move, out rotate, out jump, out gravity);
            Assert.Equal(6f, x);

            // Object 30-1 is linked to the player with an offset. The player's ident is then
            // reported by GetLinkIdent.
            net.Custom(new MarsList() + "SERVER_LINK_TO" + 30 + 1 + net.PlayerId() + 0.5f + 0.5f + 0.5f + 0f, "OnLinkTo 30-1 " + id);
            Assert.Equal(id, other.GetLinkIdent());
            net.Custom(new MarsList() + "SERVER_LINK_MOVE" + 30 + 1 + net.PlayerId() + 0.75f + 0.5f + 0.5f + 0f, "OnLinkMove 30-1 " + id);
            other.GetLinkPos(out x, out y, out z, out orient);
            Assert.Equal(new[] { 0.75f, 0.5f, 0.5f, 0f }, new[] { x, y, z, orient });
            net.Custom(new MarsList() + "SERVER_UNLINK" + 30 + 1, "OnUnLink 30-1");
            // After SERVER_UNLINK the link ident is the empty string, not null.
            Assert.Equal("", other.GetLinkIdent());
        }
    }

    [Fact]
    public void Job13_ChatAndNotices()
    {
        using (Net net = new Net())
        {
            net.Enter("gus");
            Assert.True(net.Sender.Speech(Net.Bytes("hello there")));
            Assert.Equal("CLIENT_SPEECH text=hello there", net.WaitServer("CLIENT_SPEECH"));
            // The spoken text returns to the client as OnSpeech, tagged with the player's own
            // ident.
            Assert.Equal("OnSpeech " + net.Player.GetIdent() + " hello there", net.Wait("OnSpeech"));

            Assert.Equal("OnSystemInfo 240 welcome all", net.Custom(new MarsList() + "SERVER_SYSTEM_INFO" + 240 + "welcome" + "all", "OnSystemInfo"));
            Assert.Equal("OnWarning 2 careful", net.Custom(new MarsList() + "SERVER_WARNING" + 2 + "careful", "OnWarning"));
            // The 33-byte name ends at its first zero.
            Assert.Equal("OnFromGmcc 7 GM hi", net.Custom(new MarsList() + "SERVER_FROM_GMCC" + 7 + "GM" + "hi", "OnFromGmcc"));
            Assert.Equal("OnQueue 2 15", net.Custom(new MarsList() + "SERVER_QUEUE" + 2 + 15, "OnQueue"));
            net.Custom(new MarsList() + "SERVER_IDLE", "OnIdle");
            // The callback reports the menu's object ident 4-5 and the count 2 that comes with it.
            Assert.Equal("OnMenu 4-5 2", net.Custom(new MarsList() + "SERVER_MENU" + 4 + 5 + 1 + 2 + "Buy" + 2 + 3 + "Sell", "OnMenu"));
            net.Custom(new MarsList() + "SERVER_CLEAR_MENU", "OnClearMenu");
            Assert.Equal("OnTeriminate 3", net.Custom(new MarsList() + "SERVER_TERMIRATE" + 3, "OnTeriminate"));
        }
    }

    [Fact]
    public void Job14_CustomMessages()
    {
        using (Net net = new Net())
        {
            // The object item is added with IncObject, because the list's + operator is not used
            // for GAMEID here.
            IMarsList args = new MarsList() + "ping" + 42 + 1234567890123L + 1.5f + 2.25;
            args.IncObject(new GAMEID(5, 6));
            Assert.Equal("OnCustom [int 6, string ping, int 42, long 1234567890123, float 1.5, double 2.25, object 5-6]", net.Custom(args, "OnCustom"));
            // On the server the client's string arrives as utf8str, while the client-side callback
            // lists it as string.
            Assert.Equal("CLIENT_CUSTOM args=[utf8str ping, int 42, long 1234567890123, float 1.5, double 2.25, object 5-6]", net.WaitServer("CLIENT_CUSTOM"));
        }
    }

    [Fact]
    public void Job15_ShortMessages()
    {
        using (Net net = new Net())
        {
            // Both the CHS and plain send variants answer with OnSendYiyanSuc.
            net.Sock.SendYiyanContentCHS(7, Net.Bytes("first"));
            Assert.Equal("OnSendYiyanSuc " + GameError.OUTER_RESULT_SUCCEED, net.Wait("OnSendYiyanSuc"));
            net.Sock.SendYiyanContent(7, Net.Bytes("second"));
            net.Wait("OnSendYiyanSuc");

            // A request goes at most once per 2 s, the first 2 s after the socket was made.
            Thread.Sleep(2100);
            // The CHS and plain requests are made back to back. Only the CHS one reaches the
            // server, as the count of 1 after the pause shows.
            net.Sock.GetYiyanContentCHS(7, 0);
            net.Sock.GetYiyanContent(7, 0);
            Assert.Equal("OnGetYiyanSuc 7 first second" + new string(' ', 8), net.Wait("OnGetYiyanSuc"));
            Assert.Equal("CLIENT_GET_YIYANCHS id=7 serial=0", net.WaitServer("CLIENT_GET_YIYAN"));
            Thread.Sleep(200);
            Assert.Equal(1, net.ServerLog.Count("CLIENT_GET_YIYAN"));
        }
    }
}

/// <summary>
/// The rules and error paths that the network jobs rest on.
/// </summary>
public class NetRuleTests
{
    [Fact]
    public void SocketClient_RefusesWhatItCannotSendAndSurvivesALostLink()
    {
        using (Net net = new Net())
        {
            // Length 0xffff is refused and 0xfffe is accepted, so 0xfffe is the largest payload
            // SendData takes.
            Assert.False(net.Sock.SendData(new byte[0xffff], 0xffff));
            Assert.True(net.Sock.SendData(new byte[0xfffe], 0xfffe));

            // The server closes the link: the client keeps running, out of CONNECTED.
            net.Server.Stop();
            // The client notices the closed link on its own. Update then runs without throwing,
            // and later sends are refused.
            net.Until(() => net.Sock.GetWorkState() != WORK_STATE_ENUM.CONNECTED, "link marked closed");
            net.Core.Update();
            Assert.False(net.Sock.SendData(new byte[] { 10 }, 1));
        }
    }

    [Fact]
    public void SocketClient_FramesSentWhileOthersArePendingArriveWhole()
    {
        // A server of the test's own that reads nothing until all is sent, so sends stay pending.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Net(false) leaves the socket unconnected, so the test connects by hand to its own
        // listener and waits for OnConnect.
        using (Net net = new Net(false))
        {
            net.Sock.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (Socket server = listener.AcceptSocket())
            {
                net.Wait("OnConnect True");
                MemoryStream expected = new MemoryStream();
                for (int i = 1; i <= 100; ++i)
                {
                    byte[] frame = new byte[60000];
                    // Fill bytes run from 1 to 100 and never equal 0xEE, so no escaping happens.
                    // Each frame goes on the wire as it is, followed by 0xEE 0xEE.
                    Array.Fill(frame, (byte)i);
                    Assert.True(net.Sock.SendData(frame, (uint)frame.Length));
                    expected.Write(frame);
                    expected.Write(new byte[] { 0xEE, 0xEE });
                }
                // With 100 frames of 60000 bytes plus 2 terminator bytes, 6000200 bytes must
                // arrive, in order and whole.
                byte[] got = new byte[expected.Length];
                int count = 0;
                server.ReceiveTimeout = 5000;
                while (count < got.Length)
                {
                    count += server.Receive(got, count, got.Length - count, SocketFlags.None);
                }
                Assert.True(expected.ToArray().AsSpan().SequenceEqual(got));
            }
        }
        listener.Stop();
    }

    [Fact]
    public void SocketClient_ConnectToAClosedPortFails()
    {
        // The port is taken from a started listener that is then stopped, so the connect below
        // targets a port nobody listens on.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using (Net net = new Net(false))
        {
            net.Sock.Connect("127.0.0.1", port);
            net.Wait("OnConnect False");
            // A refused connect leaves the state FAILED, not UNKNOW.
            Assert.Equal(WORK_STATE_ENUM.FAILED, net.Sock.GetWorkState());
        }
    }

    [Fact]
    public void SocketClient_AFullQueueRefusesFrames()
    {
        using (Net net = new Net())
        {
            // Without frames the answers stay queued; the queue holds 8 * 255 of them.
            for (int i = 0; i < 2100; ++i)
            {
                Assert.True(net.Sender.Custom(new MarsList() + "flood" + i));
            }
            // The test waits until the server has logged all 2100 messages and the client socket
            // has no unread bytes. The extra second lets the client finish queueing the answers
            // before the single Update.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (net.ServerLog.Count("CLIENT_CUSTOM") < 2100 && DateTime.Now < end)
            {
                Thread.Sleep(10);
            }
            while (net.Sock.GetSocket().Available > 0 && DateTime.Now < end)
            {
                Thread.Sleep(10);
            }
            Thread.Sleep(1000);
            net.Core.Update();
            // Of 2100 answers, only 8 * 255 = 2040 are queued and delivered.
            Assert.Equal(8 * 255, net.Calls.Count("OnCustom"));
            // The last one delivered is index 2039, so answers 0 to 2039 were kept and the 60
            // after them were dropped.
            Assert.Equal("OnCustom [int 2, string flood, int 2039]", net.Calls.Take("OnCustom [int 2, string flood, int 2039]"));
        }
    }

    [Fact]
    public void NetAccept_RefusesShortMessages()
    {
        // A server of the test's own, to send frames that the stand-in never builds.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (Net net = new Net(false))
        {
            net.Sock.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (Socket server = listener.AcceptSocket())
            {
                net.Wait("OnConnect True");
                // Each frame is a message type byte, a body, then 0xEE 0xEE. The first three
                // bodies are too short. The last has two little-endian ints, 2 and 15.
                server.Send(new byte[]
                {
                    (byte)SERVER_MESSAGE_ENUM.SERVER_LOCATION, 1, 0, 0, 0, 0xEE, 0xEE,
                    (byte)SERVER_MESSAGE_ENUM.SERVER_QUEUE, 1, 0xEE, 0xEE,
                    (byte)SERVER_MESSAGE_ENUM.SERVER_ALL_DEST, 1, 0, 0xEE, 0xEE,     // one item announced, none sent
                    (byte)SERVER_MESSAGE_ENUM.SERVER_QUEUE, 2, 0, 0, 0, 15, 0, 0, 0, 0xEE, 0xEE,
                });
                // The valid frame is sent last, so waiting for its callback means the short frames
                // ahead of it have been handled.
                Assert.Equal("OnQueue 2 15", net.Wait("OnQueue"));
                Assert.Equal(0, net.Calls.Count("OnLocation") + net.Calls.Count("OnAllDestination"));
                Assert.Equal(1, net.Calls.Count("OnQueue"));
            }
        }
        listener.Stop();
    }

    [Fact]
    public void NetAccept_RefusesAPropertyIndexPastTheTable()
    {
        using (Net net = new Net())
        {
            net.Enter("hal");
            // "Nope" is not in the property table, so the whole message is refused. Level is then
            // not set either, even though it follows a valid name.
            net.Custom(new MarsList() + "SERVER_OBJECT_PROPERTY" + 0 + net.PlayerId() + "Nope" + 1 + "Level" + 5, "OnObjectProperty ");
            Assert.False(net.Player.FindProp("Level"));
            Assert.Null(net.Calls.Take("OnObjectPropertyChange"));
        }
    }

    [Fact]
    public void NetRecord_FindsRowsByEachColumnType()
    {
        using (Net net = new Net())
        {
            net.Enter("ivy");
            net.Custom(new MarsList() + "SERVER_RECORD_ADDROW" + 0 + net.PlayerId() + "Bag" + 1
                + 1 + 2 + 3 + 4L + 5.5f + 6.5 + "cup", "OnRecordAddRow");
            NetWorldObj player = net.Player;
            // Each key is a column and a value of that column's type: int, long, float, double and
            // string, all found in row 1.
            IMarsList[] keys =
            {
                new MarsList() + 2 + 3, new MarsList() + 3 + 4L, new MarsList() + 4 + 5.5f,
                new MarsList() + 5 + 6.5, new MarsList() + 6 + "cup",
            };
            foreach (IMarsList key in keys)
            {
                MarsList found = new MarsList();
                player.FindRecordRow(new MarsList() + "Bag" + key + 0, found);
                Assert.Equal(1, found.GetInt(0));
            }
            MarsList none = new MarsList();
            // Searching for "sword" from row 1 skips row 0, where "sword" sits. The "Nope" table
            // does not exist. Each miss appends -1 to the same list.
            player.FindRecordRow(new MarsList() + "Bag" + 6 + "sword" + 1, none);
            player.FindRecordRow(new MarsList() + "Nope" + 6 + "sword" + 0, none);
            Assert.Equal(new[] { -1, -1 }, new[] { none.GetInt(0), none.GetInt(1) });
        }
    }

    [Fact]
    public void NetSender_RefusesBadArgumentsAndFiltersSerials()
    {
        using (Net net = new Net())
        {
            // CreateRole is refused when given only one or two items. Nothing reaches the server,
            // as the zero CLIENT_CREATE_ROLE count confirms.
            Assert.False(net.Sender.CreateRole(new MarsList() + 1));
            Assert.False(net.Sender.CreateRole(new MarsList() + 1 + 2));
            // A speech of 511 bytes is refused and 510 is accepted.
            Assert.False(net.Sender.Speech(new byte[511]));
            Assert.True(net.Sender.Speech(new byte[510]));
            // Of the two requests, the server logs the one with serial 40.
            net.Sender.GetYiyanContent(7, 5);
            net.Sender.GetYiyanContent(7, 40);
            Assert.Equal("CLIENT_GET_YIYAN id=7 serial=40", net.WaitServer("CLIENT_GET_YIYAN"));
            Assert.Equal(0, net.ServerLog.Count("CLIENT_CREATE_ROLE"));
            Assert.Equal(1, net.ServerLog.Count("CLIENT_SPEECH"));
        }
    }
}
