/*
 * Builds client-to-server messages as byte buffers and hands them to a SocketClient. Each public
 * method fills a Pack=1 message struct, sets its first byte to a CLIENT_MESSAGE_ENUM code, and
 * marshals it with MemTool.StructToBytes. Fixed-size messages are sent as marshaled, while
 * variable ones copy the struct into a fresh 512-byte buffer and append a payload after it. The
 * three login methods share send_login for length-prefixed strings, and CreateRole and Custom
 * share AddMsgVarList for tagged argument lists. SetGameSock must be called before any method that
 * sends, because they all use the stored socket.
 */
using System;
using System.Text;
using System.Runtime.InteropServices; 
using System.Collections.Generic;
using UnityEngine;

namespace MyNet
{    
    public class NetSender
    {
		
		/// <summary>
		/// Socket that every message goes out through; it is null until SetGameSock runs, and the
		/// sending methods use it without a null check.
		/// </summary>
		private SocketClient m_pGameSock;
        private double dCurTime = 0;
		
		public void SetGameSock(SocketClient value)
		{
			m_pGameSock = value;
		}
		
		public bool GetVersion()
		{  	
		    client_msg_get_version_t msg = new client_msg_get_version_t();
            msg.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_GET_VERSION; 

            // The message is only the type byte, so one byte goes out.
            return m_pGameSock.SendData(MemTool.StructToBytes(msg), MemTool.StructSizeof(typeof(client_msg_get_version_t)));
		}
		
        /// <summary>
        /// Writes account, password and login_string after the struct that already fills
        /// buffer[0..start). Each string is a 4-byte length that counts one extra terminator byte,
        /// then the string bytes, then a skipped byte that stays zero because every caller passes a
        /// newly allocated buffer. Example: with start 21, a 5-byte account, a 6-byte password and
        /// an empty string, lengths 6, 7 and 1 go at offsets 21, 31 and 42, and 47 bytes are sent,
        /// which equals nNeed.
        /// </summary>
        unsafe private static bool send_login(SocketClient pGameSock, byte[] buffer, uint start, 
            byte[] account, byte[] password, byte[] login_string, int login_type = (int)LOGIN_TYPE_ENUM.LOGIN_TYPE_NORMAL)
        {
            unsafe
            {
                // Refused when the strings, with their lengths and terminators, and a reconnect's
                // type do not fit in buffer.
                long nNeed = start + 3 * (sizeof(int) + 1) + account.Length + password.Length + login_string.Length
                    + (login_type == (int)LOGIN_TYPE_ENUM.LOGIN_TYPE_RECONNECT ? sizeof(int) : 0);
                if (nNeed > buffer.Length)
                {
                    Core.TraceLog("GameSender::send_login message too long");
                    return false;
                }

                uint dst_cur = start;     // 0: nMsgType
                // Pinning the array lets the lengths be stored as raw ints at any byte offset, in
                // the machine's byte order.
                fixed (byte* pDst = buffer)
                {
                    uint nStringLen = (uint)account.Length;
                    uint nLimit = nStringLen + 1;
                    *(int*)(pDst + dst_cur) = (int)nLimit;
                    dst_cur += sizeof(int);

                    MemTool.memcpy((pDst + dst_cur), account, (uint)account.Length);
                    // Advancing by nLimit rather than by the copied length skips the terminator
                    // slot.
                    dst_cur += nLimit;

                    nStringLen = (uint)password.Length;
                    nLimit = nStringLen + 1;
                    *(int*)(pDst + dst_cur) = (int)nLimit;
                    dst_cur += sizeof(int);

                    MemTool.memcpy((pDst + dst_cur), password, (uint)password.Length);
                    dst_cur += nLimit;

                    nStringLen = (uint)login_string.Length;
                    nLimit = nStringLen + 1;
                    *(int*)(pDst + dst_cur) = (int)nLimit;
                    dst_cur += sizeof(int);

                    MemTool.memcpy((pDst + dst_cur), login_string, (uint)login_string.Length);
                    dst_cur += nLimit;
                    
                    // Only a reconnect appends the login type as a trailing int; other types add
                    // nothing after the last string.
                    if(login_type == (int)LOGIN_TYPE_ENUM.LOGIN_TYPE_RECONNECT)
                    {
                        *(int*)(pDst + dst_cur) = login_type;
                        dst_cur += sizeof(int);
                    }
                }
                // dst_cur is the exact message length, not the size of the 512-byte buffer.
                return pGameSock.SendData(buffer, dst_cur);
            }
        }

