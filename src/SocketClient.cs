/*
 * Runs a TCP client that frames messages with a two-byte end mark. SendData escapes a payload into
 * m_pOutBuf and starts an asynchronous send, while a chain of asynchronous receives unescapes
 * incoming bytes into m_pInBuf and queues each finished frame in m_pRecvBuf. Init registers the
 * entity with the core through AddExecute, and Update drains that queue into the NetAccept
 * receiver. m_nState is shared between callers and the socket callbacks: Connect sets CONNECTING,
 * ConnectCallback sets CONNECTED or FAILED, and the receive chain keeps going only while the state
 * stays CONNECTED.
 */
using System.Net;
using System.Net.Sockets;
using System;
using System.Threading;
using UnityEngine;

public class SocketClient : IEntity
{
    //缓冲区大小和协议
    private const int BUFFER_LEN = 131072;
    /// <summary>
    /// A 0xEE inside a payload is sent as 0xEE 0x00, and a frame ends with 0xEE 0xEE, so two marks
    /// in a row can only mean the end of a frame.
    /// </summary>
    private const byte SOCKETMESSAGE_ZERO = 0x00;		//协议转义字符
    private const byte SOCKETMESSAGE_ENDMARK = 0xEE;	//协议顺序标记
    private const int Version = 0;						//版本号
    // 缓冲，以后做包结构
    private Socket m_Socket;
    private string m_strAddr;
    private int m_nPort;
    private byte[] m_pBuffer;
    private byte m_nInPrior;		// 上一次接收的字节
    private uint m_nInCount;		// 接收存储器位置
    private uint m_nSendRemain;	// 发送缓冲区中数据的长度
    private uint m_nSendOffset;	// 起始位置

    // 输入缓冲，输出缓存
    private byte[] m_pInBuf;	// 接收缓冲
    private byte[] m_pOutBuf;	// 发送缓冲
    private MyNet.GetBuf m_pRecvBuf;	//网络缓冲

    private WORK_STATE_ENUM m_nState;

    /// <summary>
    /// Shared throttle clock for GetYiyanContent and GetYiyanContentCHS. It starts at construction,
    /// so a request made in the first two seconds is dropped.
    /// </summary>
    private DateTime m_CurTime = DateTime.Now;

    // 消息接受
    private MyNet.NetAccept m_pGameReceiver;
    // 消息发送
    private MyNet.NetSender m_pGameSender;
    // 网络客户端
    private MyNet.NetClient m_pClient;
    private ManualResetEvent m_EventDone;

    public SocketClient()
    {
        m_pBuffer = new byte[BUFFER_LEN];
        m_nInPrior = 0;
        m_nInCount = 0;
        m_nSendRemain = 0;
        m_nSendOffset = 0;
        m_Socket = null;
        m_nState = WORK_STATE_ENUM.UNKNOW;
        m_pInBuf = new byte[BUFFER_LEN];
        m_pOutBuf = new byte[BUFFER_LEN];
        m_pRecvBuf = new MyNet.GetBuf(8 * 255, 256 * 1024);

        m_pGameReceiver = new MyNet.NetAccept();
        m_pGameSender = new MyNet.NetSender();
        m_EventDone = new ManualResetEvent(false);
    }

    // virtual
    public override bool Init(IMarsList args)
    {
        // The NetClient is created through the core and handed to the receiver, and the sender is
        // given this socket. Shut undoes the AddExecute registration with RemoveExecute.
        m_pClient = this.GetCore().CreateEntity<MyNet.NetClient>();
        m_pGameReceiver.SetClient(m_pClient);
        m_pGameSender.SetGameSock(this);

        GetCore().AddExecute(this);
        return true;
    }
    public int SendYiyanContent(int iID,byte[] strContent)
    {
        m_pGameSender.SendYiyanContent(iID,strContent);
        return 0;
    }
    public int SendYiyanContentCHS(int iID, byte[] strContent)
    {
        m_pGameSender.SendYiyanContentCHS(iID, strContent);
        return 0;
    }

