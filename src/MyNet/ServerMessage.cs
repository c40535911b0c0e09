/*
 * Declares fixed binary layouts for messages the server sends, one struct per message kind, so
 * that a received byte buffer can be marshalled straight into fields. Every struct uses sequential
 * layout with Pack = 1. Fields therefore sit back to back with no alignment padding, and each
 * struct's marshalled size equals its byte span in the buffer. Each layout starts with a one-byte
 * message type followed by fixed fields. Several end in a count of extra elements, and those
 * elements are not part of the struct, so they must be read from the bytes after it. Coordinates,
 * speeds and similar values are kept as raw 4-byte arrays rather than converted to numbers here.
 */
using System;
using System.Runtime.InteropServices;

namespace MyNet
{
    #region 服务器消息

    /// <summary>
    /// 添加对象信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_add_object_t
    {
        /// <summary>
        /// nMsgType is private and nothing in these structs assigns it, but it still occupies the
        /// first byte, so nIdent starts at offset 1. The struct totals 63 bytes: 1 + 4 + 4 + twelve
        /// 4-byte arrays (48) + Mode 4 + nCount 2.
        /// </summary>
        byte nMsgType;					/**< 消息类型(SERVER_MSG_ADD_OBJECT) */
        /// <summary>
        /// Int32 fields are marshalled in the host's native byte order, and nothing here swaps
        /// bytes.
        /// </summary>
        public Int32 nIdent;				/**< 对象名称 */
        public Int32 nSerial;				/**< 对象序列号 */
        /// <summary>
        /// ByValArray with SizeConst = 4 places exactly four bytes inline instead of a pointer.
        /// When unmarshalling, the marshaller allocates a new 4-byte array for each such field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] X;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Z;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Orient;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] destX;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] destY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] destZ;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] destOrient;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] MoveSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] RotataSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] JumpSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Gravity;
        /// <summary>
        /// Mode sits at offset 57 (1 + 4 + 4 + 48), directly after Gravity.
        /// </summary>
        public Int32 Mode;
        /// <summary>
        /// nCount is the last field, at offset 61; the elements it counts come after the 63-byte
        /// fixed part.
        /// </summary>
        public UInt16 nCount;
    }

    //Message Structure of SERVER_MSG_DEST_ALL
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_all_dest_t
    {
        /// <summary>
        /// The message is only three bytes: the type byte plus a 2-byte count at offset 1, which
        /// Pack = 1 leaves unaligned.
        /// </summary>
        byte nMsgType;				/**< 消息类型 (SERVER_MSG_DEST_ALL) */
        public UInt16 nCount;			/**< 附加属性数量 */
    }

    // 全部属性列表
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_all_prop_t
    {
        byte nMsgType;
        /// <summary>
        /// This char has no MarshalAs, so its marshalled width follows the struct's CharSet. With
        /// none set, the default ANSI rule gives one byte, unlike the two bytes a char takes in
        /// managed memory.
        /// </summary>
        char nCount;		/**< 属性数量*/
    }

    // 充值验证码消息
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_charge_validstring_t
    {
        byte nMsgType;
        /// <summary>
        /// The 65-element array is inline, and its element width follows the same CharSet rule as a
        /// single char field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
        char[] strValidateString;
    }

    // 选择场景成功
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_choose_succeed_t
    {
        /// <summary>
        /// The whole message is its type byte; no other field exists.
        /// </summary>
        byte nMsgType;
    }

    // 清除菜单
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_clear_menu_t
    {
        byte nMsgType;
    }

    // 创建视图
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_create_view_t
    {
        /// <summary>
        /// Unlike most structs here, nMsgType is public, so code can read or set the type directly.
        /// The fixed part is 7 bytes (1 + 2 + 2 + 2).
        /// </summary>
        public byte nMsgType;		    // 消息类别(SERVER_MSG_CREATE_VIEW)
        public UInt16 nViewId;		    // 视图ID
        public UInt16 nCapacity;		// 容量
        public UInt16 nCount;	        // 附加元素个数
    }

    // 自定义消息
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_custom_t
    {
        byte nMsgType;
        /// <summary>
        /// nArgNum sits at offset 1, making the header 3 bytes long.
        /// </summary>
        public UInt16 nArgNum;
    }

