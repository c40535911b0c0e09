/*
 * Represents one networked object as an ident with a cached hash, a list of named typed properties
 * and a lazily created list of named records, which are tables of typed cells. Values can be read
 * through typed getters, which return zero, an empty string or an empty array when the property,
 * record or cell is missing. They can also be read through IMarsList-based methods, which take
 * their arguments by position and append typed results to a result list. AddValue and GetValue
 * convert between a single Mars value and an IMarsList entry according to its MARSType. The ident
 * and hash are written by NetObjectList when the object is registered or renamed.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace MyNet
{
    public class NetObj : IEntity
    {
        public NetObj()
        {
            // Properties exist from construction, but records start null and are created on first
            // use by GetRecordList, so every record method below goes through that accessor rather
            // than the field.
            m_pPropList = new NetPropList();
            m_pRecordList = null;
        }
        ~NetObj()
        {
        }

        //////////////////////////////////////////////////////////////////////////

        public override bool Init(IMarsList args)
        {
            return true;
        }
        //////////////////////////////////////////////////////////////////////////

        public override bool Shut()
        {
            return true;
        }
        //////////////////////////////////////////////////////////////////////////

        public void SetNetID(string value)
        {
            m_strNetID = value;
        }
        public string GetIdent()
        {
            return m_strNetID;
        }

        //////////////////////////////////////////////////////////////////////////

        public NetPropList GetPropList()
        {
            return m_pPropList;
        }
        public NetRecordList GetRecordList()
        {
            // Because creation is lazy, even a read-only call such as FindRecord leaves an empty
            // record list behind.
            if (m_pRecordList == null)
		    {
			    m_pRecordList = new NetRecordList();
		    }

		    return m_pRecordList;
        }

        //////////////////////////////////////////////////////////////////////////

        public void SetHash(uint value)
        {
            // NetObjectList keeps the hash in step with the ident, so its search can compare
            // numbers before comparing strings.
            m_nHash = value;
        }
        public uint GetHash()
        {
            return m_nHash;
        }

        //////////////////////////////////////////////////////////////////////////

        public bool FindProp(string name)
        {
            return m_pPropList.Find(name);
        }
        public MARSType GetPropType(string name)
	    {
		    Mars pValue = m_pPropList.Get( name );
		    if( pValue == null )
		    {
			    // A missing property reports MRSTY_NULL rather than failing, so this also serves
			    // as an existence test.
			    return MARSType.MRSTY_NULL;
		    }
		    return pValue.GetType();
	    }
        public void GetPropList( IMarsList args, IMarsList result )
	    {
		    // args is not read; names are appended in the order the properties were added to the
		    // list.
		    uint nCount = m_pPropList.GetCount();
		    for(uint i = 0; i < nCount; ++i)
		    {
			    result.IncUtf8String( m_pPropList.GetName( i ) );
		    }
	    }

        public void QueryProp(IMarsList args, IMarsList result)
        {
            //找该对象中指定名称的Property的值

            //参数列表
            //property_name

            //返回值列表
            //property_value	Mars_Object类型

            string strPropertyName = args.GetUtf8String(0);

            // Argument 0 is the property name. A found value is copied into a new Mars and
            // appended with its own type by AddValue, while a missing one appends int 0.
            Mars pValue = m_pPropList.Get(strPropertyName);
            if (pValue != null)
            {
                AddValue(result, new Mars(pValue));
            }
            else
            {
                result.IncInt(0);
            }
        }

        //////////////////////////////////////////////////////////////////////////

        public bool QueryProp(string name, out Mars value)
        {
            // On success the out value is a new Mars built from the stored one. On a miss it is a
            // default Mars and the result is false, so the out parameter is assigned on both
            // paths.
            Mars pResult = m_pPropList.Get(name);
            if(pResult != null)
            {
                value = new Mars(pResult);
                return true;
            }
            value = new Mars();

            return false;
        }
        public int QueryPropInt(string name)
        {
		    // Each typed getter looks up the property and calls the matching Mars accessor without
		    // checking the stored type; only a missing name gives the fixed default, 0 here.
		    Mars pResult = m_pPropList.Get( name );
		    if( pResult == null )
		    {
			    return 0;
		    }

            return pResult.GetInt();
        }
        public long QueryPropLong(string name)
        {
		    Mars pResult = m_pPropList.Get( name );
		    if( pResult == null )
		    {
			    return 0;
		    }

            return pResult.GetLong();
        }
        public float QueryPropFloat(string name)
        {
		    Mars pResult = m_pPropList.Get( name );
		    if( pResult == null )
		    {
			    return 0.0f;
		    }

            return pResult.GetFloat();
        }
        public double QueryPropDouble(string name)
        {
		    Mars pResult = m_pPropList.Get( name );
		    if( pResult == null )
		    {
			    return 0.0;
		    }

            return pResult.GetDouble();
        }
        public byte[] QueryPropBytes(string name)
        {
		    Mars pResult = m_pPropList.Get( name );
		    if( pResult == null )
		    {
			    // A missing property yields a fresh empty array rather than null.
			    return new byte[0];
		    }			

            return pResult.GetUtf8Bytes();
        }
        public string QueryPropString(string name)
        {
		    Mars pResult = m_pPropList.Get( name );
		    if( pResult == null )
		    {
			    return "";
		    }			

            return pResult.GetUtf8String();
        }
        //////////////////////////////////////////////////////////////////////////
        public bool FindRecord(string name)
	    {
		    return GetRecordList().Find( name );
	    }
        public uint GetRecordRows(string name)
	    {
            // A missing record counts as zero rows; GetRecordCols does the same for columns.
            NetRecord pRecord = GetRecordList().Get(name);
		    if( pRecord == null )
		    {
			    return 0;
		    }

		    return pRecord.GetRowCount();
	    }
        public uint GetRecordCols(string name)
	    {
            NetRecord pRecord = GetRecordList().Get(name);
            if (pRecord == null)
		    {
			    return 0;
		    }
 
            return pRecord.GetColCount();
	    }
        public MARSType GetRecordColType(string name, uint index)
	    {
            NetRecord pRecord = GetRecordList().Get(name);
		    if( pRecord == null )
		    {
			    return MARSType.MRSTY_NULL;
		    }
		    // The column index is checked here so an out-of-range column reports MRSTY_NULL
		    // instead of reaching the list indexer inside GetColType.
		    if( index >= pRecord.GetColCount() )
		    {
			    return MARSType.MRSTY_NULL;
		    }
 
		    return pRecord.GetColType( index );
	    }
        public void GetRecordList(IMarsList args, IMarsList result)
	    {
		    // args is not read; record names are appended in index order.
		    uint nCount = GetRecordList().GetCount();
		    for(uint i = 0; i < nCount; ++i)
		    {
			    result.IncUtf8String( GetRecordList().GetRecord( i ).GetName() );
		    }
	    }

        public void QueryRecord(IMarsList args, IMarsList result)
        {
            //找该对象中指定名称的Record中对应Row和Col的值

            //参数列表
            //record_name		Mars_Object类型	
            //row				Mars_Object类型	
            //col				Mars_Object类型

            //返回值列表
            //property_value	Mars_Object类型

            string strPropertyName = args.GetUtf8String(0);
            // Row and column arrive as int and are cast to uint, so a negative value wraps: -1
            // becomes 4294967295, which the bounds check in NetRecord.GetValue then rejects.
            uint nRow = (uint)args.GetInt(1);
            uint nCol = (uint)args.GetInt(2);

            NetRecord pRecord = GetRecordList().Get(strPropertyName);
            // If the record is missing, nothing is appended to result; if the cell is out of
            // range, int 0 is appended.
            if (pRecord != null)
            {
                Mars pValue;
                if (pRecord.GetValue(nRow, nCol, out pValue))
                {
                    AddValue(result, new Mars(pValue));
                }
                else
                {
                    result.IncInt(0);
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////

        public int QueryRecordInt(string name, int row, int col)
        {
		    NetRecord pRecord = GetRecordList().Get( name );
		    if( pRecord == null )
		    {
			    return 0;
		    }

		    Mars pResult;
		    // The same uint cast applies here: row -1 wraps, fails the bounds check, and the
		    // method returns 0.
		    if( !pRecord.GetValue( (uint)row, (uint)col, out pResult ) )
		    {
			    return 0;
		    }		

            return pResult.GetInt();
        }
        public long QueryRecordInt64(string name, int row, int col)
        {
		    NetRecord pRecord = GetRecordList().Get( name );
		    if( pRecord == null )
		    {
			    return 0;
		    }

		    Mars pResult;
		    if( !pRecord.GetValue( (uint)row, (uint)col, out pResult ) )
		    {
			    return 0;
		    }			

            return pResult.GetLong();
        }
        public float QueryRecordFloat(string name, int row, int col)
        {
		    NetRecord pRecord = GetRecordList().Get( name );
		    if( pRecord == null )
		    {
			    return 0.0f;
		    }
 
		    Mars pResult;
		    if( !pRecord.GetValue( (uint)row, (uint)col, out pResult ) )
		    {
			    return 0.0f;
		    }			

            return pResult.GetFloat();
        }
        public double QueryRecordDouble(string name, int row, int col)
        {
		    NetRecord pRecord = GetRecordList().Get( name );
		    if( pRecord == null )
		    {
			    return 0;
		    }

		    Mars pResult;
		    if( !pRecord.GetValue( (uint)row, (uint)col, out pResult ) )
		    {
			    return 0.0;
		    }			

            return pResult.GetDouble();
        }
        public byte[] QueryRecordUtf8Bytes(string name, int row, int col)
        {
		    NetRecord pRecord = GetRecordList().Get( name );
		    if( pRecord == null )
		    {
			    return new byte[0];
		    }

		    Mars pResult;
		    if( !pRecord.GetValue( (uint)row, (uint)col, out pResult ) )
		    {
			    return new byte[0];
		    }			


            return pResult.GetUtf8Bytes();

        }
        public string QueryRecordUtf8String(string name, int row, int col)
        {
		    NetRecord pRecord = GetRecordList().Get( name );
		    if( pRecord == null )
		    {
			    return "";
		    }

		    Mars pResult;
		    if( !pRecord.GetValue( (uint)row, (uint)col, out pResult ) )
		    {
			    return "";
		    }

            return pResult.GetUtf8String();
        }

        //////////////////////////////////////////////////////////////////////////
        public void FindRecordRow(IMarsList args, IMarsList result)
	    {
		    //找行
            
		    //参数列表
		    //int		record_name		Mars_Object类型	
		    //int		col				Mars_Object类型	
		    //Mars<>	key				Mars_Object类型	
		    //uint		beg_row			Mars_Object类型	

		    //返回值列表
		    //int					row_index		Mars_Object类型	-1表示没找到
		    
		    string strRecordName = args.GetUtf8String(0);
		    // Arguments by position: 0 is the record name, 1 the column, 2 a key of any supported
		    // type, and 3 the starting row.
		    uint nCol			 = (uint)args.GetInt(1);

		    Mars value = new Mars();
		    // GetValue copies the key from argument 2 according to its MARSType; for any other
		    // type the key stays a default Mars.
		    GetValue(args, 2, value);

		    uint nBegRow		 = (uint)args.GetInt(3);

		    NetRecord pRecord = GetRecordList().Get(strRecordName);
		    if( pRecord == null )
		    {
			    result.IncInt( -1 );
			    return;
		    }

		    // FindRow returns the first matching row at or after nBegRow, or -1. For example, if
		    // the column holds 5, 7, 5 and the key is 5, a start row of 1 returns 2.
		    int nRow = pRecord.FindRow(nCol, value, nBegRow);

		    result.IncInt(nRow);
	    }

        //////////////////////////////////////////////////////////////////////////
        public bool PropertyChanged(string name)
        {
            
            MarsList vArgs = new MarsList();
            vArgs.IncUtf8Bytes(Encoding.Default.GetBytes(name));


            return true;
        }
        public bool RecordChanged(string name, string op)
	    {

            MarsList vArgs = new MarsList();
            vArgs.IncUtf8Bytes(Encoding.Default.GetBytes(name));
            vArgs.IncUtf8String(name);


            return true;
	    }

        //////////////////////////////////////////////////////////////////////////

        private void GetValue(IMarsList v1, uint index, Mars value)
        {
            // Only the six listed types are copied, and any other type leaves value unchanged.
            // Strings are moved as UTF-8 bytes without being decoded.
            switch (v1.GetType(index))
		    {
		    case MARSType.MRSTY_BOOL:
			    value.SetBool( v1.GetBool(index) );
			    break;
		    case MARSType.MRSTY_INT:
			    value.SetInt( v1.GetInt(index) );
			    break;
		    case MARSType.MRSTY_LONG:
			    value.SetLong( v1.GetLong(index) );
			    break;
		    case MARSType.MRSTY_FLOAT:
			    value.SetFloat( v1.GetFloat(index) );
			    break;
		    case MARSType.MRSTY_DOUBLE:
			    value.SetDouble( v1.GetDouble(index) );
			    break;
		    case MARSType.MRSTY_UTF8STR:
			    value.SetUtf8Bytes( v1.GetUtf8Bytes(index) );
			    break;
		    }
        }
        private void AddValue(IMarsList v1, IMars value)
        {
            // Appends one entry matching the value's type; a type outside the six listed appends
            // nothing.
            switch (value.GetType())
		    {
		    case MARSType.MRSTY_BOOL: v1.IncBool(value.GetBool() ); break;
		    case MARSType.MRSTY_INT: v1.IncInt(value.GetInt() ); break;
		    case MARSType.MRSTY_LONG: v1.IncLong(value.GetLong() ); break;
		    case MARSType.MRSTY_FLOAT: v1.IncFloat(value.GetFloat() ); break;
		    case MARSType.MRSTY_DOUBLE: v1.IncDouble(value.GetDouble() ); break;
            case MARSType.MRSTY_UTF8STR: v1.IncUtf8Bytes(value.GetUtf8Bytes()); break;
		    }
        }

        //////////////////////////////////////////////////////////////////////////

        protected string m_strNetID;
        /// <summary>
        /// Hash of m_strNetID, set together with it by NetObjectList.
        /// </summary>
        protected UInt32 m_nHash;
        protected NetPropList m_pPropList;
        /// <summary>
        /// Null until GetRecordList is first called.
        /// </summary>
        protected NetRecordList m_pRecordList;
    }
}