    /// <summary>
    /// A request made less than two seconds after the last accepted one is dropped silently, and 0
    /// is returned either way. Both Get methods share m_CurTime: a call at 0 s sends, one at 1.5 s
    /// is dropped, and one at 2.1 s sends.
    /// </summary>
    public int GetYiyanContent(int iID, int iIDSerial)
    {
        if ((DateTime.Now - m_CurTime).TotalSeconds < 2)
            return 0;
        m_CurTime = DateTime.Now;
        m_pGameSender.GetYiyanContent(iID, iIDSerial);
        return 0;
    }

    public int GetYiyanContentCHS(int iID, int iIDSerial)
    {
        if ((DateTime.Now - m_CurTime).TotalSeconds < 2)
            return 0;
        m_CurTime = DateTime.Now;
        m_pGameSender.GetYiyanContentCHS(iID, iIDSerial);
        return 0;
    }

    public override bool Shut()
    {
        Disconnect();

        GetCore().RemoveExecute(this);
        return true;
    }

    // virtual
    public override void Update(float dt)
    {
        // ReadCallback queues frames from the socket's completion thread. Each frame is handed to
        // the receiver and only then erased, and the loop runs until the queue is empty.
        if (m_pRecvBuf.IsEmpty())
            return;

        byte[] pdata;
        uint len;
        while (m_pRecvBuf.Peek(out pdata, out len))
        {
            m_pGameReceiver.ProcessMessage(ref pdata, len);
            m_pRecvBuf.Erase();
        }
    }


    public MyNet.NetSender GetGameSender() { return m_pGameSender; }
    public MyNet.NetAccept GetGameReceiver() { return m_pGameReceiver; }
    public MyNet.NetClient GetNetClient() { return m_pClient; }

    public Socket GetSocket() { return m_Socket; }
    public WORK_STATE_ENUM GetWorkState() { return m_nState; }

    /// <summary>
    /// Returns false while a connect is already pending; any other existing state is torn down
    /// first, and true is returned even when setup fails. The real outcome must therefore be read
    /// from GetWorkState or the OnConnect handler. An address that IPAddress.Parse rejects throws,
    /// is caught, and leaves the state FAILED.
    /// </summary>
    public bool Connect(string addr, int port)
    {
        if (m_nState == WORK_STATE_ENUM.CONNECTING)
        {
            Core.TraceLog("GameSock::Connect in connecting");
            return false;
        }

        if (m_nState != WORK_STATE_ENUM.UNKNOW)
        {
            Disconnect();
        }
        m_strAddr = addr;
        m_nPort = port;

        // Queued frames and partial send and receive state from an earlier link are discarded, so
        // nothing carries over into the new connection.
        m_pRecvBuf.Clear();

        m_nSendOffset = 0;
        m_nSendRemain = 0;
        m_nInPrior = 0;
        m_nInCount = 0;

        try
        {
            if (m_Socket != null)
                m_Socket.Close();

            m_Socket = new Socket(AddressFamily.InterNetwork,
                                        SocketType.Stream,
                                        ProtocolType.Tcp);

            IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(addr), port);

            // Set before BeginConnect, whose callback may already have set the outcome when it
            // returns.
            m_nState = WORK_STATE_ENUM.CONNECTING;
            m_Socket.BeginConnect(
                localEP,
                new AsyncCallback(ConnectCallback),
                this);
        }
        catch (Exception ex)
        {
            m_nState = WORK_STATE_ENUM.FAILED;
            Debug.Log(ex.Message);
        }

