/*
 * Stores named Mars properties in insertion order, with a dictionary that maps each name to its
 * list position for lookups by name. Both collections grow together in Add and empty together in
 * Clear, so every stored position stays valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyNet
{
    public class NetPropList
    {
	    private class prop_data_t
	    {
            public prop_data_t()
            {
            }
		    public string strName;
		    public Mars	  Value;
	    }
	    public NetPropList()
        {
            m_Props = new List<prop_data_t>();
            m_Indices = new Dictionary<string, uint>();
        }
        ~NetPropList()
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

        public bool Add(string name, Mars value)
        {
            // The name is indexed before the append. Dictionary.Add throws on a duplicate name, so
            // in that case the list is left unchanged.
            m_Indices.Add(name, (uint)m_Props.Count);

            prop_data_t data = new prop_data_t();
            data.strName = name;
            // Add stores a new Mars built from the argument, whereas SetValue stores the passed
            // reference itself.
            data.Value = new Mars(value);

            m_Props.Add(data);

            return true;
        }

        public void Clear()
        {
            m_Props.Clear();
            m_Indices.Clear();
        }

        public Mars Get(string name)
        {
            uint index;
            if (!FindIndex(name, out index))
            {
                return null;
            }
            return m_Props[(int)index].Value;
        }

        public uint GetCount()
        {
            return (uint)m_Props.Count;
        }
	    public string GetName(uint index)
        {
            return m_Props[(int)index].strName;
        }
        public Mars GetValue(uint index)
        {
            return m_Props[(int)index].Value;
        }
	    /// <summary>
	    /// No bounds check here; the index must be below GetCount.
	    /// </summary>
	    public bool SetValue(uint index,Mars value)
        {
            m_Props[(int)index].Value = value;
            return true;
        }

        //////////////////////////////////////////////////////////////////////////
	    private List<prop_data_t> m_Props;
	    private Dictionary<string, uint> m_Indices;
    }
}