        public bool AccountCreate(byte[] account, byte[] pswd)
        {
            client_msg_account_create_t msg = new client_msg_account_create_t();
            msg.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_ACCOUNT_CREATE;

            // The arrays match the struct's SizeConst of 33 and 17; shorter input leaves trailing
            // zeros, and longer input makes CopyTo throw.
            msg.strAccount = new byte[33];
            msg.strPassword = new byte[17];

            account.CopyTo(msg.strAccount, 0);
            pswd.CopyTo(msg.strPassword, 0);            
            return m_pGameSock.SendData(MemTool.StructToBytes(msg), MemTool.StructSizeof(typeof(client_msg_account_create_t)));
        }

        public bool Login(byte[] account, byte[] pswd)
        {
            client_msg_login_t msg = new client_msg_login_t();
            msg.nMsgType    = (byte)CLIENT_MESSAGE_ENUM.CLIENT_LOGIN;
            msg.nVersion    = 768;
            // Allocated at the declared 16 bytes so the struct can be marshaled, but left unfilled
            // for a plain login.
            msg.strVerify   = new byte[16];
            
            //保存数据的
            byte[] buffer = new byte[512];
            //结构 msg
            byte[] pMsgBuffer = MemTool.StructToBytes(msg);
            pMsgBuffer.CopyTo(buffer, 0);

            byte[] strLoginInfo = new byte[0];

            // start is the marshaled struct length, 21 bytes with Pack=1, so the strings follow it
            // directly; the empty login string still costs 5 bytes, a length of 1 plus its
            // terminator.
            return send_login(m_pGameSock, buffer, (uint)pMsgBuffer.Length, account, pswd, strLoginInfo);
        }

        public bool LoginVerify(ref byte[] account, ref byte[] pswd, ref byte[] verify)
        {
            client_msg_login_t msg = new client_msg_login_t();
            msg.nMsgType    = (byte)CLIENT_MESSAGE_ENUM.CLIENT_LOGIN;
            msg.nVersion    = 768;
            msg.strVerify   = new byte[16];
            // A code longer than 16 bytes makes CopyTo throw.
            verify.CopyTo(msg.strVerify, 0);

            byte[] buffer = new byte[512];
            byte[] pMsgBuffer = MemTool.StructToBytes(msg);
            pMsgBuffer.CopyTo(buffer, 0);

            // Same layout as Login; the only difference is the verify code inside the struct.
            return send_login(m_pGameSock, buffer, (uint)pMsgBuffer.Length, account, pswd, new byte[0]);
        }

        public bool LoginByString(ref byte[] account, ref byte[] login_string)
        {
            client_msg_login_t msg = new client_msg_login_t();
            msg.nMsgType    = (byte)CLIENT_MESSAGE_ENUM.CLIENT_LOGIN;
            msg.nVersion    = 768;
            msg.strVerify   = new byte[16];
            
            //保存数据的
            byte[] buffer = new byte[512];
            //结构 msg
            byte[] pMsgBuffer = MemTool.StructToBytes(msg);
            pMsgBuffer.CopyTo(buffer, 0);    

            byte[] strPassword = new byte[0];

            // The password goes out as an empty string, and LOGIN_TYPE_RECONNECT makes send_login
            // append that type after the strings.
            return send_login(m_pGameSock, buffer, (uint)pMsgBuffer.Length, account, strPassword, login_string, (int)LOGIN_TYPE_ENUM.LOGIN_TYPE_RECONNECT);
        }

