using System.Text;

/// <summary>
/// Chained hash table from string keys to IMars values. Add expands before the count can pass the
/// bucket count, so there is at most one entry per bucket on average.
/// </summary>
public class MarsTable : IMarsTable
{
	private MarsTable.var_node_t[] m_pBuckets;
	private uint m_nSize;
	private uint m_nCount;

	public MarsTable(uint size = 0u)
	{
		this.m_nSize = size;
		this.m_nCount = 0u;
		if (size != 0u)
		{
			this.m_pBuckets = new MarsTable.var_node_t[(int)size];
			for (int i = 0; i < this.m_pBuckets.Length; i++)
			{
				this.m_pBuckets[i] = null;
			}
		}
		else
		{
			this.m_pBuckets = null;
		}
	}

	public MarsTable(MarsTable src)
	{
		uint nSize = src.m_nSize;
		this.m_nCount = 0u;
		this.m_nSize = nSize;
		if (nSize != 0u)
		{
			this.m_pBuckets = new MarsTable.var_node_t[(int)nSize];
			for (uint num = 0u; num < nSize; num += 1u)
			{
				for (MarsTable.var_node_t var_node_t = src.m_pBuckets[(int)(num)]; var_node_t != null; var_node_t = var_node_t.pNext)
				{
					// Values are re-added by reference, not cloned, so both tables share the same
					// IMars objects.
					this.Add(var_node_t.sKey, var_node_t.Value);
				}
			}
		}
		else
		{
			this.m_pBuckets = null;
		}
	}

	public override uint GetCount()
	{
		return this.m_nCount;
	}

	public override uint GetKeyList(IMarsList result)
	{
		result.Clear();
		for (uint num = 0u; num < this.m_nSize; num += 1u)
		{
			for (MarsTable.var_node_t var_node_t = this.m_pBuckets[(int)(num)]; var_node_t != null; var_node_t = var_node_t.pNext)
			{
				result.IncUtf8Bytes(Encoding.UTF8.GetBytes(var_node_t.sKey));
			}
		}
		return result.GetCount();
	}

	public override IMars GetValue(string key)
	{
		MarsTable.var_node_t var_node_t = this.FindNode(key);
		if (var_node_t == null)
		{
			return null;
		}
		return var_node_t.Value;
	}

	public override bool Exist(string key)
	{
		return this.FindNode(key) != null;
	}

	public override IMars Add(string key, IMars value)
	{
		// A table created with size 0 grows to 1 bucket on its first Add; later sizes run 3, 7,
		// 15.
		if (this.m_nCount == this.m_nSize)
		{
			this.Expand();
		}
		// There is no check for an existing key. A duplicate goes to the head of its chain, so
		// lookups see the newest entry and Remove drops that one first.
		uint hashValue = InLine.GetHashValue(key);
		uint bucket = this.GetBucket(hashValue);
		MarsTable.var_node_t var_node_t = this.NewNode(key, value);
		var_node_t.pNext = this.m_pBuckets[(int)(bucket)];
		// The cached hash lets Expand rehash without the key, and it filters chain entries cheaply
		// before the string compare.
		var_node_t.nHash = hashValue;
		this.m_pBuckets[(int)(bucket)] = var_node_t;
		this.m_nCount += 1u;
		return var_node_t.Value;
	}

	public override bool Remove(string key)
	{
		// With no buckets yet, GetBucket would divide by zero.
		if (this.m_nSize == 0u)
		{
			return false;
		}
		uint hashValue = InLine.GetHashValue(key);
		uint bucket = this.GetBucket(hashValue);
		for (MarsTable.var_node_t var_node_t = this.m_pBuckets[(int)(bucket)]; var_node_t != null; var_node_t = var_node_t.pNext)
		{
			if (var_node_t.nHash == hashValue && var_node_t.sKey == key)
			{
				this.EraseNode(bucket, var_node_t);
				this.DeleteNode(var_node_t);
				this.m_nCount -= 1u;
				return true;
			}
		}
		return false;
	}

	public override void Clear()
	{
		for (uint num = 0u; num < this.m_nSize; num += 1u)
		{
			MarsTable.var_node_t var_node_t = this.m_pBuckets[(int)(num)];
			while (var_node_t != null)
			{
				MarsTable.var_node_t pNext = var_node_t.pNext;
				this.DeleteNode(var_node_t);
				var_node_t = pNext;
			}
			this.m_pBuckets[(int)(num)] = null;
		}
		this.m_nCount = 0u;
	}

	public override void Assign(string key, IMars value)
	{
		MarsTable.var_node_t var_node_t = this.FindNode(key);
		if (var_node_t == null)
		{
			this.Add(key, value);
		}
		else
		{
			// An existing entry keeps its own object and copies from the given value; only a new
			// key stores the passed reference.
			var_node_t.Value.Assign(value);
		}
	}

	private uint GetBucket(uint hash)
	{
		return hash % this.m_nSize;
	}

	private MarsTable.var_node_t NewNode(string key, IMars value)
	{
		return new MarsTable.var_node_t
		{
			sKey = key,
			Value = value
		};
	}

	private void DeleteNode(MarsTable.var_node_t p)
	{
	}

	private void EraseNode(uint bucket, MarsTable.var_node_t p)
	{
		MarsTable.var_node_t var_node_t = this.m_pBuckets[(int)(bucket)];
		if (var_node_t == p)
		{
			this.m_pBuckets[(int)(bucket)] = p.pNext;
		}
		else
		{
			while (var_node_t != null)
			{
				if (var_node_t.pNext == p)
				{
					var_node_t.pNext = p.pNext;
					break;
				}
				var_node_t = var_node_t.pNext;
			}
		}
	}

	private MarsTable.var_node_t FindNode(string key)
	{
		if (this.m_nSize == 0u)
		{
			return null;
		}
		uint hashValue = InLine.GetHashValue(key);
		uint bucket = this.GetBucket(hashValue);
		for (MarsTable.var_node_t var_node_t = this.m_pBuckets[(int)(bucket)]; var_node_t != null; var_node_t = var_node_t.pNext)
		{
			if (var_node_t.nHash == hashValue && var_node_t.sKey == key)
			{
				return var_node_t;
			}
		}
		return null;
	}

	private void Expand()
	{
		// Example: 7 buckets grow to 15; sizes stay odd.
		uint num = this.m_nSize * 2u + 1u;
		MarsTable.var_node_t[] array = new MarsTable.var_node_t[(int)(num)];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = null;
		}
		uint nSize = this.m_nSize;
		for (uint num2 = 0u; num2 < nSize; num2 += 1u)
		{
			MarsTable.var_node_t pNext = this.m_pBuckets[(int)(num2)];
			while (pNext != null)
			{
				MarsTable.var_node_t var_node_t = pNext.pNext;
				uint num3 = pNext.nHash % num;
				pNext.pNext = array[(int)(num3)];
				array[(int)(num3)] = pNext;
				pNext = var_node_t;
			}
		}
		this.m_pBuckets = array;
		this.m_nSize = num;
	}

	private class var_node_t
	{
		public MarsTable.var_node_t pNext;

		public uint nHash;

		public IMars Value;

		public string sKey;
	}
}