        return true;
    }

    /// <summary>
    /// Connected is checked before EndConnect. CONNECTED is set before ReadSocket, which refuses to
    /// start the receive chain in any other state. EndConnect then rethrows any connect error,
    /// which is only logged.
    /// </summary>
    void ConnectCallback(IAsyncResult result)
    {
        SocketClient sock_client = (SocketClient)result.AsyncState;

        try
        {
            if (sock_client != null)
            {
                Socket sock = sock_client.GetSocket();
                if (sock != null)
                {
                    if (sock.Connected)
                    {
                        m_nState = WORK_STATE_ENUM.CONNECTED;
                        m_pGameReceiver.GetGameMsgHander().OnConnect(true);
                        ReadSocket(sock_client);
                    }
                    else
                    {
                        m_nState = WORK_STATE_ENUM.FAILED;
                        m_pGameReceiver.GetGameMsgHander().OnConnect(false);
                    }
                    sock.EndConnect(result);
                }
            }
        }
        catch (Exception ex)
        {
            Core.TraceLog(ex.Message);
        }
    }

    public bool Disconnect()
    {
        // The state leaves CONNECTED before the close, so the receive that the close ends does
        // not re-arm on the closed socket.
        m_nState = WORK_STATE_ENUM.UNKNOW;
        if (m_Socket != null)
            m_Socket.Close();
        m_pRecvBuf.Clear();

        return true;
    }

    /// <summary>
    /// Starts one receive into m_pBuffer, and ReadCallback calls this again when it finishes, so
    /// receives run one after another on the same buffer. The return value reports whether
    /// BeginReceive had already completed, and the callers here ignore it.
    /// </summary>
    public bool ReadSocket(SocketClient sock_client)
    {
        if (sock_client == null)
            return false;

        // 被踢，直接跳转，所以不用空报警
        if (sock_client.GetWorkState() != WORK_STATE_ENUM.CONNECTED)
            return false;

        Socket sock = sock_client.GetSocket();
        if (sock == null)
            return false;

        IAsyncResult readResult = sock.BeginReceive(m_pBuffer, 0, m_pBuffer.Length, 0,
            new AsyncCallback(ReadCallback), sock_client);

        if (readResult.IsCompleted)
            return true;
        
        return false;
    }

    void ReadCallback(IAsyncResult result)
    {
        SocketClient sock_client = (SocketClient)result.AsyncState;

        try
        {
            if (sock_client == null)
            {
                Core.TraceError("(SocketClient::ReadCallback)sock_client null");
                return;
            }

            Socket sock = sock_client.GetSocket();
            if (sock == null)
            {
                Core.TraceError("(SocketClient::ReadCallback)sock null");
                return;
            }
            int nRecv = sock.EndReceive(result);

            // 0 bytes: the server closed the link. Leaving CONNECTED stops the ReadSocket chain.
            if (nRecv == 0)
            {
                m_nState = WORK_STATE_ENUM.FAILED;
            }

            // 对包进行处理
            for (int i = 0; i < nRecv; ++i)
            {
                byte data = m_pBuffer[i];

                // A second 0xEE in a row ends the frame; the first mark was already stored, so the
                // count drops by one before dispatch. For the wire bytes 01 EE 00 02 EE EE: 01 and
                // EE are stored, the 00 after EE is dropped, and 02 and EE are stored. The final
                // EE then cuts the count from 4 to 3 and queues 01 EE 02. A frame left empty is
                // not queued.
                if (SOCKETMESSAGE_ENDMARK == data && SOCKETMESSAGE_ENDMARK == m_nInPrior)
                {
                    m_nInCount--;
                    if (m_nInCount != 0)
                        RecvData(m_pInBuf, m_nInCount);

                    m_nInPrior = 0;
                    m_nInCount = 0;
                }
                else
                {
                    if (!(SOCKETMESSAGE_ZERO == data && SOCKETMESSAGE_ENDMARK == m_nInPrior))
                    {
                        // Bytes beyond BUFFER_LEN within one frame are not stored.
                        if (m_nInCount < BUFFER_LEN)
                            m_pInBuf[m_nInCount++] = data;
                    }

                    m_nInPrior = data;
                }
            }
        }
        catch (Exception ex)
        {
            Core.TraceLog(ex.Message);
            // A failed receive throws away the partial frame, so the next frame starts clean. A
            // link that it found broken leaves CONNECTED, which stops the ReadSocket chain.
            m_nInPrior = 0;
            m_nInCount = 0;
            if (m_nState == WORK_STATE_ENUM.CONNECTED && !m_Socket.Connected)
            {
                m_nState = WORK_STATE_ENUM.FAILED;
            }
        }
        finally
        {
            // The next receive is requested even after an error; ReadSocket itself ends the chain
            // once the state is no longer CONNECTED.
            ReadSocket(sock_client);
        }
    }

    /// <summary>
    /// Copies the frame into the queue that Update drains. When the queue cannot take it, the frame
    /// is lost and only a log line records it.
    /// </summary>
    public bool RecvData(byte[] pdata, uint len)
    {
        if (!m_pRecvBuf.Put(pdata, len))
        {
            Core.TraceLog("GameSock::RecvData receive buffer overflow");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Escapes the payload into m_pOutBuf and appends the end mark, reversing the decoding in
    /// ReadCallback. For example, 01 EE becomes 01 EE 00 EE EE, length 5. In the worst case every
    /// byte doubles plus 2, so SendData's limit of 0xfffe bytes gives at most 131070, which fits
    /// the 131072-byte buffer.
    /// </summary>
    private uint MakeSendData(byte[] pdata, uint len)
    {
        uint destlen = 0;

        for (uint i = 0; i < len; ++i)
        {
            m_pOutBuf[destlen++] = pdata[i];
            if (SOCKETMESSAGE_ENDMARK == pdata[i])
            {
                m_pOutBuf[destlen++] = SOCKETMESSAGE_ZERO;
            }
        }
        m_pOutBuf[destlen++] = SOCKETMESSAGE_ENDMARK;
        m_pOutBuf[destlen++] = SOCKETMESSAGE_ENDMARK;
        return destlen;
    }

    void WriteCallback(IAsyncResult result)
    {
        SocketClient sock_client = (SocketClient)result.AsyncState;

        try
        {
            if (sock_client == null)
            {
                Core.TraceError("(SocketClient::ReadCallback)sock_client null");
                return;
            }

            Socket sock = sock_client.GetSocket();
            if (sock == null)
            {
                Core.TraceError("(SocketClient::ReadCallback)sock null");
                return;
            }
            int nSended = sock.EndSend(result);

            if (nSended == 23) 
            {
                return;
            }
        }
        catch (Exception ex)
        {
            Core.TraceLog(ex.Message);
        }
    }

    /// <summary>
    /// Each send takes a copy of the staged range. The counters are cleared whatever happens, and
    /// true is returned even when BeginSend throws, so a failed send shows only in the log.
    /// </summary>
    private bool InnerSend()
    {
        try
        {

            int nsend = (int)m_nSendOffset;
            int nsendremain = (int)m_nSendRemain;
            // A send may still be pending when the next frame is staged in m_pOutBuf, so each
            // send takes its own copy of the frame.
            byte[] pSend = new byte[nsendremain];
            Array.Copy(m_pOutBuf, nsend, pSend, 0, nsendremain);
            m_Socket.BeginSend(pSend, 0,
                nsendremain, 0, new AsyncCallback(WriteCallback), this);
        }
        catch (Exception ex)
        {
            Core.TraceLog(ex.Message);
        }
        m_nSendOffset = 0;
        m_nSendRemain = 0;
        return true;
    }

    /// <summary>
    /// Refuses unless the state is CONNECTED, and refuses payloads over 0xfffe bytes. InnerSend
    /// always zeroes m_nSendRemain, so the while loop runs once per call.
    /// </summary>
    public bool SendData(byte[] pdata, uint len)
    {
        if (m_nState != WORK_STATE_ENUM.CONNECTED)
        {
            Core.TraceLog("GameSock::SendData no connected");
            return false;
        }

        if (len > 0xfffe)
        {
            Core.TraceLog("GameSock::SendData message too long");
            return false;
        }

        if (m_nSendRemain == 0)
        {
            m_nSendRemain = MakeSendData(pdata, len);
            m_nSendOffset = 0;
            while (m_nSendRemain != 0)
            {
                if (!InnerSend())
                {
                    return false;
                }
            }
        }
        else
        {
            Core.TraceLog("GameSock::SendData send buffer overflow");
            return false;
        }
        return true;
    }
};
