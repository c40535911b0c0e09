/*
 * Decodes binary packets from a game server and applies each one to a client-side model of scenes,
 * views, objects, properties and records, then forwards it to a game message handler.
 * ProcessMessage reads the first byte to pick one private method per message kind. Most of those
 * methods unpack a fixed header struct, check the packet length against it, and parse any tail
 * with LoadFactory. Property and record payloads carry only table indices, so the tables from
 * SERVER_PROPERTY_TABLE and SERVER_RECORD_TABLE must arrive before any payload that uses them.
 * Login roles and menus are kept here so they can be queried later.
 */
using MyNet;
using System;
using System.Runtime.InteropServices;

// 网络数据解包
namespace MyNet
{
    /// <summary>
    /// Holds decoding state that lasts for the whole connection: the property and record tables
    /// that give meaning to later indices, the role list from login, and the last menu. The client
    /// and the handler are injected through setters. The handler must be set before any message is
    /// processed.
    /// </summary>
    public class NetAccept
    {
        /// <summary>
        /// 定义常量
        /// </summary>
        const int BUFFER_LEN = 65536;
        /// <summary>
        /// Model that decoded data is written into; it stays null until SetClient is called. With
        /// no client, most message methods skip the model updates but still notify the handler.
        /// </summary>
        private NetClient m_pClient;
        /// <summary>
        /// Name and wire type of each property, looked up by the two-byte property index in
        /// property payloads. Each property-table message replaces the whole list.
        /// </summary>
        System.Collections.Generic.List<prop_data_t> m_PropertyTable;
        /// <summary>
        /// Layout of each record (name, column count, column types), looked up by the record index
        /// in record messages. Each record-table message replaces the whole list.
        /// </summary>
        System.Collections.Generic.List<rec_data_t> m_RecordTable;
        /// <summary>
        /// Roles from the last login-success message, in the order they arrived; the list is
        /// cleared at the start of each such message.
        /// </summary>
        System.Collections.Generic.List<role_data_t> m_Roles;
        /// <summary>
        /// Menu entries from the last menu message; both menu and clear-menu messages empty the
        /// list first.
        /// </summary>
        System.Collections.Generic.List<menu_data_t> m_Menus;
        /// <summary>
        /// Receives every decoded message. No message method checks it for null, so calling
        /// ProcessMessage before SetGameMsgHander throws a NullReferenceException on the first
        /// message that reaches a handler call.
        /// </summary>
        private IGameMsgHandler m_pGameMsgHandler;

        /// <summary>
        /// All tables start empty, so a property payload that arrives before any property-table
        /// message fails the index check in RecvProperty.
        /// </summary>
        public NetAccept()
        {
            m_PropertyTable = new System.Collections.Generic.List<prop_data_t>();
            m_RecordTable = new System.Collections.Generic.List<rec_data_t>();
            m_Roles = new System.Collections.Generic.List<role_data_t>();
            m_Menus = new System.Collections.Generic.List<menu_data_t>();
            m_pGameMsgHandler = null;
        }
        public void SetClient(NetClient pClient)
        {
            // A null argument is ignored, so this method cannot detach a client once one has been
            // set.
            if (pClient == null)
            {
                return;
            }
            m_pClient = pClient;
        }

        /// <summary>
        /// The value is stored without a null check; every message method later calls into it
        /// directly.
        /// </summary>
        public void SetGameMsgHander(IGameMsgHandler pGameMsgHander)
        {
            m_pGameMsgHandler = pGameMsgHander;
        }

        public NetClient GetClient()
        {
            return m_pClient;
        }

        public int GetRoleCount()
        {
            return m_Roles.Count;
        }

        public byte[] GetRoleName(int index)
        {
            // An index at or past the role count returns null instead of throwing.
            if (index >= m_Roles.Count)
            {
                return null;
            }
            // strName is filled only when parameter slot 2 of the role held a UTF-8 string;
            // otherwise it stays null.
            return m_Roles[index].strName;
        }

        public byte[] GetRoleParam(int index)
        {
            if (index >= m_Roles.Count)
            {
                return null;
            }
            // strPara is filled only when parameter slot 3 of the role held a UTF-8 string;
            // otherwise it stays null.
            return m_Roles[index].strPara;
        }

        public IGameMsgHandler GetGameMsgHander()
        {
            return m_pGameMsgHandler;
        }

