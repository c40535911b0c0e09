/*
 * Keeps NetObj instances in a list and finds them by ident with a linear scan. Add stamps each
 * object with its ident and a hash from InLine.GetHashValue, and lookups compare that cached hash
 * before the string. Positions shift after Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyNet
{
    class NetObjectList
    {
        public NetObjectList()
        {
            m_Objects = new List<NetObj>();
        }
        ~NetObjectList()
        {
        }

        //////////////////////////////////////////////////////////////////////////

        public bool Find(string ident)
        {
            uint index;
            return FindIndex(ident, out index);
        }
        public bool Add(string ident, NetObj pobject)
        {
            // Duplicates are not checked; a second object with the same ident is appended, and
            // lookups find only the earlier one.
            pobject.SetNetID(ident);
            pobject.SetHash(InLine.GetHashValue(ident));

            m_Objects.Add(pobject);

            return true;
        }
        public bool Remove(string ident)
        {
            uint index;
            if (FindIndex(ident, out index))
            {
                m_Objects.RemoveAt((int)index);
                return true;
            }
            return false;
        }
        public bool Change(string old_ident, string new_ident)
        {
         	uint index1;
            // Renames the object at old_ident. If another object already holds new_ident, it
            // receives old_ident, so the two idents swap: with A at 0 and B at 1, Change("A", "B")
            // leaves B at 0 and A at 1.
            if( !FindIndex( old_ident, out index1 ) )
            {
                return false;
            }
	        uint index2;
	        if( FindIndex( new_ident, out index2 ) )
	        {
                NetObj pObjOld2 = m_Objects[(int)index2];

		        pObjOld2.SetNetID(old_ident);
                pObjOld2.SetHash(InLine.GetHashValue(old_ident));
	        }

            NetObj pObjOld = m_Objects[(int)index1];

	        pObjOld.SetNetID(new_ident);
            pObjOld.SetHash(InLine.GetHashValue(new_ident));

            return true;
        }
        public void Clear()
        {
            m_Objects.Clear();
        }
        public NetObj GetObjectByIdent(string ident)
        {
            uint index;
            if (!FindIndex(ident, out index))
            {
                return null;
            }

            return m_Objects[(int)index];
        }
        public uint GetObjectCount()
        {
		    return (UInt32)m_Objects.Count;
        }
        public NetObj GetObjectIDByIndex(uint index)
        {
            // No bounds check here; an index at or past the count throws from the list indexer.
            return m_Objects[(int)index];
        }
        public void GetObjectList(IMarsList result)
        {
		    for(int i = 0; i < m_Objects.Count; ++i)
		    {
			    result.IncObject( m_Objects[i].GetID() );
		    }
        }
        //////////////////////////////////////////////////////////////////////////

        private bool FindIndex( string ident, out uint index )
	    {
            UInt32 hash = InLine.GetHashValue(ident);
		    // The hash test rules out most entries cheaply, and the string comparison settles hash
		    // collisions.
		    for( uint i = (UInt32)m_Objects.Count, j=0; j<i; ++j)
		    {
			    if( m_Objects[(int)j].GetHash() == hash && m_Objects[(int)j].GetIdent() == ident )
			    {
				    index = j;
				    return true;
			    }
		    }

		    // On a miss, index is 0 only to assign the out parameter; callers must check the
		    // return value.
		    index = 0;
		    return false;
	    }


        //////////////////////////////////////////////////////////////////////////
        private List<NetObj> m_Objects;
    }
}