    // 删除视图
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_delete_view_t
    {
        /// <summary>
        /// The message is a fixed 3 bytes: the type byte plus the 2-byte view ID.
        /// </summary>
        public byte nMsgType;			// 消息类别(SERVER_MSG_DELETE_VIEW)
        public UInt16 nViewId;		    // 视图ID
    }

    //Message Structure of SERVER_MSG_ENTRY_SCENE
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_entry_scene_t
    {
        /**< 消息类型 (SERVER_MSG_ENTRY_SCENE) */
        byte nMsgType;
        /**< 动态码 */
        public Int32 nDynamiKey;
        /**< 场景名 */        
        public Int32 nIdent;
        /**< 对象序列号 */
        public Int32 nSerial;
        /**< 场景属性数量 */
        public UInt16 nCount;
    }

    // 退出场景成功
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_exit_scene_t
    {
        byte nMsgType;			/**< 消息类型 (SERVER_MSG_EXIT_SCENE) */
    }

    // 角色信息GMCC
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_from_gmcc_t
    {
        byte nMsgType;			// 消息类型(SERVER_MSG_FROM_GMCC)
        /// <summary>
        /// nId starts at offset 1, and wsName then spans offsets 5 through 37, giving 38 bytes in
        /// total.
        /// </summary>
        public int nId;
        /// <summary>
        /// wsName is left as raw bytes. Turning them into text, and finding where the name ends
        /// inside the 33 bytes, is up to the caller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public Byte[] wsName;    //utf-8编码
    }

    // 移动停止
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_idle_t
    {
        byte nMsgType;
    }