        public bool CreateRole(IMarsList args)
        {
            // Argument 0 is read as the role index without a type check; only argument 1 has to be
            // a UTF-8 string.
            if ( (args.GetCount() < 2 ) || (args.GetType(1) != MARSType.MRSTY_UTF8STR))
            {
                Core.TraceLog("GameSender::CreateRole argments error");
                return false;
            }   
             
            client_msg_create_role_t msg = new client_msg_create_role_t();
            msg.nMsgType    = (byte)CLIENT_MESSAGE_ENUM.CLIENT_CREATE_ROLE;
            msg.nIndex      = args.GetInt(0);
            msg.wsName      = new byte[33];
            Array.Clear(msg.wsName, 0, msg.wsName.Length);
           
            // A name longer than 33 bytes makes CopyTo throw; shorter names stay zero-padded.
            args.GetUtf8Bytes(1).CopyTo(msg.wsName, 0);
            
            // -2: 减去角色名，角色索引
            msg.nArgNum     = (ushort)(args.GetCount() - 2);

            byte[] pMessageStruct = MemTool.StructToBytes(msg);

            byte[] buffer = new byte[512];

            pMessageStruct.CopyTo(buffer, 0);
            
            StoreFactory at = new StoreFactory(buffer, 512u);
            // The struct is 40 bytes with Pack=1 (1+4+33+2), so the tagged arguments start at
            // offset 40.
            at.Seek((uint)Marshal.SizeOf(msg));

            // Example: with 4 arguments, nArgNum is 2 and arguments 2 and 3 are encoded here.
            if (!AddMsgVarList(ref at, ref args, 2, args.GetCount()))
            {
                Core.TraceLog("GameSender::Custom add paramters error");
                return false;
            }
            
            return m_pGameSock.SendData(at.GetData(), at.GetLength());
        }

        public bool ChooseRole(byte[] name)
        {
            client_msg_choose_role_t msg = new client_msg_choose_role_t();
            msg.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_CHOOSE_ROLE;

            // Both arrays are sized to their SizeConst; a name longer than 33 bytes throws in
            // CopyTo, and the verify field goes out unfilled.
            msg.wsName = new byte[33];
            msg.nVerify = new byte[16];

            name.CopyTo(msg.wsName, 0);
            
            return m_pGameSock.SendData(MemTool.StructToBytes(msg), MemTool.StructSizeof(typeof(client_msg_choose_role_t)));
        }    
        //言
		public void SendYiyanContent(int iID, byte[] strContent)
	    {
			// Content is copied into a 141-byte field, so longer content throws; the result of
			// SendData is dropped because the method returns nothing.
			yiyan_t pYiyan = new yiyan_t();
			pYiyan.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_SEND_YIYAN;   
            pYiyan.ID = iID;           
            pYiyan.strContent = new byte[141];
			
			strContent.CopyTo(pYiyan.strContent, 0);
			
			m_pGameSock.SendData(MemTool.StructToBytes(pYiyan), MemTool.StructSizeof(typeof(yiyan_t)));
	    }
		
		/// <summary>
		/// Same as SendYiyanContent except for the CLIENT_SEND_YIYANCHS type byte.
		/// </summary>
		public void SendYiyanContentCHS(int iID, byte[] strContent)
		{
			yiyan_t pYiyan = new yiyan_t();
			pYiyan.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_SEND_YIYANCHS;   
            pYiyan.ID = iID;           
            pYiyan.strContent = new byte[141];
			
			strContent.CopyTo(pYiyan.strContent, 0);
			
			m_pGameSock.SendData(MemTool.StructToBytes(pYiyan), MemTool.StructSizeof(typeof(yiyan_t)));
		}
		