        /// <summary>
        /// Returns whatever the chosen message method returns. It also returns false for an empty
        /// packet, for an unknown type byte, and for the two kinds that are accepted but not
        /// handled. pdata is passed by reference but is never reassigned.
        /// </summary>
        public bool ProcessMessage(ref byte[] pdata, uint len)
        {
            if (len < 1)
            {
                return false;
            }
            // Every message method unpacks its header struct from offset 0, so the type byte
            // counts inside each header's size and the tail starts right after that header.
            SERVER_MESSAGE_ENUM msg_type = (SERVER_MESSAGE_ENUM)pdata[0];
            bool result = false;
            switch (msg_type)
            {
                case SERVER_MESSAGE_ENUM.SERVER_SET_VERSION:
                    result = ServerSetVersion(pdata, len);
                    break;
                // Verify messages fall through with result still false.
                case SERVER_MESSAGE_ENUM.SERVER_SET_VERIFY:
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_SET_ENCODE:
                    result = ServerSetEncode(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_ERROR_CODE:
                    result = ServerErrorCode(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_ACCOUNT_CREATE:
                    result = ServerAccountCreate(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_LOGIN_SUCCED:
                    result = ServerLoginSucceed(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_CHOOSE_SUCCED:
                    result = ServerChooseSucceed(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_TERMIRATE:
                    result = ServerTerminate(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_ENTRY_SCENE:
                    result = ServerEntryScene(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_EXIT_SCENE:
                    result = ServerExitScene(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_ADD_OBJECT:
                    result = ServerAddObject(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_REMOVE_OBJECT:
                    result = ServerRemoveObject(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_PROPERTY_TABLE:
                    result = ServerPropertyTable(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_RECORD_TABLE:
                    result = ServerRecordTable(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_SCENE_PROPERTY:
                    result = ServerSceneProperty(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_OBJECT_PROPERTY:
                    result = ServerObjectProperty(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_SPEECH:
                    result = ServerSpeech(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_SYSTEM_INFO:
                    result = ServerSystemInfo(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_MENU:
                    result = ServerMenu(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_CLEAR_MENU:
                    result = ServerClearMenu(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_CUSTOM:
                    result = ServerCustom(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_CREATE_VIEW:
                    result = ServerCreateView(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_DELETE_VIEW:
                    result = ServerDeleteView(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_VIEW_PROPERTY:
                    result = ServerViewProperty(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_VIEW_ADD:
                    result = ServerViewAdd(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_VIEW_REMOVE:
                    result = ServerViewRemove(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_VIEW_CHANGE:
                    result = ServerViewChange(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_RECORD_ADDROW:
                    result = ServerRecordAddRow(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_RECORD_DELROW:
                    result = ServerRecordDelRow(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_RECORD_GRID:
                    result = ServerRecordGrid(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_RECORD_CLEAR:
                    result = ServerRecordClear(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_LOCATION:
                    result = ServerLocation(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_MOVING:
                    result = ServerMoving(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_ALL_DEST:
                    result = ServerAllDest(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_IDLE:
                    result = ServerIdle(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_WARNING:
                    result = ServerWarning(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_FROM_GMCC:
                    result = ServerFromGmcc(pdata, len);
                    break;
                // Server-info messages are ignored in the same way and report false.
                case SERVER_MESSAGE_ENUM.SERVER_SERVER_INFO:
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_QUEUE:
                    result = ServerQueue(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_LINK_TO:
                    result = ServerLinkTo(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_UNLINK:
                    result = ServerUnLink(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_LINK_MOVE:
                    result = ServerLinkMove(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_ADD_MORE_OBJECT:
                    result = ServerAddMoreObject(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_SEND_YIYAN_SUC:
                    result = ServerSendYiyan(pdata, len);
                    break;
                case SERVER_MESSAGE_ENUM.SERVER_GET_YIYAN_SUC:
                    result = ServerGetYiyan(pdata, len);
                    break;
                default:
                    // An unknown kind is only traced; the caller gets false.
                    Core.TraceLog("GameReceiver::ProcessMessage unknow message type:" + msg_type);
                    break;
            }
            return result;
        }

        bool ServerSetVersion(byte[] pdata, uint len)
        {
            // The header is decoded first. The check that follows compares the packet length with
            // the struct's marshalled size.
            server_msg_set_version_t vv = (server_msg_set_version_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_set_version_t));
            // This accepts any packet at least as long as the header; the bytes after it form a
            // variable tail. Casting len to int keeps a short packet from wrapping around to a
            // huge unsigned value.
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                return false;
            }

            // 取出数据
            uint solt_len = len - (uint)Marshal.SizeOf(vv);
            // The tail is copied into its own array so the reader starts at offset 0. For example,
            // a 6-byte header and len 20 give a 14-byte tail made of bytes 6 to 19.
            byte[] solt = new byte[solt_len];
            Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
            LoadFactory ar = new LoadFactory(solt, solt_len);

            // Only one string is read from the tail; any bytes after it are ignored.
            m_pGameMsgHandler.OnSetVersion(vv.nVersion, ar.ReadString());

            return true;
        }

        bool ServerIdle(byte[] pdata, uint len)
        {
            // No payload is read; the handler is simply told.
            m_pGameMsgHandler.OnIdle();
            return true;
        }

        bool ServerWarning(byte[] pdata, uint len)
        {
            server_msg_warning_t vv = (server_msg_warning_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_warning_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                Core.TraceLog("GameReceiver::ServerWarning size error");
                return false;
            }

            // 取出数据
            uint solt_len = len - (uint)Marshal.SizeOf(vv);
            byte[] solt = new byte[solt_len];
            Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);

            // The whole tail is decoded as UTF-8 with no search for a terminator. Any zero bytes
            // therefore stay in the text as NUL characters, unlike fields read through
            // GetFixedString.
            m_pGameMsgHandler.OnWarning(vv.nType, System.Text.Encoding.UTF8.GetString(solt));
            return true;
        }

        bool ServerFromGmcc(byte[] pdata, uint len)
        {
            server_msg_from_gmcc_t vv = (server_msg_from_gmcc_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_from_gmcc_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                Core.TraceLog("GameReceiver::ServerFromGmcc size error");
                return false;
            }

            // 取出数据
            uint solt_len = len - (uint)Marshal.SizeOf(vv);
            byte[] solt = new byte[solt_len];
            Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
            // The sender name comes from the fixed-size header field and stops at its first zero
            // byte. The message text is the entire tail.
            m_pGameMsgHandler.OnFromGmcc(vv.nId, GetFixedString(vv.wsName), System.Text.Encoding.UTF8.GetString(solt));
            return true;
        }

        bool ServerQueue(byte[] pdata, uint len)
        {
            server_msg_queue_t vv = (server_msg_queue_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_queue_t));
            // This message has a fixed size, so its length must equal the header size exactly;
            // even one extra byte rejects it.
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerQueue size error");
                return false;
            }
            m_pGameMsgHandler.OnQueue(vv.nQueue, vv.nPosition);
            return true;
        }

        bool ServerLinkTo(byte[] pdata, uint len)
        {
            server_msg_link_to_t vv = (server_msg_link_to_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_link_to_t));
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerLinkTo size error");
                return false;
            }
            // Scene objects are keyed as "ident-serial"; for example, nIdent 12 and nSerial 3 give
            // "12-3". The key of the linked object is built the same way.
            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            String link_ident = String.Format("{0}-{1}", vv.nLinkIdent, vv.nLinkSerial);
            // With a client attached, an unknown object ends the message with false before the
            // handler is called. With no client, the handler is still notified.
            if (m_pClient != null)
            {
                NetWorldObj obj = GetSceneObj(ident);
                if (obj == null)
                {
                    return false;
                }
                // 设置连接对象
                obj.SetLinkIdent(link_ident);
                // Coordinates arrive as raw four-byte arrays in the header. BitConverter.ToSingle
                // reads them in the machine's byte order.
                obj.SetLinkPos(BitConverter.ToSingle(vv.X, 0), BitConverter.ToSingle(vv.Y, 0), BitConverter.ToSingle(vv.Z, 0), BitConverter.ToSingle(vv.Orient, 0));
            }
            m_pGameMsgHandler.OnLinkTo(ident, link_ident, BitConverter.ToSingle(vv.X, 0), BitConverter.ToSingle(vv.Y, 0), BitConverter.ToSingle(vv.Z, 0), BitConverter.ToSingle(vv.Orient, 0));
            return true;
        }

        bool ServerUnLink(byte[] pdata, uint len)
        {
            server_msg_unlink_t vv = (server_msg_unlink_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_unlink_t));
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerUnLink size error");
                return false;
            }
            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            if (m_pClient != null)
            {
                NetWorldObj obj = GetSceneObj(ident);
                if (obj == null)
                {
                    return false;
                }
                // An empty link ident marks the object as no longer linked.
                obj.SetLinkIdent("");
            }
            m_pGameMsgHandler.OnUnLink(ident);
            return true;
        }

        bool ServerLinkMove(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_link_move_t vv = (server_msg_link_move_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_link_move_t));
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerLinkMove size error");
                return false;
            }
            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            String link_ident = String.Format("{0}-{1}", vv.nLinkIdent, vv.nLinkSerial);
            // Works the same as ServerLinkTo: the link target and link position are overwritten on
            // every move, and only the handler callback differs.
            if (m_pClient != null)
            {
                NetWorldObj obj = GetSceneObj(ident);
                if (obj == null)
                {
                    return false;
                }
                // 设置连接对象
                obj.SetLinkIdent(link_ident);
                obj.SetLinkPos(BitConverter.ToSingle(vv.X, 0), BitConverter.ToSingle(vv.Y, 0), BitConverter.ToSingle(vv.Z, 0), BitConverter.ToSingle(vv.Orient, 0));
            }
            m_pGameMsgHandler.OnLinkMove(ident, link_ident, BitConverter.ToSingle(vv.X, 0), BitConverter.ToSingle(vv.Y, 0), BitConverter.ToSingle(vv.Z, 0), BitConverter.ToSingle(vv.Orient, 0));
            return true;
        }

        bool ServerCustom(byte[] pdata, uint len)
        {
            server_msg_custom_t vv = (server_msg_custom_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_custom_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                return false;
            }

            // Number of type-tagged arguments in the tail. Each argument is one type byte followed
            // by its value.
            int arg_num = vv.nArgNum;
            uint data_len = len - (uint)Marshal.SizeOf(vv);
            byte[] data = new byte[data_len];
            Array.Copy(pdata, Marshal.SizeOf(vv), data, 0, data_len);

            MarsList values = new MarsList();
            // The argument count is pushed as the first element, so the handler finds arg_num at
            // position 0 and the arguments from position 1. For example, an int 7 followed by a
            // string gives three entries: 2, 7, then the string bytes.
            values.IncInt(arg_num); // 用系统类型标记起始自定义信息

            LoadFactory ar = new LoadFactory(data, data_len);
            try
            {
                for (uint i = 0; i < arg_num; ++i)
                {
                    MARSType type = (MARSType)ar.ReadByte();
                    switch (type)
                    {
                        case MARSType.MRSTY_BOOL:
                            // Booleans arrive as four-byte ints and are stored as ints, so this
                            // method never adds a bool-typed entry.
                            values.IncInt(ar.ReadInt());
                            break;

                        case MARSType.MRSTY_INT:
                            values.IncInt(ar.ReadInt());
                            break;

                        case MARSType.MRSTY_LONG:
                            values.IncLong(ar.ReadInt64());
                            break;

                        case MARSType.MRSTY_FLOAT:
                            values.IncFloat(ar.ReadFloat());
                            break;

                        case MARSType.MRSTY_DOUBLE:
                            values.IncDouble(ar.ReadDouble());
                            break;

                        case MARSType.MRSTY_UTF8STR:
                            values.IncUtf8Bytes(ar.ReadString());
                            break;

                        case MARSType.MRSTY_OBJECT:
                            values.IncObject(ar.ReadObject());
                            break;

                        default:
                            // An unknown tag ends parsing. No length precedes each value, so the
                            // remaining arguments cannot be located.
                            throw new System.Exception("error arg type");
                    }
                }
            }
            catch (System.Exception err)
            {
                // Any read or type error drops the whole message; the handler never receives a
                // partial list.
                Core.TraceLog("GameReceiver::ServerCustom message error");
                Core.TraceLog(err.Message);
                return false;
            }

            m_pGameMsgHandler.OnCustom(values);

            return true;
        }

        bool ServerCreateView(byte[] pdata, uint len)
        {
            server_msg_create_view_t vv = (server_msg_create_view_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_create_view_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                Core.TraceLog("GameReceiver::ServerCreateView size error");
                return false;
            }

            // View keys are just the decimal view id, such as "7", with no serial part.
            String ident = String.Format("{0}", vv.nViewId);
            if (m_pClient != null)
            {
                // The capacity comes from the header. If no view is returned, the tail is not
                // parsed and the event is only traced.
                NetView pView = m_pClient.CreateView(ident, vv.nCapacity);
                if (pView != null)
                {
                    // 取出数据
                    uint solt_len = len - (uint)Marshal.SizeOf(vv);
                    byte[] solt = new byte[solt_len];
                    Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                    LoadFactory ar = new LoadFactory(solt, solt_len);
                    // change is false, so the initial view properties are stored without
                    // per-property change callbacks. A parse failure is traced, but the message
                    // still counts as handled.
                    if (!RecvProperty(pView, ar, vv.nCount, false))
                    {
                        Core.TraceLog("GameReceiver::ServerCreateView property error");
                    }
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerCreateView no view");
                }
            }

            // The handler is notified whether or not the client or the view existed.
            m_pGameMsgHandler.OnCreateView(ident, vv.nCapacity, vv.nCount);

            return true;
        }

        bool ServerDeleteView(byte[] pdata, uint len)
        {
            server_msg_delete_view_t vv = (server_msg_delete_view_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_delete_view_t));
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerDeleteView size error");
                return false;
            }

            String ident = String.Format("{0}", vv.nViewId);
            if (m_pClient != null)
            {
                // A failed delete is only traced; the handler is still notified and the message
                // returns true.
                if (!m_pClient.DeleteView(ident))
                {
                    Core.TraceLog("GameReceiver::ServerDeleteView delete failed");
                }
            }

            m_pGameMsgHandler.OnDeleteView(ident);

            return true;
        }

        bool ServerViewProperty(byte[] pdata, uint len)
        {
            server_msg_view_property vv = (server_msg_view_property)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_view_property));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                Core.TraceLog("GameReceiver::ServerViewProperty size error");
                return false;
            }

            String ident = String.Format("{0}", vv.nViewId);
            if (m_pClient != null)
            {
                NetView pView = m_pClient.GetViewByIdent(ident);
                if (pView != null)
                {
                    // 取出数据
                    uint solt_len = len - (uint)Marshal.SizeOf(vv);
                    byte[] solt = new byte[solt_len];
                    Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                    LoadFactory ar = new LoadFactory(solt, solt_len);
                    // change is true, so every property updated here also triggers PropertyChanged
                    // and OnObjectPropertyChange.
                    if (!RecvProperty(pView, ar, vv.nCount, true))
                    {
                        Core.TraceLog("GameReceiver::ServerViewProperty property error");
                    }
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerViewProperty no view");
                }
            }

            m_pGameMsgHandler.OnViewProperty(ident, vv.nCount);

            return true;
        }

        bool ServerViewAdd(byte[] pdata, uint len)
        {
            server_msg_view_add_t vv = (server_msg_view_add_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_view_add_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                Core.TraceLog("GameReceiver::ServerViewAdd size error");
                return false;
            }

            String ident = String.Format("{0}", vv.nViewId);
            String objident = String.Format("{0}", vv.nObjectId);
            if (m_pClient != null)
            {
                NetView pView = m_pClient.GetViewByIdent(ident);
                if (pView != null)
                {
                    // The view object is added before its properties are read, so they can be
                    // stored on it. change is false, so no per-property callbacks fire.
                    NetViewObj pObj = pView.AddViewObj(objident);
                    // 取出数据
                    uint solt_len = len - (uint)Marshal.SizeOf(vv);
                    byte[] solt = new byte[solt_len];
                    Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                    LoadFactory ar = new LoadFactory(solt, solt_len);
                    if (!RecvProperty(pObj, ar, vv.nCount, false))
                    {
                        Core.TraceLog("GameReceiver::ServerViewAdd property error");
                    }
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerViewAdd no view");
                }
            }

            m_pGameMsgHandler.OnViewAdd(ident, objident, vv.nCount);
            return true;
        }

        bool ServerViewRemove(byte[] pdata, uint len)
        {
            server_msg_view_remove_t vv = (server_msg_view_remove_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_view_remove_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                Core.TraceLog("GameReceiver::ServerViewRemove size error");
                return false;
            }

            String ident = String.Format("{0}", vv.nViewId);
            String objident = String.Format("{0}", vv.nObjectId);
            if (m_pClient != null)
            {
                NetView pView = m_pClient.GetViewByIdent(ident);
                if (pView != null)
                {
                    // A failed removal is only traced; the handler is still told about it.
                    if (!pView.RemoveViewObj(objident))
                    {
                        Core.TraceLog("GameReceiver::ServerViewRemove remove failed");
                    }
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerViewRemove no view");
                }
            }
            m_pGameMsgHandler.OnViewRemove(ident, objident);

            return true;
        }

        bool ServerViewChange(byte[] pdata, uint len)
        {
            server_msg_view_change_t vv = (server_msg_view_change_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_view_change_t));
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerViewChange size error");
                return false;
            }

            String ident = String.Format("{0}", vv.nViewId);
            // The old and new object ids are turned into decimal strings to match the keys used
            // when objects are added to the view.
            String old_name = String.Format("{0}", vv.nOldObjectId);
            String new_name = String.Format("{0}", vv.nNewObjectId);
            if (m_pClient != null)
            {
                NetView pView = m_pClient.GetViewByIdent(ident);
                if (pView != null)
                {
                    // ChangeViewObj gets the old and new keys; failure is only traced and the
                    // handler is still called.
                    if (!pView.ChangeViewObj(old_name, new_name))
                    {
                        Core.TraceLog("GameReceiver::ServerViewChange change failed");
                    }
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerViewChange no view");
                }
            }
            m_pGameMsgHandler.OnViewChange(ident, old_name, new_name);

            return true;
        }
        bool ServerSetEncode(byte[] pdata, uint len)
        {
            // No payload is read; the handler is simply told.
            m_pGameMsgHandler.OnSetEncode();
            return true;
        }

        bool ServerErrorCode(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_error_code_t vv = (server_msg_error_code_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_error_code_t));
            // Only the result code from the header is forwarded.
            m_pGameMsgHandler.OnErrorCode(vv.nResult);
            return true;
        }

        bool ServerSendYiyan(byte[] pdata, uint len)
        {
            send_msg_yiyan_t vv = (send_msg_yiyan_t)MemTool.BytesToStuct(pdata, 0, typeof(send_msg_yiyan_t));
            // The packet only has to be at least as long as the header; any tail is ignored.
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                return false;
            }
            m_pGameMsgHandler.OnSendYiyanSuc(vv.nResult);
            return true;
        }
        bool ServerGetYiyan(byte[] pdata, uint len)
        {
            get_msg_yiyan_t vv = (get_msg_yiyan_t)MemTool.BytesToStuct(pdata, 0, typeof(get_msg_yiyan_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                return false;
            }

            // ID is a four-byte field read as uint in machine byte order and then cast to int.
            // Each of the ten fixed text fields stops at its first zero byte.
            m_pGameMsgHandler.OnGetYiyanSuc((int)BitConverter.ToUInt32(vv.ID, 0), GetFixedString(vv.yiyan0)
                , GetFixedString(vv.yiyan1), GetFixedString(vv.yiyan2), GetFixedString(vv.yiyan3)
                , GetFixedString(vv.yiyan4), GetFixedString(vv.yiyan5), GetFixedString(vv.yiyan6)
                , GetFixedString(vv.yiyan7), GetFixedString(vv.yiyan8), GetFixedString(vv.yiyan9));
            return true;
        }

        bool ServerAccountCreate(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_account_add_t vv = (server_msg_account_add_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_account_add_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                return false;
            }

            // Only the result code is forwarded; any tail is ignored.
            m_pGameMsgHandler.OnAccountCreate(vv.nResult);

            return true;
        }

        bool ServerLoginSucceed(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_login_succeed_t vv = (server_msg_login_succeed_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_login_succeed_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                return false;
            }

            // 取出数据
            uint solt_len = len - (uint)Marshal.SizeOf(vv);
            // The role entries follow the header back to back; this copy puts the first one at
            // offset 0 for the reader.
            byte[] solt = new byte[solt_len];
            Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
            LoadFactory ar = new LoadFactory(solt, solt_len);
            // The list is cleared before parsing. If parsing fails partway, it keeps only the
            // roles read so far, and GetRoleCount reports that partial count.
            m_Roles.Clear();
            try
            {
                // Each role is a two-byte parameter count followed by that many type-tagged
                // values.
                for (int i = 0; i < vv.nRoles; ++i)
                {
                    ushort para_num = ar.ReadWord();
                    role_data_t data = new role_data_t();
                    for (uint j = 0; j < para_num; ++j)
                    {
                        MARSType type = (MARSType)ar.ReadByte();
                        switch (type)
                        {
                            case MARSType.MRSTY_INT:
                                data.Parameters.IncInt(ar.ReadInt());
                                break;
                            case MARSType.MRSTY_LONG:
                                data.Parameters.IncLong(ar.ReadInt64());
                                break;
                            case MARSType.MRSTY_FLOAT:
                                data.Parameters.IncFloat(ar.ReadFloat());
                                break;
                            case MARSType.MRSTY_DOUBLE:
                                data.Parameters.IncDouble(ar.ReadDouble());
                                break;
                            case MARSType.MRSTY_UTF8STR:
                                data.Parameters.IncUtf8Bytes(ar.ReadString());
                                break;
                            // Bool and object tags, which custom messages accept, are rejected
                            // here. They end the whole message with false, and the handler is not
                            // called.
                            default:
                                Core.TraceLog("GameReceiver::ServerLoginSucceed data.Parameters type error");
                                return false;
                        }
                    }

                    // For roles with at least three parameters, the flags come from slot 0 when it
                    // is an int, and the name and extra text come from slots 2 and 3 when they are
                    // strings. A slot of any other type leaves its field at the default.
                    if (para_num >= 3)
                    {
                        if (data.Parameters.GetType(0) == MARSType.MRSTY_INT)
                        {
                            data.nSysFlags = (uint)data.Parameters.GetInt(0);
                        }
                        if (data.Parameters.GetType(2) == MARSType.MRSTY_UTF8STR)
                        {
                            data.strName = data.Parameters.GetUtf8Bytes(2);
                        }
                        if (data.Parameters.GetType(3) == MARSType.MRSTY_UTF8STR)
                        {
                            data.strPara = data.Parameters.GetUtf8Bytes(3);
                        }
                    }
                    // The role index is the 0-based position in this message, which is the same
                    // index GetRoleName and GetRoleParam take.
                    data.nRoleIndex = (uint)i;
                    m_Roles.Add(data);
                }
            }
            catch (System.Exception err)
            {
                Core.TraceLog("GameReceiver::ServerLoginSucceed get message error");
                Core.TraceLog(err.Message);
                return false;
            }

            // Once the loop finishes, m_Roles holds exactly nRoles entries, the count passed to
            // the handler.
            m_pGameMsgHandler.OnLoginSucceed(vv.nRoles);

            return true;
        }

        bool ServerTerminate(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_terminate_t vv = (server_msg_terminate_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_terminate_t));
            // This message has a fixed size, so its length must match the header exactly.
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerTerminate size error");
                return false;
            }

            m_pGameMsgHandler.OnTeriminate(vv.nResult);

            return true;
        }

        unsafe bool ServerPropertyTable(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_property_table_t vv = (server_msg_property_table_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_property_table_t));
            // Only the header has to be present; the entries follow it directly.
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerPropetyTable size error");
                return false;
            }

            uint count = vv.nCount;
            // Parsing is bounded by the smaller of the declared length and the array length, so no
            // pointer read goes past either one.
            uint limit = Math.Min(len, (uint)pdata.Length);

            // The table is cleared before parsing. On a length error it keeps only the entries
            // parsed so far, and later payloads that use missing indices fail in RecvProperty.
            m_PropertyTable.Clear();
            // Pins the array so the raw pointer reads below stay valid during the loop.
            fixed (byte* pbyte = pdata)
            {
                uint index = (uint)Marshal.SizeOf(vv);
                for (uint i = 0; i < count; ++i)
                {
                    // A zero byte must exist between the cursor and limit before StrLen walks the
                    // name, so the scan cannot run past the checked range.
                    if (!HasStringAt(pdata, index, limit))
                    {
                        Core.TraceLog("GameReceiver::ServerPropetyTable length error");
                        return false;
                    }
                    prop_data_t item = new prop_data_t();
                    // The length includes the terminator. For example, the name "hp" gives
                    // name_len 3; with its type byte, the entry takes 4 bytes.
                    uint name_len = InLine.StrLen(pbyte + index) + 1;
                    item.strName = InLine.StrGetString(pbyte + index);
                    index += name_len;
                    // The type byte that follows the name must also lie before limit.
                    if (index >= limit)
                    {
                        Core.TraceLog("GameReceiver::ServerPropetyTable length error");
                        return false;
                    }
                    item.nType = *(pbyte + index);
                    index += 1;
                    m_PropertyTable.Add(item);
                }
                // Leftover bytes after count entries are only traced; the table is still kept and
                // the handler is called.
                if (index != len)
                {
                    Core.TraceLog("GameReceiver::ServerPropetyTable length error");
                }
            }

            m_pGameMsgHandler.OnPropertyTable(vv.nCount);

            return true;
        }

        unsafe bool ServerRecordTable(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_record_table_t vv = (server_msg_record_table_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_record_table_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerRecordTable size error");
                return false;
            }

            uint count = vv.nCount;
            uint limit = Math.Min(len, (uint)pdata.Length);

            // Cleared before parsing, like the property table. A length error leaves only the
            // records parsed so far.
            m_RecordTable.Clear();
            fixed (byte* pbyte = pdata)
            {
                uint index = (uint)Marshal.SizeOf(vv);
                for (uint i = 0; i < count; ++i)
                {
                    if (!HasStringAt(pdata, index, limit))
                    {
                        Core.TraceLog("GameReceiver::ServerRecordTable length error");
                        return false;
                    }
                    rec_data_t item = new rec_data_t();
                    uint name_len = InLine.StrLen(pbyte + index) + 1;
                    item.strName = InLine.StrGetString(pbyte + index);
                    index += name_len;
                    // Two bytes must remain for the column count.
                    if (index > limit || limit - index < 2)
                    {
                        Core.TraceLog("GameReceiver::ServerRecordTable length error");
                        return false;
                    }
                    // The column count is read through a pointer cast, so it is in machine byte
                    // order. For example, "bag" with 3 columns takes 4 name bytes, 2 count bytes
                    // and 3 type bytes, 9 bytes in all.
                    ushort cols = *((ushort*)(pbyte + index));
                    index += 2;
                    // Each column type is one byte, so at least cols bytes must remain.
                    if (cols > limit - index)
                    {
                        Core.TraceLog("GameReceiver::ServerRecordTable length error");
                        return false;
                    }
                    item.nCols = cols;
                    for (uint j = 0; j < cols; ++j)
                    {
                        int ptype = *(pbyte + index);
                        index += 1;
                        // Raw wire types are stored as they are; AddRecord maps them to MARS
                        // types, and the record readers switch on them directly.
                        item.ColTypes.Add(ptype);
                    }
                    m_RecordTable.Add(item);
                }
                if (index != len)
                {
                    Core.TraceLog("GameReceiver::ServerRecordTable length error");
                }
            }

            m_pGameMsgHandler.OnRecordTable(vv.nCount);

            return true;
        }

        bool ServerAddObject(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_add_object_t vv = (server_msg_add_object_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_add_object_t));
            // Only the header has to be present; property data may follow.
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerAddObject size error");
                return false;
            }

            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            if (m_pClient != null)
            {
                NetWorld pWorld = m_pClient.GetCurrentScene();
                if (pWorld != null)
                {
                    // The object is added before its properties are read, so the values have
                    // somewhere to be stored.
                    NetWorldObj pObj = pWorld.AddSceneObj(ident);
                    // Properties are parsed only when the header announces some; with a count of
                    // zero the tail is ignored. change is false, so no per-property callbacks
                    // fire.
                    if (vv.nCount > 0)
                    {
                        // 取出数据
                        uint solt_len = len - (uint)Marshal.SizeOf(vv);
                        byte[] solt = new byte[solt_len];
                        Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                        LoadFactory ar = new LoadFactory(solt, solt_len);
                        if (!RecvProperty(pObj, ar, vv.nCount, false))
                        {
                            Core.TraceLog("GameReceiver::ServerAddObject property error");
                        }
                    }
                    // Location comes first, then the destination with its move, rotate, jump and
                    // gravity values, then the mode, all taken from header fields.
                    pObj.SetLocation(BitConverter.ToSingle(vv.X, 0), BitConverter.ToSingle(vv.Y, 0), BitConverter.ToSingle(vv.Z, 0), BitConverter.ToSingle(vv.Orient, 0));
                    pObj.SetDestination(BitConverter.ToSingle(vv.destX, 0), BitConverter.ToSingle(vv.destY, 0), BitConverter.ToSingle(vv.destZ, 0), BitConverter.ToSingle(vv.destOrient, 0),
                        BitConverter.ToSingle(vv.MoveSpeed, 0), BitConverter.ToSingle(vv.RotataSpeed, 0), BitConverter.ToSingle(vv.JumpSpeed, 0), BitConverter.ToSingle(vv.Gravity, 0));
                    pObj.SetMode(vv.Mode);
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerAddObject no scene");
                }
            }

            // The handler is notified even when there is no client or no current scene.
            m_pGameMsgHandler.OnAddObject(ident, vv.nCount);

            return true;
        }

        // A fixed-size text field is decoded up to its first zero byte.
        private static String GetFixedString(byte[] buf)
        {
            // IndexOf returns -1 when the field has no zero byte, and then the whole buffer is
            // decoded. For example, the bytes 'A','B',0,'C' decode to "AB".
            int len = Array.IndexOf(buf, (byte)0);
            return System.Text.Encoding.UTF8.GetString(buf, 0, len < 0 ? buf.Length : len);
        }

        private static bool HasStringAt(byte[] pdata, uint index, uint limit)
        {
            // A cursor at or past limit leaves no room even for the terminator.
            if (index >= limit)
            {
                return false;
            }
            // Searches only the range from index up to limit; for example, index 10 and limit 13
            // check bytes 10, 11 and 12.
            return Array.IndexOf(pdata, (byte)0, (int)index, (int)(limit - index)) >= 0;
        }

        String GetRecordName(uint index)
        {
            // An index outside the record table gives an empty name, and callers still look up a
            // record by that name.
            if (index >= m_RecordTable.Count)
            {
                return "";
            }
            return m_RecordTable[(int)index].strName;
        }

        bool ServerRecordAddRow(byte[] pdata, uint len)
        {
            server_msg_record_add_row_t vv = (server_msg_record_add_row_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_record_add_row_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerRecordAddRow size error");
                return false;
            }

            // The record name is resolved through the table from the last record-table message.
            String name = GetRecordName(vv.nIndex);

            // Only records on scene objects are handled. For a view object the message returns
            // true, but nothing is stored and no callback fires.
            if (vv.nIsViewObj == 0)
            {
                String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
                if (m_pClient != null)
                {
                    NetWorldObj pObj = GetSceneObj(ident);
                    if (pObj == null)
                    {
                        return false;
                    }

                    NetRecord pRec = pObj.GetRecordList().Get(name);
                    // 不存在，自动创建
                    if (pRec == null)
                    {
                        // A missing record is built from the record-table layout and then looked
                        // up again. If it is still missing, the rows are skipped.
                        if (!AddRecord(pObj, vv.nIndex))
                        {
                            Core.TraceLog("GameReceiver::ServerRecordAddRow add failed");
                            Core.TraceLog(name);
                        }
                        pRec = pObj.GetRecordList().Get(name);
                    }


                    if (pRec != null)
                    {
                        // 取出数据
                        uint solt_len = len - (uint)Marshal.SizeOf(vv);
                        byte[] solt = new byte[solt_len];
                        Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                        LoadFactory ar = new LoadFactory(solt, solt_len);
                        // Inserts nRows rows starting at nRow and fills each one from the tail.
                        if (!RecvRecordRow(pRec, vv.nIndex, ar, vv.nRow, vv.nRows))
                        {
                            Core.TraceLog("GameReceiver::ServerRecordAddRow recv failed");
                            Core.TraceLog(name);
                        }
                        // The "add" change notice is raised even when reading the rows failed
                        // partway.
                        pObj.RecordChanged(name, "add");
                    }
                }

                // The handler is notified even with no client attached.
                m_pGameMsgHandler.OnRecordAddRow(ident, name, vv.nRow, vv.nRows);
            }
            return true;
        }

        bool ServerRecordDelRow(byte[] pdata, uint len)
        {
            server_msg_record_remove_row_t vv = (server_msg_record_remove_row_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_record_remove_row_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerRecordDelRow size error");
                return false;
            }
            // Resolved before the view-object check, exactly as for row adds.
            String name = GetRecordName(vv.nIndex);

            if (vv.nIsViewObj == 0)
            {
                String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
                NetWorldObj pObj = null;
                if (m_pClient != null)
                {
                    pObj = GetSceneObj(ident);
                    if (pObj == null)
                    {
                        return false;
                    }
                }

                // The before-callback fires while the row still exists, so listeners can still
                // read it; the after-callback follows the delete. With no client, both fire and
                // nothing is deleted.
                m_pGameMsgHandler.OnRecordBeforeRemoveRow(ident, name, vv.nRow);
                if (pObj != null)
                {
                    NetRecord pRec = pObj.GetRecordList().Get(name);
                    if (pRec != null)
                    {
                        if (!pRec.DeleteRow(vv.nRow))
                        {
                            Core.TraceLog("GameReceiver::ServerRecordDelRow delete row failed");
                            Core.TraceLog(name);
                        }
                        // The "del" notice is raised even when DeleteRow reported failure.
                        pObj.RecordChanged(name, "del");
                    }
                    else
                    {
                        Core.TraceLog("GameReceiver::ServerRecordDelRow no record");
                        Core.TraceLog(name);
                    }
                }
                m_pGameMsgHandler.OnRecordRemoveRow(ident, name, vv.nRow);
            }
            return true;
        }

        bool ServerRecordGrid(byte[] pdata, uint len)
        {
            server_msg_record_grid_t vv = (server_msg_record_grid_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_record_grid_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerRecordDelRow size error");
                return false;
            }
            String name = GetRecordName(vv.nIndex);

            if (vv.nIsViewObj == 0)
            {
                String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
                if (m_pClient != null)
                {
                    NetWorldObj pObj = GetSceneObj(ident);
                    if (pObj == null)
                    {
                        return false;
                    }

                    // Unlike row adds, a missing record is not created here. Grid updates for it
                    // are traced and dropped.
                    NetRecord pRec = pObj.GetRecordList().Get(name);
                    if (pRec != null)
                    {
                        // 取出数据
                        uint solt_len = len - (uint)Marshal.SizeOf(vv);
                        byte[] solt = new byte[solt_len];
                        Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                        LoadFactory ar = new LoadFactory(solt, solt_len);
                        // nIsViewObj is always 0 on this path, so RecvRecordGrid raises a per-cell
                        // callback for every cell it writes.
                        if (!RecvRecordGrid(pRec, vv.nIsViewObj, vv.nIdent, vv.nSerial, vv.nIndex, ar, vv.nCount))
                        {
                            Core.TraceLog("GameReceiver::ServerRecordGrid recv failed");
                            Core.TraceLog(name);
                        }
                        pObj.RecordChanged(name, "grid");
                    }
                    else
                    {
                        Core.TraceLog("GameReceiver::ServerRecordGrid no record");
                        Core.TraceLog(name);
                    }
                }

                m_pGameMsgHandler.OnRecordGrid(ident, name, vv.nCount);
            }
            return true;
        }

        bool ServerRecordClear(byte[] pdata, uint len)
        {
            server_msg_record_clear_t vv = (server_msg_record_clear_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_record_clear_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerRecordClear size error");
                return false;
            }
            String name = GetRecordName(vv.nIndex);

            if (vv.nIsViewObj == 0)
            {
                String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
                if (m_pClient != null)
                {
                    NetWorldObj pObj = GetSceneObj(ident);
                    if (pObj == null)
                    {
                        return false;
                    }
                    NetRecord pRec = pObj.GetRecordList().Get(name);
                    // 不存在，自动创建
                    if (pRec != null)
                    {
                        // An existing record loses all its rows and raises a "clear" notice.
                        pRec.ClearRow();
                        pObj.RecordChanged(name, "clear");
                    }
                    else
                    {

                        // A missing record is created from the table layout, already empty. No
                        // change notice is raised for it.
                        if (!AddRecord(pObj, vv.nIndex))
                        {
                            Core.TraceLog("GameReceiver::ServerRecordClear add failed");
                            Core.TraceLog(name);
                        }
                    }
                }

                m_pGameMsgHandler.OnRecordClear(ident, name);
            }
            return true;
        }

        bool ServerLocation(byte[] pdata, uint len)
        {
            server_msg_location_t vv = (server_msg_location_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_location_t));
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerLocation size error");
                return false;
            }

            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            if (m_pClient != null)
            {
                NetWorldObj obj = GetSceneObj(ident);
                if (obj == null)
                {
                    return false;
                }
                // Location and destination are set to the same point with all four speed values
                // zero, so the object is placed there rather than sent moving.
                obj.SetLocation(BitConverter.ToSingle(vv.X, 0), BitConverter.ToSingle(vv.Y, 0), BitConverter.ToSingle(vv.Z, 0), BitConverter.ToSingle(vv.Orient, 0));
                obj.SetDestination(BitConverter.ToSingle(vv.X, 0), BitConverter.ToSingle(vv.Y, 0), BitConverter.ToSingle(vv.Z, 0), BitConverter.ToSingle(vv.Orient, 0), 0f, 0f, 0f, 0f);
            }
            m_pGameMsgHandler.OnLocation(ident);
            return true;
        }

        bool ServerMoving(byte[] pdata, uint len)
        {
            server_msg_moving_t vv = (server_msg_moving_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_moving_t));
            if ((int)len != Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerMoving size error");
                return false;
            }

            // Builds the same "ident-serial" key as elsewhere, using concatenation instead of
            // String.Format.
            String ident = vv.nIdent.ToString() + "-" + vv.nSerial.ToString();
            if (m_pClient != null)
            {
                NetWorldObj obj = GetSceneObj(ident);
                if (obj == null)
                {
                    return false;
                }
                // Only the destination, the speeds and the mode change; the current location is
                // not set here.
                obj.SetDestination(BitConverter.ToSingle(vv.X, 0), BitConverter.ToSingle(vv.Y, 0), BitConverter.ToSingle(vv.Z, 0),
                    BitConverter.ToSingle(vv.Orient, 0), BitConverter.ToSingle(vv.MoveSpeed, 0), BitConverter.ToSingle(vv.RotataSpeed, 0),
                    BitConverter.ToSingle(vv.JumpSpeed, 0), BitConverter.ToSingle(vv.Gravity, 0));
                obj.SetMode(vv.Mode);
            }
            m_pGameMsgHandler.OnMoving(ident);
            return true;
        }

        bool ServerAllDest(byte[] pdata, uint len)
        {
            server_msg_all_dest_t vv = (server_msg_all_dest_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_all_dest_t));
            // The length must equal the header plus exactly nCount entries. For example, with an
            // H-byte header and E-byte entries, three entries need H + 3E bytes.
            if ((int)len != Marshal.SizeOf(vv) + vv.nCount * Marshal.SizeOf(typeof(outer_object_dest_t)))
            {
                Core.TraceLog("GameReceiver::ServerAllDest size error");
                return false;
            }
            if (m_pClient != null)
            {
                NetWorld pWorld = m_pClient.GetCurrentScene();
                if (pWorld != null)
                {
                    for (uint i = 0; i < vv.nCount; ++i)
                    {
                        outer_object_dest_t item;
                        item = new outer_object_dest_t();
                        uint lenitem = (uint)Marshal.SizeOf(item);
                        // 取出数据
                        byte[] solt = new byte[lenitem];
                        // Entry i starts at H + E*i. It is copied into its own array so
                        // BytesToStuct can read it from offset 0.
                        Array.Copy(pdata, Marshal.SizeOf(vv) + (int)lenitem * i, solt, 0, lenitem);
                        item = (outer_object_dest_t)MemTool.BytesToStuct(solt, 0, typeof(outer_object_dest_t));
                        String ident = String.Format("{0}-{1}", item.ObjectId.nIdent, item.ObjectId.nSerial);
                        NetWorldObj obj = pWorld.GetSceneObjByIdent(ident);
                        if (obj == null)
                        {
                            // Objects missing from the scene are skipped and the rest of the batch
                            // still applies.
                            continue;
                        }
                        outer_dest_t unit_pos = item.dest;
                        // These destination fields are already floats in outer_dest_t, so no
                        // BitConverter step is needed here.
                        obj.SetDestination(unit_pos.X, unit_pos.Y, unit_pos.Z, unit_pos.Orient, unit_pos.MoveSpeed, unit_pos.RotataSpeed, unit_pos.JumpSpeed, unit_pos.Gravity);
                        obj.SetMode(unit_pos.Mode);
                        m_pGameMsgHandler.OnMoving(ident);
                    }
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerAllDest no scene");
                }
            }
            // The handler receives the count from the header, which includes any skipped objects.
            m_pGameMsgHandler.OnAllDestination(vv.nCount);
            return true;
        }

        bool ServerSceneProperty(byte[] pdata, uint len)
        {
            server_msg_scene_property_t vv = (server_msg_scene_property_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_scene_property_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerSceneProperty size error");
                return false;
            }
            if (m_pClient != null)
            {
                NetWorld pWorld = m_pClient.GetCurrentScene();
                if (pWorld != null)
                {
                    // 取出数据
                    uint solt_len = len - (uint)Marshal.SizeOf(vv);
                    byte[] solt = new byte[solt_len];
                    Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                    LoadFactory ar = new LoadFactory(solt, solt_len);
                    // change is true on the current scene, so each updated property fires change
                    // callbacks.
                    if (!RecvProperty(pWorld, ar, vv.nCount, true))
                    {
                        Core.TraceLog("GameReceiver::ServerSceneProperty property error");
                    }
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerSceneProperty no scene");
                }
            }
            m_pGameMsgHandler.OnSceneProperty(vv.nCount);
            return true;
        }

        bool ServerObjectProperty(byte[] pdata, uint len)
        {
            server_msg_object_property_t vv = (server_msg_object_property_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_object_property_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerObjectProperty size error");
                return false;
            }

            // nIsViewObj selects the target. When it is zero, the target is the scene object
            // "ident-serial". Otherwise nIdent is a view id and nSerial is an item id inside that
            // view.
            if (vv.nIsViewObj == 0)
            {
                String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
                if (m_pClient != null)
                {
                    NetWorldObj pObj = GetSceneObj(ident);
                    if (pObj == null)
                    {
                        // A missing scene object ends the message with false and no callback. In
                        // the view branch, a missing item is only traced and the handler is still
                        // called.
                        return false;
                    }
                    // 取出数据
                    uint solt_len = len - (uint)Marshal.SizeOf(vv);
                    byte[] solt = new byte[solt_len];
                    Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                    LoadFactory ar = new LoadFactory(solt, solt_len);
                    if (!RecvProperty(pObj, ar, vv.nCount, true))
                    {
                        Core.TraceLog("GameReceiver::ServerObjectProperty property error");
                    }
                }
                m_pGameMsgHandler.OnObjectProperty(ident, vv.nCount);
            }
            else
            {
                // In the view branch both ids are plain decimal strings, matching the keys used
                // for views and their objects.
                String ident = String.Format("{0}", vv.nIdent);
                String itemident = String.Format("{0}", vv.nSerial);
                if (m_pClient != null)
                {
                    NetViewObj pItem = GetViewObj(ident, itemident);
                    if (pItem != null)
                    {
                        // 取出数据
                        uint solt_len = len - (uint)Marshal.SizeOf(vv);
                        byte[] solt = new byte[solt_len];
                        Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                        LoadFactory ar = new LoadFactory(solt, solt_len);
                        if (!RecvProperty(pItem, ar, vv.nCount, true))
                        {
                            Core.TraceLog("GameReceiver::ServerObjectProperty property error");
                        }
                    }
                    else
                    {
                        Core.TraceLog("GameReceiver::ServerObjectProperty no object");
                    }
                }
                m_pGameMsgHandler.OnViewObjProperty(ident, itemident, vv.nCount);
            }
            return true;
        }

        bool ServerSpeech(byte[] pdata, uint len)
        {
            server_msg_speech_t vv = (server_msg_speech_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_speech_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                Core.TraceLog("GameReceiver::ServerRemoveObject size error");
                return false;
            }
            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            uint solt_len = len - (uint)Marshal.SizeOf(vv);
            byte[] solt = new byte[solt_len];
            Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);

            // The speaker key is "ident-serial"; the whole tail is decoded as the text.
            m_pGameMsgHandler.OnSpeech(ident, System.Text.Encoding.UTF8.GetString(solt));
            return true;
        }

        bool ServerSystemInfo(byte[] pdata, uint len)
        {
            server_msg_system_info_t vv = (server_msg_system_info_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_system_info_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                Core.TraceLog("GameReceiver::ServerRemoveObject size error");
                return false;
            }
            uint solt_len = len - (uint)Marshal.SizeOf(vv);
            byte[] solt = new byte[solt_len];
            Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
            // The info type comes from the header and the whole tail is decoded as UTF-8 text.
            m_pGameMsgHandler.OnSystemInfo(vv.nInfoType, System.Text.Encoding.UTF8.GetString(solt));
            return true;
        }


        bool ServerMenu(byte[] pdata, uint len)
        {
            server_msg_menu_t vv = (server_msg_menu_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_menu_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerMenu size error");
                return false;
            }
            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            ushort count = vv.nCount;

            m_Menus.Clear();
            // This reader covers the whole packet and skips the header with Seek instead of
            // copying the tail.
            LoadFactory ar = new LoadFactory(pdata, len);

            try
            {
                ar.Seek((uint)Marshal.SizeOf(vv));
                for (uint i = 0; i < count; ++i)
                {
                    menu_data_t item = new menu_data_t();
                    // Each menu entry is a type byte, a two-byte mark and a wide string.
                    item.nType = ar.ReadByte();
                    item.nMark = ar.ReadWord();
                    item.wsInfo = ar.ReadWideStr();
                    m_Menus.Add(item);
                }
            }
            catch (System.Exception err)
            {
                // On failure m_Menus keeps the entries read so far, and the handler is not called.
                Core.TraceLog("GameReceiver::RecvProperty get message error");
                Core.TraceLog(err.Message);
                return false;
            }
            m_pGameMsgHandler.OnMenu(ident, count);
            return true;
        }
        bool ServerClearMenu(byte[] pdata, uint len)
        {
            server_msg_clear_menu_t vv = (server_msg_clear_menu_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_clear_menu_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerMenu size error");
                return false;
            }
            m_Menus.Clear();
            m_pGameMsgHandler.OnClearMenu();
            return true;
        }
        bool ServerAddMoreObject(byte[] pdata, uint len)
        {
            server_msg_add_more_object_t vv = (server_msg_add_more_object_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_add_more_object_t));
            if ((int)len < Marshal.SizeOf(vv))
            {
                Core.TraceLog("GameReceiver::ServerAddMoreObject size error");
                return false;
            }

            // Objects follow the header back to back with no length prefix, so each one has to be
            // parsed in full to find the next.
            int obj_count = vv.nCount;

            LoadFactory ar = new LoadFactory(pdata, len);
            ar.Seek((uint)Marshal.SizeOf(vv));
            for (int i = 0; i < obj_count; ++i)
            {
                // 读出这个对象的头数据
                outer_object_t data;
                data = new outer_object_t();
                // Every object starts with its ident and serial as two four-byte ints.
                data.nIdent = ar.ReadInt();
                data.nSerial = ar.ReadInt();

                String ident = String.Format("{0}-{1}", data.nIdent, data.nSerial);
                if (m_pClient != null)
                {
                    NetWorld pWorld = m_pClient.GetCurrentScene();
                    if (pWorld != null)
                    {
                        // The object is created before its fields are read, so its properties can
                        // be stored on it.
                        NetWorldObj pObj = pWorld.AddSceneObj(ident);

                        outer_posi_t pos;
                        pos = new outer_posi_t();
                        // Position floats are read in stream order: X, Y, Z, Orient.
                        pos.X = ar.ReadFloat();
                        pos.Y = ar.ReadFloat();
                        pos.Z = ar.ReadFloat();
                        pos.Orient = ar.ReadFloat();

                        outer_dest_t dest;
                        // The destination is eight floats followed by a four-byte mode.
                        dest.X = ar.ReadFloat();
                        dest.Y = ar.ReadFloat();
                        dest.Z = ar.ReadFloat();
                        dest.Orient = ar.ReadFloat();
                        dest.MoveSpeed = ar.ReadFloat();
                        dest.RotataSpeed = ar.ReadFloat();
                        dest.JumpSpeed = ar.ReadFloat();
                        dest.Gravity = ar.ReadFloat();
                        dest.Mode = ar.ReadInt();

                        // 读出对象的属性数量
                        ushort count = ar.ReadWord();
                        // Properties are parsed by a second reader over a copy of the rest of the
                        // packet from the current position. Here GetLength serves as that
                        // position.
                        if (count > 0)
                        {
                            // 取出数据
                            uint solt_len = len - ar.GetLength();
                            byte[] solt = new byte[solt_len];
                            Array.Copy(pdata, ar.GetLength(), solt, 0, solt_len);
                            LoadFactory t_ar = new LoadFactory(solt, solt_len);
                            if (!RecvProperty(pObj, t_ar, count, false))
                            {
                                Core.TraceLog("GameReceiver::ServerAddObject property error");
                            }
                            // Moves the main reader forward by what the sub-reader consumed; for
                            // example, from 58 past 14 property bytes to 72, where the next object
                            // begins. If RecvProperty failed partway, the cursor lands wherever
                            // the sub-reader stopped.
                            ar.Seek(ar.GetLength() + t_ar.GetLength());    // 数据加入 GetLength() 因为数据包里面还有其他数据
                        }

                        pObj.SetLocation(pos.X, pos.Y, pos.Z, pos.Orient);
                        pObj.SetDestination(dest.X, dest.Y, dest.Z, dest.Orient, dest.MoveSpeed, dest.RotataSpeed, dest.JumpSpeed, dest.Gravity);
                        pObj.SetMode(dest.Mode);
                    }
                    else
                    {
                        Core.TraceLog("GameReceiver::ServerAddObject no scene");
                    }
                }
                // Each object triggers one callback, and each callback gets the batch's total
                // object count, not that object's property count.
                m_pGameMsgHandler.OnAddObject(ident, obj_count);
            }

            // Neither this method nor ProcessMessage catches exceptions, so any exception from the
            // reader reaches ProcessMessage's caller.
            return true;
        }
        bool ServerRemoveObject(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_remove_object_t vv = (server_msg_remove_object_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_remove_object_t));
            // Exact size: the packet must be just the header.
            if ((int)len - Marshal.SizeOf(vv) != 0)
            {
                Core.TraceLog("GameReceiver::ServerRemoveObject size error");
                return false;
            }
            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            // The before-callback fires while the object is still in the scene; the after-callback
            // fires once it has been removed.
            m_pGameMsgHandler.OnBeforeRemoveObject(ident);
            if (m_pClient != null)
            {
                NetWorld pWorld = m_pClient.GetCurrentScene();
                if (pWorld != null)
                {
                    pWorld.RemoveSceneObj(ident);
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerRemoveObject no scene");
                }
            }
            m_pGameMsgHandler.OnRemoveObject(ident);
            return true;
        }

        bool ServerChooseSucceed(byte[] pdata, uint len)
        {
            // No payload is read; the handler is simply told.
            m_pGameMsgHandler.OnChooseSucceed();
            return true;
        }

        bool ServerEntryScene(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_entry_scene_t vv = (server_msg_entry_scene_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_entry_scene_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                return false;
            }

            String ident = String.Format("{0}-{1}", vv.nIdent, vv.nSerial);
            if (m_pClient != null)
            {
                // A scene is created under the "ident-serial" key and its properties are loaded
                // with change false.
                NetWorld pWorld = m_pClient.CreateScene(ident);
                if (pWorld != null)
                {
                    // 取出数据
                    uint solt_len = len - (uint)Marshal.SizeOf(vv);
                    byte[] solt = new byte[solt_len];
                    Array.Copy(pdata, Marshal.SizeOf(vv), solt, 0, solt_len);
                    LoadFactory ar = new LoadFactory(solt, solt_len);
                    if (!RecvProperty(pWorld, ar, vv.nCount, false))
                    {
                        Core.TraceLog("GameReceiver::ServerEntryScene property error");
                    }
                }
                else
                {
                    Core.TraceLog("GameReceiver::ServerEntryScene no error");
                }
            }

            // The handler is notified even when no scene was created.
            m_pGameMsgHandler.OnEntryScene(ident, vv.nCount);

            return true;
        }

        bool ServerExitScene(byte[] pdata, uint len)
        {
            // 取出数据
            server_msg_exit_scene_t vv = (server_msg_exit_scene_t)MemTool.BytesToStuct(pdata, 0, typeof(server_msg_exit_scene_t));
            if ((int)len - Marshal.SizeOf(vv) < 0)
            {
                return false;
            }

            // Only the header size is checked before the handler is notified; the client's scene
            // is not changed here.
            m_pGameMsgHandler.OnExitScene();

            return true;
        }

        // 取得NetWorldObj对象
        NetWorldObj GetSceneObj(String ident)
        {
            // Searches only the current scene, and returns null when there is no client or no
            // scene.
            if (m_pClient == null)
            {
                return null;
            }
            NetWorld pWorld = m_pClient.GetCurrentScene();
            if (pWorld == null)
            {
                return null;
            }
            return pWorld.GetSceneObjByIdent(ident);
        }

        // 取得NetViewObj对象
        NetViewObj GetViewObj(String view_ident, String item_ident)
        {
            // Returns null when there is no client, the view is unknown, or the item is not in it.
            if (m_pClient == null)
            {
                return null;
            }
            NetView pView = m_pClient.GetViewByIdent(view_ident);
            if (pView == null)
            {
                return null;
            }
            return pView.GetViewObjByIdent(item_ident);
        }

        // 读取数据
        bool RecvProperty(NetObj pObj, LoadFactory ar, uint count, bool change)
        {

            // Each entry is a two-byte index into m_PropertyTable followed by a value of that
            // entry's wire type. Entries are applied one at a time, so a failure leaves the
            // earlier ones applied.
            NetPropList prop_list = pObj.GetPropList();
            try
            {
                for (uint i = 0; i < count; ++i)
                {
                    ushort pindex = ar.ReadWord();
                    // An index past the table ends parsing with false, leaving the reader partway
                    // through the payload.
                    if (pindex >= m_PropertyTable.Count)
                    {
                        return false;
                    }
                    String name = m_PropertyTable[pindex].strName;
                    OUTER_DATA_TYPE_ENUM type = (OUTER_DATA_TYPE_ENUM)m_PropertyTable[pindex].nType;
                    Mars unit_value = new Mars();
                    switch (type)
                    {
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_BYTE:
                            // Byte, word and dword values all become int; qword becomes long.
                            unit_value.SetInt(ar.ReadByte());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_WORD:
                            unit_value.SetInt(ar.ReadWord());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DWORD:
                            unit_value.SetInt(ar.ReadInt());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_QWORD:
                            unit_value.SetLong(ar.ReadInt64());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_FLOAT:
                            unit_value.SetFloat(ar.ReadFloat());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DOUBLE:
                            unit_value.SetDouble(ar.ReadDouble());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_UTF8STR:
                            unit_value.SetUtf8Bytes(ar.ReadString());
                            break;
                        default:
                            Core.TraceLog("GameReceiver::RecvProperty type error");
                            return false;
                    }
                    // An existing property is overwritten at its found position; otherwise the
                    // property is appended under its name.
                    uint index;
                    // 查询数据
                    if (prop_list.FindIndex(name, out index))
                    {
                        // 设置数据
                        prop_list.SetValue(index, unit_value);
                    }
                    else
                    {
                        // 新增数据
                        prop_list.Add(name, unit_value);
                    }
                    // Only update messages pass change as true. Initial loads set values silently.
                    if (change)
                    {
                        pObj.PropertyChanged(name);
                        // One handler callback per property, keyed by the object's own ident.
                        m_pGameMsgHandler.OnObjectPropertyChange(pObj.GetIdent(), name);
                    }
                }
            }
            catch (System.Exception err)
            {
                Core.TraceLog("GameReceiver::RecvProperty get message error");
                Core.TraceLog(err.Message);
                return false;
            }
            return true;
        }

        bool RecvRecordRow(NetRecord pRec, uint index, LoadFactory ar, uint row, uint count)
        {
            // Column count and types come from the record-table entry at index; this lookup sits
            // outside the try.
            uint cols = m_RecordTable[(int)index].nCols;
            try
            {
                // For example, row 2 and count 3 insert rows 2, 3 and 4, and each one is filled
                // from column 0 to cols-1 in table order.
                for (uint i = row; i < row + count; ++i)
                {
                    pRec.InsertRow(i);
                    for (uint j = 0; j < cols; ++j)
                    {
                        Mars value = new Mars();
                        switch ((OUTER_DATA_TYPE_ENUM)m_RecordTable[(int)index].ColTypes[(int)j])
                        {
                            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_BYTE:
                                value.SetInt(ar.ReadByte());
                                break;
                            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_WORD:
                                value.SetInt(ar.ReadWord());
                                break;
                            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DWORD:
                                value.SetInt(ar.ReadInt());
                                break;
                            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_QWORD:
                                value.SetLong(ar.ReadInt64());
                                break;
                            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_FLOAT:
                                value.SetFloat(ar.ReadFloat());
                                break;
                            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DOUBLE:
                                value.SetDouble(ar.ReadDouble());
                                break;
                            case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_UTF8STR:
                                value.SetUtf8Bytes(ar.ReadString());
                                break;
                            default:
                                Core.TraceLog("GameReceiver::RecvRecordRow type error");
                                Core.TraceLog(pRec.GetName());
                                return false;
                        }
                        // A failed cell write ends parsing with false; rows inserted so far stay
                        // in the record.
                        if (!pRec.SetValue(i, j, value))
                        {
                            Core.TraceLog("GameReceiver::RecvRecordRow set value error");
                            Core.TraceLog(pRec.GetName());
                            return false;
                        }

                    }
                }
            }
            catch (System.Exception err)
            {
                Core.TraceLog("GameReceiver::RecvRecordRow get message error");
                Core.TraceLog(err.Message);
                Core.TraceLog(pRec.GetName());
                return false;
            }
            return true;
        }


        bool RecvRecordGrid(NetRecord pRec, int is_viewobj, int nIdent, int nSerial, uint index, LoadFactory ar, uint count)
        {
            try
            {
                // Each cell is a two-byte row, a one-byte column, then a value of that column's
                // wire type.
                for (uint i = 0; i < count; ++i)
                {
                    uint row = ar.ReadWord();
                    uint col = ar.ReadByte();
                    // The column is checked against the layout here. The row is not checked here;
                    // SetValue reports any problem.
                    if (col >= m_RecordTable[(int)index].nCols)
                    {
                        Core.TraceLog("GameReceiver::RecvRecordGrid col error");
                        Core.TraceLog(pRec.GetName());
                        return false;
                    }
                    Mars value = new Mars();
                    switch ((OUTER_DATA_TYPE_ENUM)m_RecordTable[(int)index].ColTypes[(int)col])
                    {
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_BYTE:
                            value.SetInt(ar.ReadByte());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_WORD:
                            value.SetInt(ar.ReadWord());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DWORD:
                            value.SetInt(ar.ReadInt());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_QWORD:
                            value.SetLong(ar.ReadInt64());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_FLOAT:
                            value.SetFloat(ar.ReadFloat());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DOUBLE:
                            value.SetDouble(ar.ReadDouble());
                            break;
                        case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_UTF8STR:
                            value.SetUtf8Bytes(ar.ReadString());
                            break;
                        default:
                            Core.TraceLog("GameReceiver::RecvRecordGrid type error");
                            Core.TraceLog(pRec.GetName());
                            return false;
                    }
                    if (!pRec.SetValue(row, col, value))
                    {
                        Core.TraceLog("GameReceiver::RecvRecordGrid set value error");
                        Core.TraceLog(pRec.GetName());
                        return false;
                    }
                    // Per-cell callbacks fire only for scene-object records, using the
                    // "ident-serial" key.
                    if (is_viewobj == 0)
                    {
                        String ident = String.Format("{0}-{1}", nIdent, nSerial);
                        m_pGameMsgHandler.OnRecordSingleGrid(ident, pRec.GetName(), (int)row, (int)col);
                    }
                }
            }
            catch (System.Exception err)
            {
                Core.TraceLog("GameReceiver::RecvRecordGrid get message error");
                Core.TraceLog(err.Message);
                Core.TraceLog(pRec.GetName());
                return false;
            }
            return true;
        }

        bool AddRecord(NetObj pobj, uint index)
        {
            // An unknown record index creates nothing and returns false.
            if (index >= m_RecordTable.Count)
            {
                return false;
            }
            rec_data_t data = m_RecordTable[(int)index];
            NetRecord record = new NetRecord();
            record.SetName(data.strName);
            record.SetColCount(data.nCols);
            for (uint i = 0; i < data.nCols; ++i)
            {
                // Byte, word and dword columns map to int, qword to long, and float, double and
                // UTF-8 to their MARS counterparts. Any other wire type gets no SetColType call.
                switch ((OUTER_DATA_TYPE_ENUM)data.ColTypes[(int)i])
                {
                    case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_BYTE:
                    case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_WORD:
                    case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DWORD:
                        record.SetColType(i, MARSType.MRSTY_INT);
                        break;
                    case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_QWORD:
                        record.SetColType(i, MARSType.MRSTY_LONG);
                        break;
                    case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_FLOAT:
                        record.SetColType(i, MARSType.MRSTY_FLOAT);
                        break;
                    case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_DOUBLE:
                        record.SetColType(i, MARSType.MRSTY_DOUBLE);
                        break;
                    case OUTER_DATA_TYPE_ENUM.OUTER_TYPE_UTF8STR:
                        record.SetColType(i, MARSType.MRSTY_UTF8STR);
                        break;
                }
            }
            // The new record joins the object's list. Callers then fetch it again by name.
            pobj.GetRecordList().Add(record);
            return true;
        }

        // 引擎顶级属性表数据
        class prop_data_t
        {
            /// <summary>
            /// Name used as the key in each object's property list.
            /// </summary>
            public String strName;
            /// <summary>
            /// Raw wire type byte, read back as OUTER_DATA_TYPE_ENUM to choose how each value is
            /// read.
            /// </summary>
            public int nType;
        }

        // 引擎记录表数据
        class rec_data_t
        {
            public String strName;
            /// <summary>
            /// Column count from the wire; ColTypes holds one entry per column.
            /// </summary>
            public uint nCols;
            /// <summary>
            /// Raw wire type of each column, in column order.
            /// </summary>
            public System.Collections.Generic.List<int> ColTypes = new System.Collections.Generic.List<int>();
        }

        // 存储用户数据
        class role_data_t
        {
            /// <summary>
            /// 0-based position of the role in its login message.
            /// </summary>
            public uint nRoleIndex;
            /// <summary>
            /// Taken from parameter slot 0 when it is an int; otherwise it stays 0.
            /// </summary>
            public uint nSysFlags;
            public byte[] strName;    // 角色的名称
            public byte[] strPara;    // 角色的参数
            /// <summary>
            /// Every decoded parameter of the role, in wire order, including slots that were not
            /// copied into the named fields.
            /// </summary>
            public MarsList Parameters = new MarsList();
        }

        // 菜单列表数据
        class menu_data_t
        {
            /// <summary>
            /// Type byte of the entry as read from the wire.
            /// </summary>
            public uint nType;
            /// <summary>
            /// Two-byte mark value of the entry.
            /// </summary>
            public uint nMark;
            /// <summary>
            /// Raw bytes returned by ReadWideStr for the entry text.
            /// </summary>
            public byte[] wsInfo;
        }
    }
}