    /// <summary>
    /// This struct has the same field types and offsets as server_msg_link_to_t. Both are 33 bytes:
    /// 1 + four Int32 + four 4-byte arrays.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_link_move_t
    {
        byte nMsgType;		/**< 消息类型 (SERVER_MSG_MOVING) */
        /**< 对象名 */
        public Int32 nIdent;
        /**< 对象序列号 */
        public Int32 nSerial;
        /// <summary>
        /// nLinkIdent and nLinkSerial identify a second object and sit at offsets 9 and 13, ahead
        /// of the coordinates at 17.
        /// </summary>
        public Int32 nLinkIdent;
        public Int32 nLinkSerial;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] X;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Z;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Orient;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_link_to_t
    {
        byte nMsgType;		    /**< 消息类型 (SERVER_MSG_LINK_TO) */
        public Int32 nIdent;			/**< 对象名 */
        public Int32 nSerial;		    /**< 对象序列号 */
        public Int32 nLinkIdent;		/**< 要链接的对象名 */
        public Int32 nLinkSerial;		/**< 要链接的对象序列号 */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] X;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Z;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Orient;
    }

    //Message Structure of SERVER_MSG_LOCATION
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_location_t
    {
        /// <summary>
        /// The struct is 25 bytes and matches the first 25 bytes of server_msg_moving_t, ending
        /// before the speed, gravity and mode fields.
        /// </summary>
        byte nMsgType;			/**< 消息类型 (SERVER_MSG_LOCATION) */
        public Int32 nIdent;			/**< 对象名 */
        public Int32 nSerial;			/**< 对象序列号 */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] X;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Z;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Orient;
    }

    // 登陆服务器成功通知
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_login_succeed_t
    {
        /// <summary>
        /// All fields are public. The struct is 9 bytes, with both Int32 values unaligned at
        /// offsets 1 and 5.
        /// </summary>
        public byte nMsgType;					//消息类型(CLIENT_MSG_LOGIN_SUCCEED)
        public int nDynamicKey;				//动态密钥（作为人物进入场景时使用）
        public int nRoles;                     //角色数量
    }

    // 菜单内容
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_menu_t
    {
        /// <summary>
        /// The header is 11 bytes, with nCount at offset 9.
        /// </summary>
        public byte nMsgType;	        /**< 消息类型（SERVER_MSG_MENU） */
        public Int32 nIdent;			/**< 菜单名 */
        public Int32 nSerial;			/**< 菜单序列号 */
        public UInt16 nCount;		    /**< 附加元素个数 */
    };

    // Message structure of SERVER_MSG_MOVING
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_moving_t
    {
        /// <summary>
        /// The struct is 45 bytes: 1 + 4 + 4 + eight 4-byte arrays (32) + Mode 4. Its first 25
        /// bytes match server_msg_add_object_t, but that struct inserts four dest arrays before
        /// MoveSpeed, so its speed fields sit 16 bytes later.
        /// </summary>
        byte nMsgType;		/**< 消息类型 (SERVER_MSG_MOVING) */
        public Int32 nIdent;		/**< 对象名 */
        public Int32 nSerial;		/**< 对象序列号 */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] X;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Z;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Orient;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] MoveSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] RotataSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] JumpSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Gravity;
        public Int32 Mode;
    }

    //Message Structure of SERVER_MSG_PROPERTY_OBJECT
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_object_property_t
    {
        byte nMsgType;			/**< 消息类型(SERVER_MSG_PROPERTY_OBJECT) */
        /// <summary>
        /// nIsViewObj is a single byte, and with Pack = 1 it pushes nIdent to offset 2. That makes
        /// this header 12 bytes.
        /// </summary>
        public byte nIsViewObj;		/**< 是否是视图中对象 */
        public Int32 nIdent;			/**< 对象名 */
        public Int32 nSerial;		    /**< 对象序列号 */
        public UInt16 nCount;			/**< 附加元素个数 */
    }

    // 静态属性表
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_property_table_t
    {
        byte nMsgType;
        public UInt16 nCount;		/**< 属性数量*/
    }

    // 队列信息
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_queue_t
    {
        byte nMsgType;
        /// <summary>
        /// The struct is 9 bytes, with both Int32 values at odd offsets 1 and 5.
        /// </summary>
        public Int32 nQueue;		/**< 队列*/
        public Int32 nPosition;		/**< 队列位置*/
    }

    // 添加记录行
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_record_add_row_t
    {
        byte nMsgType;		    /**< 消息类型 (SERVER_MSG_RECORD_ADD_ROW) */
        /// <summary>
        /// The record messages share a 12-byte prefix: type, nIsViewObj, nIdent, nSerial and
        /// nIndex. This one adds nRow and nRows for a 16-byte header.
        /// </summary>
        public byte nIsViewObj;		/**< 0：对象；1：视图对象 */
        public Int32 nIdent;			/**< 对象名 */
        public Int32 nSerial;		    /**< 对象序列号 */
        public UInt16 nIndex;			/**< 记录表序列号 */
        public UInt16 nRow;			/**< 添加行位置 */
        public UInt16 nRows;			/**< 添加行数 */
    }

    // 移除记录表格
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_record_clear_t
    {
        byte nMsgType;		/**< 消息类型 (SERVER_MSG_RECORD_CLEAR) */
        public byte nIsViewObj;	/**< 0：对象；1：视图对象 */
        public Int32 nIdent;		/**< 对象名 */
        public Int32 nSerial;	/**< 对象序列号 */
        /// <summary>
        /// The header ends here at 12 bytes, which is the shared record prefix with nothing added.
        /// </summary>
        public UInt16 nIndex;		/**< 记录表序列号 */
    }

    //Message Structure of SERVER_MSG_RECORD_GRID_VALUE
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_record_grid_t
    {
        byte nMsgType;				/**< 消息类型 (SERVER_MSG_RECORD_GRID_VALUE) */
        public byte nIsViewObj;			/**< 0：对象；1：视图对象 */
        public Int32 nIdent;				/**< 对象名 */
        public Int32 nSerial;			    /**< 对象序列号 */
        public UInt16 nIndex;				/**< 记录表序列号 */
        /// <summary>
        /// nCount at offset 12 ends a 14-byte header.
        /// </summary>
        public UInt16 nCount;				/**< 附加元素个数 */
    }
        
    /// <summary>
    /// This struct is the same 14 bytes as server_msg_record_grid_t, with nRow in the slot where
    /// that struct has nCount.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_record_remove_row_t
    {
        byte nMsgType;		    /**< 消息类型 (SERVER_MSG_RECORD_REMOVE_ROW) */
        public byte nIsViewObj;			/**< 0：对象；1：视图对象 */
        public Int32 nIdent;			/**< 对象名 */
        public Int32 nSerial;		    /**< 对象序列号 */
        public UInt16 nIndex;	    	/**< 记录表序列号 */
        public UInt16 nRow;                /**< 移除行位置 */
    }

    // 记录表
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_record_table_t
    {
        byte nMsgType;				/**< 消息类型 (SERVER_MSG_RECORD_TABLE) */
        /// <summary>
        /// The struct is 3 bytes, with the count at offset 1.
        /// </summary>
        public UInt16 nCount;		    /**< 附加元素个数 */
    }

    // 添加多个对象
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_add_more_object_t
    {
        byte nMsgType;
        /// <summary>
        /// The objects counted here follow the 3-byte header, each with its own properties.
        /// </summary>
        public UInt16 nCount;
    }

    // 移除多个对象
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_remove_more_object_t
    {
        byte nMsgType;
        /// <summary>
        /// The same char rule as server_msg_all_prop_t applies. Under the default CharSet this
        /// count marshals as one byte, so the header is 2 bytes rather than the 3 of
        /// server_msg_add_more_object_t.
        /// </summary>
        char nCount;
    }

    /// <summary>
    /// The struct is 9 bytes: the type byte plus the nIdent/nSerial pair used throughout these
    /// messages to name an object.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_remove_object_t
    {
        byte nMsgType;		/**< 消息类型(SERVER_MSG_REMOVE_OBJECT) */
        public Int32 nIdent;			/**< 对象名 */
        public Int32 nSerial;		/**< 对象序列号 */
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_scene_property_t
    {
        byte nMsgType;	/**< 消息类型 (SERVER_MSG_SCENE_PROPERTY) */
        /// <summary>
        /// The struct is 3 bytes, with the count at offset 1.
        /// </summary>
        public UInt16 nCount;		/**< 附加元素个数 */
    }

    //加密传输
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_set_encode_t
    {
        /// <summary>
        /// The struct is 45 bytes. strInfo fills offsets 1 through 32, so nDynamicKey starts at 33,
        /// nEncodeId at 37 and nAddress at 41.
        /// </summary>
        public byte nMsgType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public Byte[] strInfo;
        public Int32 nDynamicKey;			//动态密钥（作为人物进入场景的）
        public Int32 nEncodeId;			    //加密id（用于服务器查找出对应的接收对象）
        public Int32 nAddress;		    	//加密id的对应起始地址
    }

    /// <summary>
    /// The struct is 9 bytes: width at offset 1 and height at offset 5, both signed Int32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_set_verify_t
    {
        public byte nMsgType;
        public Int32 nWidth;	//图片宽
        public Int32 nHeight;	//图片高
    }

    // 设置客户端版本号
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_set_version_t
    {
        /// <summary>
        /// The struct is 5 bytes, with the version at offset 1.
        /// </summary>
        public byte nMsgType;	/**< 消息类型 (SERVER_MSG_SET_VERSION) */
        public Int32 nVersion;	/**< 版本号 */
    }

    // 请求交谈相应
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_speech_t
    {
        public byte nMsgType;	/**< 消息类型 (SERVER_MSG_SPEECH) */
        public Int32 nIdent;		/**< 角色名 */
        public Int32 nSerial;	/**< 对象序列号 */
    }

    // 世界信息
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_system_info_t
    {
        public byte nMsgType;
        /// <summary>
        /// This struct has the identical 3-byte layout of server_msg_world_info_t, so a buffer
        /// parses the same way into either.
        /// </summary>
        public UInt16 nInfoType;    // 世界信息类型（0xF0：登陆提示信息； 0x0F：修改角色信息返回的提示）
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_terminate_t
    {
        byte nMsgType;		/**< 消息类型 (SERVER_MSG_TERMINATE) */
        /// <summary>
        /// The struct is 5 bytes: the type byte, then a signed 32-bit result at offset 1.
        /// server_msg_error_code_t and server_msg_account_add_t have the same layout.
        /// </summary>
        public Int32 nResult;		/**< 终止原因 */
    }

    // 错误码
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_error_code_t
    {
        byte nMsgType;		/**< 消息类型 (SERVER_MSG_ERROR_CODE) */
        public Int32 nResult;		/**< 错误码 */
    }

    // 创建帐号结果
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_account_add_t
    {
        byte nMsgType;		/**< 消息类型 (SERVER_MSG_ACCOUNT_CREATE) */
        public Int32 nResult;		/**< 结果 */
    }

    // 连接终止
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_unlink_t
    {
        /// <summary>
        /// This has the same 9-byte shape as server_msg_remove_object_t.
        /// </summary>
        byte nMsgType;		/**< 消息类型 (SERVER_MSG_UNLINK) */
        public Int32 nIdent;		/**< 对象名 */
        public Int32 nSerial;		/**< 对象序列号 */
    }
    
    // 添加视图
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_view_add_t
    {
        public byte nMsgType;			// 消息类别(SERVER_MSG_VIEW_ADD)
        /// <summary>
        /// The struct is 7 bytes. nViewId and nObjectId are 2-byte IDs, unlike the 4-byte
        /// nIdent/nSerial pair used for objects elsewhere.
        /// </summary>
        public UInt16 nViewId;			    // 视图ID
        public UInt16 nObjectId;		// 对象ID
        public UInt16 nCount;		    // 属性数量
    }

    // 改变视图对象
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_view_change_t
    {
        /// <summary>
        /// Three UInt16 follow the type byte for 7 bytes in total. There is no count field, so the
        /// struct describes the whole message.
        /// </summary>
        public byte nMsgType;			/**< 消息类别(SERVER_MSG_VIEW_CHNGE) */
        public UInt16 nViewId;			/**< 视图ID */
        public UInt16 nOldObjectId;		/**< 被替换对象ID */
        public UInt16 nNewObjectId;		/**< 新对象ID */
    }

    //Message Structure of SERVER_MSG_VIEW_PROPERTY
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_view_property
    {
        /// <summary>
        /// The struct is 5 bytes: view ID at offset 1, count at offset 3.
        /// </summary>
        public byte nMsgType;	/**< 消息类型 (SERVER_MSG_VIEW_PROPERTY) */
        public UInt16 nViewId;		/**< 视图ID */
        public UInt16 nCount;		/**< 附加元素个数 */
    }

    // 移除视图
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_view_remove_t
    {
        /// <summary>
        /// The struct is 5 bytes: view ID at offset 1, object ID at offset 3.
        /// </summary>
        public byte nMsgType;		/**< 消息类别(SERVER_MSG_VIEW_REMOVE) */
        public UInt16 nViewId;			/**< 视图ID */
        public UInt16 nObjectId;	/**< 内包对象ID */
    }

    // 服务器警告消息
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_warning_t
    {
        byte nMsgType;

        /// <summary>
        /// The blank line does not affect layout; nType still follows nMsgType directly at offset
        /// 1.
        /// </summary>
        public UInt16 nType;    // 警告类型 
    };

    // 世界信息
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct server_msg_world_info_t
    {
        byte nMsgType;
        public UInt16 nInfoType;    // 世界信息类型（0xF0：登陆提示信息； 0x0F：修改角色信息返回的提示）
    }

    // 语言
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct yiyan_t
    {
        /// <summary>
        /// The struct is 154 bytes: three Int32 at offsets 1, 5 and 9, then strContent from offset
        /// 13 through 153.
        /// </summary>
        public byte nMsgType; // (SERVER_MSG_YIYAN)
        public Int32 ID;               // 对象的全局序列号
        public Int32 nConnId;          // 发送语言者的动态码
        public Int32 nSerial;          // 发送语言者的序列号
        /// <summary>
        /// The content is a fixed 141 raw bytes. Decoding the text and finding its real length
        /// within that span are left to whoever reads the struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 141)]
        public Byte[] strContent;   //语言内容utf-8编码
    }

    // 发送语言结果
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct send_msg_yiyan_t
    {
        /// <summary>
        /// The struct is 5 bytes, with the signed result at offset 1.
        /// </summary>
        byte nMsgType; // (SERVER_SEND_YIYAN_SUC)
        public Int32 nResult;
    }

    #endregion
}
