/*
 * Declares the shared vocabulary of the client protocol: byte and int enums that number message
 * types, argument tags and login types, and Pack=1 structs whose marshaled layout is the byte
 * layout of each message header. Enum members take consecutive values from 0 unless set, so their
 * order fixes the numbers sent. NetSender puts a CLIENT_MESSAGE_ENUM value in each struct's first
 * byte, marshals the struct, and tags appended arguments with MARSType values.
 */
using System.Runtime.InteropServices;

public delegate bool IniReaderLoaded(IniReader obj, bool result);

/// <summary>
/// Members run from 0 to 8; AddMsgVarList writes the member's byte as the tag before each value,
/// for example MRSTY_INT as 2 and MRSTY_UTF8STR as 6.
/// </summary>
public enum MARSType : byte 
{
    MRSTY_NULL,
    MRSTY_BOOL,
    MRSTY_INT,      // int32
    MRSTY_LONG,     // int64
    MRSTY_FLOAT,    // float
    MRSTY_DOUBLE,   // double
    MRSTY_UTF8STR,  // utf8 string
    MRSTY_OBJECT,
    MRSTY_MAX
};

public enum WORK_STATE_ENUM
{
    UNKNOW,
    CONNECTING,
    CONNECTED,
    FAILED,
};

namespace MyNet
{
    //服务器发向出来的协议
    public enum SERVER_MESSAGE_ENUM : int
    {
        /// <summary>
        /// Numbered 0 through 55 in declaration order, for example SERVER_SPEECH is 29; inserting a
        /// member shifts every later value.
        /// </summary>
        SERVER_SERVER_INFO,
        SERVER_SET_VERSION,
        SERVER_SET_VERIFY,
        SERVER_SET_ENCODE,
        SERVER_ERROR_CODE,
        SERVER_ACCOUNT_CREATE,
        SERVER_LOGIN_SUCCED,
        SERVER_CHOOSE_SUCCED,
        SERVER_WORLD_INFS,
        SERVER_IDLE,
        SERVER_QUEUE,
        SERVER_TERMIRATE,
        SERVER_PROPERTY_TABLE,
        SERVER_RECORD_TABLE,
        SERVER_ENTRY_SCENE,
        SERVER_EXIT_SCENE,
        SERVER_ADD_OBJECT,
        SERVER_REMOVE_OBJECT,
        SERVER_SCENE_PROPERTY,
        SERVER_OBJECT_PROPERTY,
        SERVER_RECORD_ADDROW,
        SERVER_RECORD_DELROW,
        SERVER_RECORD_GRID,
        SERVER_RECORD_CLEAR,
        SERVER_CREATE_VIEW,
        SERVER_DELETE_VIEW,
        SERVER_VIEW_PROPERTY,
        SERVER_VIEW_ADD,
        SERVER_VIEW_REMOVE,
        SERVER_SPEECH,
        SERVER_SYSTEM_INFO,
        SERVER_MENU,
        SERVER_CLEAR_MENU,
        SERVER_CUSTOM,
        SERVER_LOCATION,
        SERVER_MOVING,
        SERVER_ALL_DEST,
        SERVER_WARNING,
        SERVER_FROM_GMCC,
        SERVER_LINK_TO,
        SERVER_UNLINK,
        SERVER_LINK_MOVE,
        SERVER_CP_CUSTOM,
        SERVER_CP_ADD_OBJECT,
        SERVER_CP_RECORD_ADDROW,
        SERVER_CP_VIEW_ADD,
        SERVER_VIEW_CHANGE,
        SERVER_CP_ALL_DEST,
        SERVER_ALL_PROP,
        SERVER_CP_ALL_PROP,
        SERVER_ADD_MORE_OBJECT,
        SERVER_CP_ADD_MORE_OBJECT,
        SERVER_REMOVE_MORE_OBJECT,
        SERVER_CHARGE_VALIDSTRING,
        SERVER_SEND_YIYAN_SUC,
        SERVER_GET_YIYAN_SUC,
    };

    /// <summary>
    /// Numbered 0 to 9 and separate from MARSType; AddMsgVarList uses none of these values as tags.
    /// </summary>
    enum OUTER_DATA_TYPE_ENUM : int
    {
        OUTER_TYPE_UNKNOW,
        OUTER_TYPE_BYTE,
        OUTER_TYPE_WORD,

        OUTER_TYPE_DWORD,
        OUTER_TYPE_QWORD,

        OUTER_TYPE_FLOAT,
        OUTER_TYPE_DOUBLE,

        OUTER_TYPE_UTF8STR,
        OUTER_TYPE_OBJECT,

        OUTER_TYPE_MAX
    };

    /// <summary>
    /// Values are set explicitly; send_login compares only against LOGIN_TYPE_RECONNECT (100), and
    /// LOGIN_TYPE_NORMAL is its default.
    /// </summary>
    enum LOGIN_TYPE_ENUM : int
    {
        LOGIN_TYPE_NORMAL = 1,
        LOGIN_TYPE_VAILDSRING = 2,
        LOGIN_TYPE_SHIELD = 4,
        LOGIN_TYPE_RECONNECT = 100,
        LOGIN_TYPE_MAX = 101,
    }

