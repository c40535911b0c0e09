/*
 * Defines a record as a named table: a list of column types and a list of rows, each row an array
 * of Mars cells sized to the column count when the row was inserted. The column count must be set
 * before rows are added, since SetColCount discards existing rows. NetRecordList keeps records in
 * insertion order, indexed by each record's name at the time it is added, so a record must be
 * named before Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyNet
{
    public class NetRecord
    {
        public NetRecord()
        {
            m_ColTypes = new List<MARSType>();
            m_RowValues = new List<Mars[]>();
        }
        ~NetRecord()
        {
        }
        //////////////////////////////////////////////////////////////////////////

        public void SetName(string value)
	    {
            m_strName = value;
	    }
        public string GetName()
	    {
		    return m_strName;
	    }
        //////////////////////////////////////////////////////////////////////////

        public void SetColCount(uint value)
	    {
            // Once columns exist, changing the count drops every row, because the existing row
            // arrays were sized for the old count.
            if (m_ColTypes.Count > 0)
            {
                ReleaseAll();
            }

		    // A List created with capacity n has Capacity n, so the loop adds exactly n entries.
		    // Every column type starts as default(MARSType) until SetColType sets it.
		    m_ColTypes = new List<MARSType>((int)value);
		    for( int i = 0; i < m_ColTypes.Capacity; ++i)
		    {
    			m_ColTypes.Add( default(MARSType) );
		    }
	    }
        public uint GetColCount()
	    {
            return (UInt32)m_ColTypes.Count;
	    }

        public bool SetColType(uint index, MARSType type)
	    {
            // No bounds check here; the index must be below GetColCount.
            m_ColTypes[(int)index] = type;
		    
            return true;
	    }
        public MARSType GetColType(uint index)
	    {
            return m_ColTypes[(int)index];
	    }

        public uint GetRowCount()
        {
            return (uint)m_RowValues.Count;
        }
        public bool InsertRow(uint row)
        {
            // Cells of the new row stay null until SetValue fills them.
            Mars[] pRow = new Mars[m_ColTypes.Count];

            // A row index past the end appends: with 3 rows, InsertRow(10) places the new row at
            // index 3, not 10.
            if (row >= (uint)m_RowValues.Count)
            {
                m_RowValues.Add(pRow);
            }
            else
            {
                m_RowValues.Insert((int)row, pRow);
            }

            return true;
        }
        public bool DeleteRow(uint row)
        {
            if (row >= (uint)m_RowValues.Count)
            {
                return false;
            }

            m_RowValues.RemoveAt((int)row);

            return true;

        }
        public void ClearRow()
        {
            ReleaseAll();
        }

        public int FindRow(uint col, Mars key, uint beg_row = 0)
        {
            // An out-of-range column returns -1 before any cell is read; so does a start row at or
            // past the row count.
            if (col >= GetColCount())
            {
                return -1;
            }

            int nMax = (int)GetRowCount();

            if (beg_row >= nMax)
            {
                return -1;
            }

            for (int i = (int)beg_row; i < nMax; ++i )
            {
                Mars[] pRow = m_RowValues[i];
                // Comparison follows the column's declared type, not the key's. Floats and doubles
                // use InLine.FloatEqual and DoubleEqual, and strings are compared as decoded
                // UTF-8. A column of any other type never matches.
                switch(m_ColTypes[(int)col])
                {
                case MARSType.MRSTY_BOOL:
                    if( pRow[col].GetBool() == key.GetBool() )
				    {
					    return i;
				    }
                    break;
                case MARSType.MRSTY_INT:
                    if( pRow[col].GetInt() == key.GetInt() )
				    {
					    return i;
				    }
                    break;
                case MARSType.MRSTY_LONG:
                    if( pRow[col].GetLong() == key.GetLong() )
				    {
					    return i;
				    }
                    break;
                case MARSType.MRSTY_FLOAT:
                    if (InLine.FloatEqual(pRow[col].GetFloat(), key.GetFloat()))
				    {
					    return i;
				    }
                    break;
                case MARSType.MRSTY_DOUBLE:
                    if (InLine.DoubleEqual(pRow[col].GetDouble(), key.GetDouble()))
				    {
					    return i;
				    }
                    break;
                case MARSType.MRSTY_UTF8STR:
                    if (pRow[col].GetUtf8String() == key.GetUtf8String())
				    {
					    return i;
				    }
                    break;
                }
            }
            return -1;
        }

        public bool SetValue(uint row, uint col, Mars value)
        {
            if (row >= GetRowCount() || col >= GetColCount())
            {
                return false;
            }

            Mars[] pRow = m_RowValues[(int)row];
            // The passed reference is stored directly; NetObj wraps values read back through
            // GetValue in a new Mars before handing them out.
            pRow[col] = value;
            return true;
        }
        public bool GetValue(uint row, uint col, out Mars value)
        {
            if (row >= GetRowCount() || col >= GetColCount())
            {
                // On failure the out value is a default Mars. On success it is the stored cell
                // itself, which is null for a row never filled.
                value = new Mars();
                return false;
            }

            Mars[] pRow = m_RowValues[(int)row];
            value = pRow[col];
            return true;
        }

        /// <summary>
        /// These private helpers return an empty result both for an out-of-range position and for a
        /// cell whose type is not MRSTY_UTF8STR.
        /// </summary>
        private byte[] GetUtf8Bytes(uint row, uint col)
	    {
            if (row >= GetRowCount() || col >= GetColCount())
            {
                return new byte[0];
            }

            Mars[] pRow = m_RowValues[(int)row];
            if (pRow[col].GetType() != MARSType.MRSTY_UTF8STR)
            {
                return new byte[0];
            }

            return pRow[col].GetUtf8Bytes();
	    }

        private string GetUtf8String(uint row, uint col)
        {
            if (row >= GetRowCount() || col >= GetColCount())
            {
                return "";
            }

            Mars[] pRow = m_RowValues[(int)row];
            if (pRow[col].GetType() != MARSType.MRSTY_UTF8STR)
            {
                return "";
            }

            return pRow[col].GetUtf8String();
	    }

        /// <summary>
        /// Only rows are released here; column types are kept.
        /// </summary>
        private void ReleaseAll()
        {
		    m_RowValues.Clear();
        }
        //////////////////////////////////////////////////////////////////////////

        private string m_strName;

	    private List<MARSType> m_ColTypes;
	    /// <summary>
	    /// Each row array has the column count that was current when InsertRow created it.
	    /// </summary>
	    private List<Mars[]>  m_RowValues;
    }

	public class NetRecordList
    {
        //////////////////////////////////////////////////////////////////////////
        public NetRecordList()
        {
            m_Records = new List<NetRecord>();
            m_Indices = new Dictionary<string, uint>();
        }
        ~NetRecordList()
        {
        }

        //////////////////////////////////////////////////////////////////////////
        public bool Find(string name)
        {
            return m_Indices.ContainsKey(name);
        }

        public bool FindIndex(string name, out uint index)
        {
            return m_Indices.TryGetValue(name, out index);
        }

        public bool Add(NetRecord record)
        {
            string strName = record.GetName();
            // The index is keyed by the record's name as it is now, so a later SetName does not
            // update it. Dictionary.Add throws on a duplicate name, and because it runs first, the
            // record is not appended in that case.
            m_Indices.Add(strName, (uint)m_Records.Count);

            m_Records.Add(record);

            return true;
        }

        public void Clear()
        {
            ReleaseAll();
            m_Indices.Clear();
        }

        public NetRecord Get(string name)
        {
            uint index;
            if (!FindIndex(name, out index))
            {
                return null;
            }
            return m_Records[(int)index];
        }

        public uint GetCount()
        {
            return (uint)m_Records.Count;
        }
        public NetRecord GetRecord(uint index)
        {
            // No bounds check here; the index must be below GetCount.
            return m_Records[(int)index];
        }
        //////////////////////////////////////////////////////////////////////////

        private void ReleaseAll()
	    {
	    }


        //////////////////////////////////////////////////////////////////////////
	    private List<NetRecord> m_Records;
	    private Dictionary<string, uint> m_Indices;
    }
}