		public void GetYiyanContent(int iID, int iIDSerial)
		{
			// Only serials 0, 10, 20, 30 and 40 are sent; any other value returns without sending
			// anything, and nConnId and nSerial stay 0.
			if(iIDSerial != 0 && iIDSerial != 10 && iIDSerial != 20 && iIDSerial != 30 && iIDSerial != 40)
				return;
			
		    get_yiyan_t pGetYiyan = new get_yiyan_t();
			pGetYiyan.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_GET_YIYAN;  
			pGetYiyan.ID = iID;
			pGetYiyan.iIDSerial = iIDSerial; 
			
			m_pGameSock.SendData(MemTool.StructToBytes(pGetYiyan), MemTool.StructSizeof(typeof(get_yiyan_t)));		
		}
		
		public void GetYiyanContentCHS(int iID, int iIDSerial)
		{
			// Same serial filter and layout as GetYiyanContent, with the CLIENT_GET_YIYANCHS type
			// byte.
			if(iIDSerial != 0 && iIDSerial != 10 && iIDSerial != 20 && iIDSerial != 30 && iIDSerial != 40)
				return;
			
		    get_yiyan_t pGetYiyan = new get_yiyan_t();
			
			pGetYiyan.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_GET_YIYANCHS;  
			pGetYiyan.ID = iID;
			pGetYiyan.iIDSerial = iIDSerial; 
			
			m_pGameSock.SendData(MemTool.StructToBytes(pGetYiyan), MemTool.StructSizeof(typeof(get_yiyan_t)));	
		}	

        public bool ClientReady()
        {
            client_msg_ready_t msg = new client_msg_ready_t();
            msg.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_READY;

            return m_pGameSock.SendData(MemTool.StructToBytes(msg), MemTool.StructSizeof(typeof(client_msg_ready_t)));
        }

        public bool GetWorldInfo(int type)
        {
            return true;
        }

        // enables text chating
        public bool Speech(byte[] content)
        {
            if (content == null)
            {
                return false;
            }
            client_msg_speech_t msg = new client_msg_speech_t();
            msg.nMsgType = (byte)CLIENT_MESSAGE_ENUM.CLIENT_SPEECH;

            // content, '\0'
            int nAddLen = Marshal.SizeOf(msg);
            // Content of 511 bytes or more is refused, which leaves room for the trailing zero;
            // the longest accepted content is 510 bytes.
            if ((content.Length >= 512 - nAddLen))
            {
                return false;
            }

            byte[] pMessageStruct = MemTool.StructToBytes(msg);

            byte[] buffer = new byte[512];

            pMessageStruct.CopyTo(buffer, 0);
            content.CopyTo(buffer, nAddLen);

            // Example: 10 bytes of content sends 12 bytes: the type byte, the content, and the
            // zero byte the fresh buffer already holds.
            return m_pGameSock.SendData(buffer, (uint)(nAddLen + content.Length + 1));
        }

        // send custom data to server which needs to be specifially defined at server side
        public bool Custom(IMarsList args)
        {
            client_msg_custom_t msg = new client_msg_custom_t();
            msg.nMsgType        = (byte)CLIENT_MESSAGE_ENUM.CLIENT_CUSTOM;
            // Counts every argument, because all of them are encoded starting at index 0.
            msg.nArgNum         = (ushort)(args.GetCount());
            msg.nVerify         = new byte[16];

            byte[] pMessageStruct = MemTool.StructToBytes(msg);

            //最多保存512 
            byte[] buffer = new byte[512];//保存数据的

            pMessageStruct.CopyTo(buffer, 0);

            StoreFactory at = new StoreFactory(buffer, 512u);
            // The struct is 23 bytes (1+16+4+2), with nSerial left at 0; the tagged arguments
            // follow at offset 23.
            at.Seek((uint)Marshal.SizeOf(msg));

            // A failure while encoding returns false and nothing is sent.
            if (!AddMsgVarList(ref at, ref args, 0, args.GetCount()))
            {
                Core.TraceError("GameSender::Custom add paramters error");
                return false;
            }

            return m_pGameSock.SendData(at.GetData(), at.GetLength());
        }