    /// <summary>
    /// Byte codes 0 through 16 that NetSender puts in each message's first byte, for example
    /// CLIENT_LOGIN is 3 and CLIENT_GET_YIYANCHS is 16.
    /// </summary>
    enum CLIENT_MESSAGE_ENUM : byte
    {
        CLIENT_GET_VERSION,
        CLIENT_RET_ENCODE,
        CLIENT_ACCOUNT_CREATE,
        CLIENT_LOGIN,
        CLIENT_CHOOSE_ROLE,
        CLIENT_CREATE_ROLE,
        CLIENT_DELETE_ROLE,
        CLIENT_REVIVE_ROLE,
        CLIENT_SELECT,
        CLIENT_SPEECH,
        CLIENT_READY,
        CLIENT_CUSTOM,
        CLIENT_REQUEST_MOVE,
		CLIENT_SEND_YIYAN,
		CLIENT_GET_YIYAN,
		CLIENT_SEND_YIYANCHS,
		CLIENT_GET_YIYANCHS,
    };

    //request login
    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_login_t
    {
        /// <summary>
        /// With Pack=1 the marshaled struct is 21 bytes (1+4+16), which is the offset where
        /// send_login starts writing strings.
        /// </summary>
        public byte nMsgType;
        public int nVersion;
        /// <summary>
        /// ByValArray with SizeConst 16 marshals this array inline as exactly 16 bytes; NetSender
        /// allocates it at that length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] strVerify;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_get_version_t
    {
        public byte nMsgType;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_create_role_t
    {
        /// <summary>
        /// Marshals to 40 bytes with no padding; the tagged argument list follows directly after
        /// nArgNum.
        /// </summary>
        public byte nMsgType;
        public int nIndex;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] wsName;

        public ushort nArgNum;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_delete_role_t
    {
        private byte nMsgType;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        private byte[] wsName;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_account_create_t
    {
        /// <summary>
        /// 51 bytes on the wire; both text fields are fixed-width and zero-padded by NetSender.
        /// </summary>
        public byte nMsgType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] strAccount;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] strPassword;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_world_info_t
    {
        private byte nMsgType;
        private int nInfoType;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_return_encode_t
    {
        public byte nMsgType;
        
        public int nAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] nVerify;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_choose_role_t
    {
        /// <summary>
        /// 51 bytes: the type, a 33-byte name, a 16-byte verify field and a 1-byte info field.
        /// </summary>
        public byte nMsgType;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] wsName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] nVerify;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] strInfo;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_select_t
    {
        /// <summary>
        /// 33 bytes, with the 8-byte outer_object_t placed inline between nSerial and nFunctionId.
        /// </summary>
        public byte nMsgType;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] nVerify;
        
        public int nSerial;
        
        public outer_object_t   ObjectId;            
        public int nFunctionId;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_ready_t
    {
        public byte nMsgType;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_speech_t
    {
        public byte nMsgType;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_custom_t
    {
        /// <summary>
        /// 23 bytes; nArgNum counts the tagged values appended after the struct.
        /// </summary>
        public byte nMsgType;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] nVerify;
        
        public int nSerial;
        public ushort nArgNum;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct client_msg_request_move_t
    {
        /// <summary>
        /// 4 bytes; nArgNum untagged 4-byte floats follow directly after it.
        /// </summary>
        public byte nMsgType;
        public byte nMode;
        public ushort nArgNum;
    };

	[StructLayout(LayoutKind.Sequential,  Pack = 1)]
	struct get_msg_yiyan_t
	{
		/// <summary>
		/// 1423 bytes: the type, three 4-byte fields kept as raw byte arrays, then ten 141-byte
		/// text slots.
		/// </summary>
		public byte nMsgType;
		
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] ID;
		
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] ConnID;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] SerialID;
		
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan0;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan1;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan2;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan3;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan4;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan5;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan6;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan7;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan8;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
		public byte[] yiyan9;
	};

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct outer_object_t
    {
        /// <summary>
        /// 8 bytes, two ints with no padding.
        /// </summary>
        public int nIdent;
        public int nSerial;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct outer_posi_t
    {
        public float X;
        public float Y;
        public float Z;
        public float Orient;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct outer_dest_t
    {
        /// <summary>
        /// 36 bytes: nine 4-byte fields, with Mode last as an int.
        /// </summary>
        public float X;
        public float Y;
        public float Z;

        public float Orient;

        public float MoveSpeed;
        public float RotataSpeed;
        public float JumpSpeed;
        public float Gravity;

        public int Mode;
    };

    [StructLayout(LayoutKind.Sequential,  Pack = 1)]
    struct outer_object_dest_t
    {
        /// <summary>
        /// 44 bytes: the 8-byte id followed directly by the destination.
        /// </summary>
        public outer_object_t ObjectId;
        public outer_dest_t dest;
    };

	[StructLayout(LayoutKind.Sequential,  Pack = 1)]
	struct get_yiyan_t
	{
		/// <summary>
		/// 17 bytes; GetYiyanContent fills only the type, ID and iIDSerial, which leaves the last
		/// two ints at 0.
		/// </summary>
		public byte nMsgType;

		public int	ID;
		public int  iIDSerial;
		public int 	nConnId;
		public int  nSerial;
	}
};