        public bool RequestMove(IMarsList args)
        {
            // Argument 1 gives how many floats follow, starting at argument 2; argument 0 is the
            // move mode, cut down to a byte.
            int nArgNum = args.GetInt(1);

            client_msg_request_move_t msg = new client_msg_request_move_t();
            msg.nMsgType    = (byte)CLIENT_MESSAGE_ENUM.CLIENT_REQUEST_MOVE;
            msg.nMode       = (byte)args.GetInt(0);
            msg.nArgNum     = (ushort)nArgNum;


            //最多保存512 
            byte[] buffer = new byte[512];//保存数据的

            byte[] pMessageStruct = MemTool.StructToBytes(msg);
            pMessageStruct.CopyTo(buffer, 0);

            // The header is 4 bytes (type, mode and a 2-byte count), so float i lands at offset 4
            // + 4*i, in the machine byte order that BitConverter produces.
            uint nStructSize = MemTool.StructSizeof(typeof(client_msg_request_move_t));
            // At most 127 floats fit after the header in the 512-byte buffer; a larger count makes
            // Array.Copy throw.
            for (uint i = 0; i < nArgNum; i++)
            {
                byte[] value = BitConverter.GetBytes(args.GetFloat(2 + i));

                Array.Copy(value, 0, buffer, (int)(nStructSize + i * 4), 4);
            }

            // Example: 3 floats send 4 + 12 = 16 bytes.
            return m_pGameSock.SendData(buffer, nStructSize + (uint)(4 * nArgNum));
        }
        
        /// <summary>
        /// Encodes arguments beg through end-1 into at, each as a one-byte MARSType tag followed by
        /// its value, written by the matching StoreFactory method. Any exception from reading or
        /// writing is caught and logged, and false tells the caller not to send. When beg equals
        /// end, nothing is written and the method returns true.
        /// </summary>
        private bool AddMsgVarList(ref StoreFactory at, ref IMarsList args, uint beg, uint end) 
        {
            try {
                for ( uint i = beg; i < end; ++i )
                {
                    MARSType type = args.GetType(i);
                    switch ( type )
                    {
                    case MARSType.MRSTY_INT:
                        at.WriteByte((byte)MARSType.MRSTY_INT);
                        at.WriteInt(args.GetInt(i));
                        break;
                    case MARSType.MRSTY_LONG:
                        at.WriteByte((byte)MARSType.MRSTY_LONG);
                        at.WriteInt64(args.GetLong(i));
                        
                        break;
                    case MARSType.MRSTY_FLOAT:
                        at.WriteByte((byte)MARSType.MRSTY_FLOAT);
                        at.WriteFloat(args.GetFloat(i));
                        break;
                    case MARSType.MRSTY_DOUBLE:
                        at.WriteByte((byte)MARSType.MRSTY_DOUBLE);
                        at.WriteDouble(args.GetDouble(i));
                        break;
                    case MARSType.MRSTY_UTF8STR:
                        at.WriteByte((byte)MARSType.MRSTY_UTF8STR);
                        at.WriteString(args.GetUtf8Bytes(i));
                        break;
                    case MARSType.MRSTY_OBJECT:
                        at.WriteByte((byte)MARSType.MRSTY_OBJECT);
                        at.WriteObject(args.GetObject(i));
                        break;
                    // NULL, BOOL and any other type write nothing, not even a tag, and the loop
                    // moves on to the next argument.
                    default:
                        break;
                    };
                }
            } catch( System.Exception ex ) {
                Core.TraceLog("GameSender::AddMsgVarList make msg failed");
                Core.TraceLog(ex.Message);
                return false;
            }
            return true;
        }
    }
};
